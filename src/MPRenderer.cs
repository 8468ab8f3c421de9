/*
 * Keeps one instantiated visual for each remote client, keyed by ident, and eases each visual
 * toward its latest reported position. Multiplayer calls WriteData for each state packet, and
 * RemoveClient for each leave packet. WriteData creates the visual the first time an ident
 * appears. Each update stores the visual's current position and the time it arrived, so Update
 * interpolates from wherever the visual was.
 */
using System.Collections.Generic;
using UnityEngine;

public struct MPData
{
    public Vector2 position;
    public Vector2 lastPosition;
    public float creationTime;

    public float velocityY;

    public bool airborne;
    public bool landed;
    public bool emoted;
    public bool jumped;
}

public class MPRenderer : MonoBehaviour
{
    public static MPRenderer instance;

    private static Dictionary<string, GameObject> clients = new();
    private static Dictionary<string, MPData> clientData = new();

    public static int ClientCount = 0;

    public GameObject visual;
    public Transform visualOutput;

    private void Awake()
    {
        instance = this;
    }

    public static void AddClient(string ident, MPData dat)
    {
        Debug.Log("Connected client " + ident);
        GameObject client = Instantiate(instance.visual, instance.visualOutput);
        client.transform.position = dat.position;
        clients.Add(ident, client);

        // Setting lastPosition to the spawn position means a new client appears in place and does
        // not slide in.
        dat.lastPosition = clients[ident].transform.position;
        dat.creationTime = Time.realtimeSinceStartup;

        clientData.Add(ident, dat);

        ClientCount++;
    }

    public static void RemoveClient(string ident)
    {
        if (!clients.ContainsKey(ident)) return;
        DestroyImmediate(clients[ident]);
        clients.Remove(ident);
        clientData.Remove(ident);

        ClientCount--;
    }

    public static void WriteData(string ident, MPData dat)
    {
        if (clients.ContainsKey(ident))
        {
            dat.lastPosition = clients[ident].transform.position;
            dat.creationTime = Time.realtimeSinceStartup;
            clientData[ident] = dat;
        } else
        {
            AddClient(ident, dat);
        }
    }

    void Update()
    {
        foreach (string ident in clients.Keys)
        {
            GameObject client = clients[ident];
            MPData dat = clientData[ident];

            // Vector3.Lerp clamps its factor. With UpdateRate 10, the visual reaches dat.position
            // 0.1 s after the packet and stays there.
            client.transform.position = Vector3.Lerp(dat.lastPosition, dat.position, (Time.realtimeSinceStartup - dat.creationTime) / (1.0f / Multiplayer.UpdateRate)) ;
            // The horizontal direction of the last move takes the place of input, so the face
            // turns toward the direction of travel.
            client.GetComponent<PlayerAnimator>().Render(dat.airborne, dat.landed, dat.velocityY, dat.emoted, (dat.position - dat.lastPosition).normalized.x, true, dat.jumped);

            // The one-shot flags are cleared after one render, so the sounds and the landing
            // squash play once per packet.
            dat.jumped = false;
            dat.emoted = false;
            dat.landed = false;

            clientData[ident] = dat;
        }
    }
}
