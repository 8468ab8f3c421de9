// Stand-in for the game's server: listens on 127.0.0.1:6062 and relays each logged-in player's
// state to the others, in the protocol that the client's code writes and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// Every connection with its id, and the ones that have logged in.
var players = new Dictionary<NetworkStream, string>();
var loggedIn = new HashSet<NetworkStream>();
var listener = new TcpListener(IPAddress.Loopback, 6062);
listener.Start();
Console.WriteLine("Game server stand-in listening on 127.0.0.1:6062");
for (int next = 1; ; next++)
{
    _ = Serve(await listener.AcceptTcpClientAsync(), "P" + next);
}

async Task Serve(TcpClient client, string id)
{
    NetworkStream stream = client.GetStream();
    lock (players) players[stream] = id;
    Console.WriteLine(id + " connected");
    var pending = new List<byte>();
    var buffer = new byte[4096];
    try
    {
        int read;
        while ((read = await stream.ReadAsync(buffer)) > 0)
        {
            // A packet is a length byte and that many bytes; one split across reads waits for its rest.
            pending.AddRange(buffer.Take(read));
            while (pending.Count > 0 && pending.Count > pending[0])
            {
                byte[] packet = pending.GetRange(1, pending[0]).ToArray();
                pending.RemoveRange(0, packet.Length + 1);
                if (packet.Length == 0) continue;
                if (packet[0] == 240)
                {
                    lock (players) loggedIn.Add(stream);
                    Console.WriteLine(id + " logged in");
                    Send(stream, 250);
                }
                else if (packet[0] == 114)
                {
                    Tell(stream, 61, id, packet.Skip(1), loggedIn);
                }
            }
        }
    }
    catch (IOException)
    {
    }
    lock (players)
    {
        players.Remove(stream);
        loggedIn.Remove(stream);
    }
    client.Close();
    Console.WriteLine(id + " left");
    Tell(stream, 77, id, [], players.Keys);
}

// Sends type, the sender's id length and id, then rest, to each of those but the sender.
void Tell(NetworkStream from, byte type, string id, IEnumerable<byte> rest, IEnumerable<NetworkStream> those)
{
    byte[] idBytes = Encoding.UTF8.GetBytes(id);
    byte[] body = new[] { type, (byte)idBytes.Length }.Concat(idBytes).Concat(rest).ToArray();
    List<NetworkStream> to;
    lock (players) to = those.Where(s => s != from).ToList();
    to.ForEach(s => Send(s, body));
}

void Send(NetworkStream stream, params byte[] body)
{
    try
    {
        lock (stream) stream.Write(body.Prepend((byte)body.Length).ToArray());
    }
    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
    {
        // That client is gone; its own loop says so to the others.
    }
}
