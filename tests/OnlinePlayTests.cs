/*
 * Drives the game client against a server the test plays itself. Connect starts the listener,
 * points the client at it and checks its login. Each test then writes hand-built packets with Say
 * and steps frames with Run or Until until the scene reflects them. State and Leave build the
 * length-prefixed packets the client parses, and Sent drains what the client wrote back. The
 * listener and stream are shared by every helper, so Connect must come first in each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The test plays the server's side itself, on this machine's port 6062, since a second client
/// can't share this process.
/// </summary>
public class OnlinePlayTests : SceneTest, IDisposable
{
    readonly TcpListener server = new TcpListener(IPAddress.Loopback, 6062);
    NetworkStream peer;

    /// <summary>
    /// Rebuilt on every call, so checks see remotes added or removed since the last frame.
    /// </summary>
    List<Transform> Remotes => scene.Remote.visualOutput.Cast<Transform>().ToList();

    [Fact]
    public void ClientLogsInThenSendsItsStateAboutTenTimesASecond()
    {
        Connect();
        Run(60);
        Thread.Sleep(100);
        // Even after 60 frames, nothing goes out before the server's reply.
        Assert.False(peer.DataAvailable);
        Say(new byte[] { 1, 250 });
        Until(() => peer.DataAvailable);
        // Drains what came before, so only the next 60 frames are counted.
        Sent();
        Run(60);
        byte[] sent = Sent();
        // Every state packet is 18 bytes, so the window must hold a whole number of them, 8 to 10
        // in all.
        Assert.Equal((0, true), (sent.Length % 18, sent.Length / 18 is >= 8 and <= 10));
        // The last packet starts with its length 17, which excludes the length byte itself, then
        // type 114.
        Assert.Equal(new byte[] { 17, 114 }, sent[^18..^16]);
        // The last state has the player standing on the floor.
        Assert.Equal(0.5f, BitConverter.ToSingle(sent, sent.Length - 12));
    }

    [Fact]
    public void OtherPlayersAppearMoveSmoothlyAndShowTheirFacesAndSoundsOnce()
    {
        Connect();
        // Airborne and jumped are set, so the face should rise and the jump sound play once.
        Say(State("P2", 3, 1, 2, 1, 0, 0, 1));
        Until(() => Remotes.Count == 1);
        Transform p2 = Remotes[0];
        Run(1);
        Assert.Equal(("rising", 1), (FaceOf(p2), Sounds("Remote jump")));
        Say(State("P2", 5, 1, -2, 1, 0, 0, 0));
        Until(() => p2.position.x > 3);
        // Catching it between 3 and 5 shows it eases toward the new x rather than snapping there.
        Assert.True(p2.position.x < 5);
        Run(6);
        Assert.Equal((5f, "falling"), (p2.position.x, FaceOf(p2)));
        Say(State("P2", 5, 0.5f, 0, 0, 1, 0, 0));
        Until(() => Sounds("Remote land") == 1);
        Run(10);
        // After ten more frames, each sound has still played just once.
        Assert.Equal(("normal", 1, 1), (FaceOf(p2), Sounds("Remote jump"), Sounds("Remote land")));
        Say(State("P3", 8, 1, 0, 0, 0, 0, 0));
        Until(() => Remotes.Count == 2);
        Assert.NotSame(p2.GetComponent<PlayerAnimator>().PlayerBody, Remotes[1].GetComponent<PlayerAnimator>().PlayerBody);
        // An outline's grandparent is the remote itself, so each remote owns its own outlines.
        Assert.Same(Remotes[1], Remotes[1].GetComponent<PlayerAnimator>().PlayerOutlines[3].parent.parent);
        Assert.EndsWith("Connected clients: 2", scene.Status.text);
        Say(Leave("P2"), Leave("P3"));
        Until(() => Remotes.Count == 0);
    }

    [Fact]
    public void LeavingPlayerIsRemovedAndALostServerShowsDisconnected()
    {
        Connect();
        Say(State("P2", 1, 1, 0, 0, 0, 0, 0));
        Until(() => Remotes.Count == 1);
        Say(Leave("P2"));
        Until(() => Remotes.Count == 0);
        Assert.EndsWith("Connected clients: 0", scene.Status.text);
        peer.Socket.Close();
        Until(() => scene.Status.text.StartsWith("Connected: False"));
    }

    [Fact]
    public void ParserSkipsZeroLengthsJoinsSplitPacketsAndDropsShortOnes()
    {
        Connect();
        // The two zero-length packets ahead of A's must be skipped.
        Say(new byte[] { 0, 0 }, State("A", 1, 1, 0, 0, 0, 0, 0));
        Until(() => Remotes.Count == 1);
        // B's packet is split across two reads.
        byte[] b = State("B", 4, 1, 0, 0, 0, 0, 0);
        // b[..10] ends inside B's y value (bytes 8 to 11), so the client must keep the partial
        // packet until the rest arrives.
        Say(State("A", 2, 1, 0, 0, 0, 0, 0), b[..10]);
        Until(() => Remotes[0].position.x == 2);
        Say(b[10..]);
        Until(() => Remotes.Count == 2);
        Assert.Equal(4, Remotes[1].position.x);
        // Type 61 with a 20-byte id, in a packet of 4 bytes.
        Say(new byte[] { 4, 61, 20, 67, 67 }, State("A", 3, 1, 0, 0, 0, 0, 0));
        Until(() => Remotes[0].position.x == 3);
        Assert.Equal(2, MPRenderer.ClientCount);
        Say(Leave("A"), Leave("B"));
        Until(() => Remotes.Count == 0);
    }

    public void Dispose()
    {
        Engine.Quit();
        peer?.Close();
        server.Stop();
    }

    // Points the client at this test's server, accepts it and reads its login.
    void Connect()
    {
        server.Start();
        scene.Multiplayer.ServerAddress = "127.0.0.1";
        Run(1);
        peer = server.AcceptTcpClient().GetStream();
        // A stalled read fails the test instead of hanging it.
        peer.ReadTimeout = 5000;
        var login = new byte[2];
        peer.ReadExactly(login);
        Assert.Equal(new byte[] { 1, 240 }, login);
        Until(() => scene.Status.text.StartsWith("Connected: True"));
    }

    // All that the client has sent and not yet been read.
    byte[] Sent()
    {
        // Gives bytes still in flight time to arrive before Available is read.
        Thread.Sleep(200);
        var sent = new byte[peer.Socket.Available];
        peer.ReadExactly(sent);
        return sent;
    }

    void Say(params byte[][] packets)
    {
        // One write, so several packets can reach the client in a single read.
        peer.Write(packets.SelectMany(p => p).ToArray());
    }

    // Runs frames until done, for five seconds at most.
    void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000)
        {
            // Yields so the client's network side can make progress between frames.
            Thread.Sleep(1);
            Run(1);
        }
        // On timeout, this fails the test instead of letting it go on.
        Assert.True(done());
    }

    static string FaceOf(Transform remote)
    {
        return remote.GetComponent<PlayerAnimator>().PlayerFace.sprite.name;
    }

    // Type 61: the id, position, vertical speed, then the airborne, landed, emoted and jumped flags.
    static byte[] State(string id, float x, float y, float velocityY, params byte[] flags)
    {
        byte[] body = new byte[] { 61, (byte)id.Length }.Concat(Encoding.UTF8.GetBytes(id))
            .Concat(BitConverter.GetBytes(x)).Concat(BitConverter.GetBytes(y)).Concat(BitConverter.GetBytes(velocityY)).Concat(flags).ToArray();
        // For id "P2" the body is 1 + 1 + 2 + 12 + 4 = 20 bytes, so 21 are sent.
        return body.Prepend((byte)body.Length).ToArray();
    }

    static byte[] Leave(string id)
    {
        // The length counts the type, the id length and the id, which is 4 for "P2".
        return new byte[] { (byte)(id.Length + 2), 77, (byte)id.Length }.Concat(Encoding.UTF8.GetBytes(id)).ToArray();
    }
}
