/*
 * Connects to a game server over TCP and exchanges length-prefixed packets: one size byte, then
 * that many bytes, the first of which is a type. A background read loop copies each chunk into
 * receivedMessages. Update drains that queue on the main thread, splits it into packets, and
 * passes other players' state and departures to MPRenderer. Player state is sent only after a
 * type-250 packet arrives, and then at most once every 1/UpdateRate seconds. A packet split across
 * two reads is held in partial until the next chunk completes it.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class Multiplayer : MonoBehaviour
{
    private TcpClient client;
    private NetworkStream stream;
    private bool _connected = false;
    private bool _ready = false;

    private byte[] buffer = new byte[4096 * 2];
    private readonly ConcurrentQueue<byte[]> receivedMessages = new ConcurrentQueue<byte[]>();
    // The start of a packet that the last chunk cut off, kept until the rest arrives.
    private byte[] partial = new byte[0];

    public TextMeshProUGUI dbg;
    public string ServerAddress = "gameserver.example";

    /// <summary>
    /// Sets the sends per second; MPRenderer also uses it as its interpolation window.
    /// </summary>
    public static int UpdateRate = 10;
    public float lastUpdate;

    async void Start()
    {
        await ConnectToServer();
    }

    /// <summary>
    /// Advances the shared enumerator, so the loop in Update resumes right after the packet. The
    /// caller first checks that count bytes remain.
    /// </summary>
    private static byte[] GetRangeFromEnumerator(ref System.Collections.IEnumerator enumerator, int count)
    {
        byte[] arr = new byte[count];
        for (int i = 0; i < count; i++)
        {
            enumerator.MoveNext();
            arr[i] = (byte)enumerator.Current;
        }
        return arr;
    }

    /// <summary>
    /// Copies arr[start..end] with both ends inclusive, so start 2 and end 5 give 4 bytes.
    /// </summary>
    private static byte[] GetRange(ref byte[] arr, int start, int end)
    {
        int count = end - start + 1;
        byte[] nArr = new byte[count];

        for (int i = 0; i < count; i++)
        {
            nArr[i] = arr[i + start];
        }

        return nArr;
    }

    /// <summary>
    /// Appends 12 bytes of floats (x, y and vertical velocity, in BitConverter's machine byte
    /// order) and four 0/1 flag bytes. It then clears the flags so each event goes out in one send
    /// only.
    /// </summary>
    private static void InsertPlayerData(ref List<byte> msg)
    {
        Vector2 pos = PlayerScript.instance.transform.position;
        msg.AddRange(BitConverter.GetBytes(pos.x));
        msg.AddRange(BitConverter.GetBytes(pos.y));

        var ps = PlayerScript.instance;

        msg.AddRange(BitConverter.GetBytes(ps.velocity.y));

        msg.Add((byte)(ps.Airborne ? 1 : 0));
        msg.Add((byte)(ps.hasLanded ? 1 : 0));
        msg.Add((byte)(ps.hasEmoted ? 1 : 0));
        msg.Add((byte)(ps.hasJumped ? 1 : 0));

        ps.hasEmoted = false;
        ps.hasLanded = false;
        ps.hasJumped = false;
    }

    void Update()
    {
        while (receivedMessages.TryDequeue(out byte[] msg))
        {
            // Leftover bytes from the previous chunk go first, so a split packet is read whole.
            msg = partial.Concat(msg).ToArray();
            partial = new byte[0];
            System.Collections.IEnumerator iter = msg.GetEnumerator();
            int remaining = msg.Length;
            while (iter.MoveNext())
            {
                remaining--;
                byte size = (byte)iter.Current;
                // A zero size byte carries no packet and is skipped.
                if (size == 0) continue;
                // A packet cut off by the end of the chunk is kept, from its length byte on, for
                // the next read to complete.
                if (size > remaining)
                {
                    // remaining counts the bytes after the size byte, so msg.Length - remaining -
                    // 1 is the index of the size byte itself.
                    partial = GetRange(ref msg, msg.Length - remaining - 1, msg.Length - 1);
                    break;
                }
                byte[] pkt = GetRangeFromEnumerator(ref iter, size);
                remaining -= size;

                switch (pkt[0])
                {
                    case 61:
                        if (pkt.Length < 2) break;
                        int pidLen = pkt[1];
                        // The layout is: type, pid length n, n pid bytes, three 4-byte floats,
                        // then four flags, so the packet needs at least n + 18 bytes. With n = 4,
                        // x sits at 6..9 and the flags at 18..21.
                        if (pkt.Length < pidLen + 18) break;
                        string pid = Encoding.UTF8.GetString(GetRange(ref pkt, 2, pidLen + 1));

                        float posX = BitConverter.ToSingle(GetRange(ref pkt, pidLen + 2, pidLen + 5));
                        float posY = BitConverter.ToSingle(GetRange(ref pkt, pidLen + 6, pidLen + 9));
                        float vel = BitConverter.ToSingle(GetRange(ref pkt, pidLen + 10, pidLen + 13));

                        bool airborne = pkt[pidLen + 14] == 1;
                        bool landed = pkt[pidLen + 15] == 1;
                        bool emoted = pkt[pidLen + 16] == 1;
                        bool jumped = pkt[pidLen + 17] == 1;


                        MPRenderer.WriteData(pid, new MPData
                        {
                            position = new UnityEngine.Vector2(posX, posY),
                            velocityY = vel,
                            airborne = airborne,
                            landed = landed,
                            emoted = emoted,
                            jumped = jumped
                        });

                        break;

                    case 77:
                        if (pkt.Length < 2) break;
                        int leftPidLen = pkt[1];
                        // Type 77 carries only the pid of a client that left.
                        if (pkt.Length < leftPidLen + 2) break;
                        string leftPid = Encoding.UTF8.GetString(GetRange(ref pkt, 2, leftPidLen + 1));

                        Debug.Log($"Client ID {leftPid} disconnected.");

                        MPRenderer.RemoveClient(leftPid);

                        break;

                    case 250:
                        Debug.Log("You are logged in!");
                        // Until this is set, Update sends nothing.
                        _ready = true;
                        break;
                }
            }
        }

        dbg.text = $"Connected: {_connected}\nConnected clients: {MPRenderer.ClientCount}";

        if (!_ready) return;

        if (Time.realtimeSinceStartup - lastUpdate > (1.0f / UpdateRate))
        {
            lastUpdate = Time.realtimeSinceStartup;

            // The message is type byte 114 plus 16 bytes of player data. The count inserted in
            // front is 17, so 18 bytes are written.
            List<byte> data = new List<byte> { 114 };

            InsertPlayerData(ref data);

            data.Insert(0, (byte)data.Count);
            SendMessageToServer(data.ToArray());
        }
    }

    async Task ConnectToServer()
    {
        try
        {
            client = new TcpClient();
            await client.ConnectAsync(ServerAddress, 6062);
            stream = client.GetStream();
            _connected = true;

            Debug.Log("Connected to Server!");

            // The read loop runs without being awaited; it ends when _connected is cleared or a
            // read fails.
            _ = ReceivePacketsAsync();

            // Sends size byte 1, then type 240.
            SendMessageToServer(new[] { (byte)0x01, (byte)240 });
        }
        catch (Exception e)
        {
            Debug.LogError("Exception: " + e.Message);
        }
    }

    private static byte[] GetRangeFromEnumerator(ref IEnumerator<byte> enumerator, int count)
    {
        byte[] arr = new byte[count];
        for (int i = 0; i < count; i++)
        {
            enumerator.MoveNext();
            arr[i] = enumerator.Current;
        }
        return arr;
    }

    async Task ReceivePacketsAsync()
    {
        try
        {
            int bytesRead;
            while (_connected)
            {
                bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);

                // A read of 0 bytes means the server closed the connection.
                if (bytesRead == 0)
                {
                    Debug.Log("Server has disconnected.");
                    _connected = false;
                    break;
                }

                // The data is copied out because buffer is reused by the next ReadAsync.
                byte[] received = new byte[bytesRead];
                Buffer.BlockCopy(buffer, 0, received, 0, bytesRead);

                receivedMessages.Enqueue(received);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in receiving data: " + e.Message);
            _connected = false;
        }
    }

    /// <summary>
    /// Because this is async void, failures are only logged and callers cannot await completion.
    /// When not connected, the data is dropped with a warning.
    /// </summary>
    public async void SendMessageToServer(byte[] data)
    {
        if (_connected == false)
        {
            Debug.LogWarning("Not connected to the server.");
            return;
        }

        try
        {
            await stream.WriteAsync(data, 0, data.Length);
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in sending data: " + e.Message);
        }
    }

    private void OnApplicationQuit()
    {
        if (stream != null)
        {
            // Clearing _connected first keeps the read loop from starting another read.
            _connected = false;
            stream.Close();
            client.Close();
        }
    }
}
