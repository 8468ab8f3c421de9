/*
 * Plays the built scene by holding keys for runs of frames. Each check reads positions, face
 * sprites, body and outline scales, the camera, the sun or the sound lines printed to the console.
 * Each test starts from a fresh Scene, and the sound counts include every sound since that scene
 * was built.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LocalPlayTests : SceneTest
{
    const KeyCode Left = KeyCode.LeftArrow, Right = KeyCode.RightArrow, Jump = KeyCode.Space;

    [Fact]
    public void PlayerLandsWalksJumpsFallsOffTheEdgeAndReachesThePlatform()
    {
        Run(60);
        // The upper floor's top is at -0.5 + 0.5 = 0 and the player's box is 1 tall, so resting
        // puts its centre at 0.5; the spawn fall has played one landing.
        Assert.Equal((false, 0.5f, 1), (scene.Player.Airborne, Player.y, Sounds("Land")));
        Run(30, Right);
        Run(15, Left);
        Assert.Equal(2, Player.x, 3);
        Run(10, Jump);
        Assert.Equal((1, "rising"), (Sounds("Jump"), Face));
        Run(30);
        Assert.Equal("falling", Face);
        Run(30);
        // The second landing is the jump's.
        Assert.Equal((false, 0.5f, 2), (scene.Player.Airborne, Player.y, Sounds("Land")));
        // The upper floor ends at x = -4 + 10 = 6; walking past it drops the player to the lower
        // floor, whose top is at -3, so the player rests at -2.5.
        Run(35, Right);
        Run(60);
        Assert.Equal((false, -2.5f), (scene.Player.Airborne, Player.y));
        Run(10, Right, Jump);
        Run(40, Right);
        // The platform's top is at -2.5 + 0.5 = -2, so standing on it gives y = -1.5.
        Assert.Equal((false, -1.5f), (scene.Player.Airborne, Player.y));
        Assert.InRange(scene.Camera.transform.position.x, Player.x - 3, Player.x);
    }

    [Fact]
    public void BodySquashesAndStretchesAndTheFaceTurnsAndEmotes()
    {
        Transform body = scene.Animator.PlayerBody, face = scene.Animator.PlayerFace.transform;
        Run(20);
        Assert.True(body.localScale.x > 1);
        while (scene.Player.Airborne) Run(1);
        // On the landing frame the body is squashed wide to 1.25, and 10 frames later it is back
        // to 1.
        Assert.Equal(1.25f, body.localScale.x);
        Run(10);
        Assert.Equal(1, body.localScale.x);
        Run(1, Jump);
        Assert.True(body.localScale.x < 1);
        Run(70);
        Run(1, Left);
        Assert.True(face.localScale.x < 0);
        Run(1, Right);
        Assert.True(face.localScale.x > 0);
        Run(1, KeyCode.G);
        Run(30);
        Assert.Equal("emote", Face);
        Run(1, Left);
        Assert.Equal("normal", Face);
    }

    [Fact]
    public void OutlinesKeepTheirThicknessOnScreenWhateverTheSquash()
    {
        PlayerAnimator look = scene.Animator;
        // Rising fast, falling, then landing.
        foreach ((bool airborne, float velocityY) in new[] { (true, 20f), (true, -20f), (false, 0f) })
        {
            look.Render(airborne, !airborne, velocityY, false, 0);
            Vector3 body = look.PlayerBody.localScale;
            for (int i = 0; i < 4; i++)
            {
                Vector3 bar = look.PlayerOutlines[i].localScale;
                // Bars 0 and 2 are checked on their y scale and bars 1 and 3 on x; each times the
                // body's scale must stay 0.125 to four places.
                Assert.Equal(0.125f, System.Math.Abs(i % 2 == 0 ? bar.y * body.y : bar.x * body.x), 4);
            }
        }
    }

    [Fact]
    public void SunKeepsToTheRightEdgeAndPulsesWithTheMusicWhileTheRaysTurn()
    {
        Transform sun = scene.Background.Sun, rays = scene.Background.Rays, cam = scene.Camera.transform;
        // With an orthographic size of 5, the right edge lies 5 * width / height from the camera's
        // centre, which is 8.889 at 1920 x 1080 and 6.667 at 1024 x 768.
        float Gap() => cam.position.x + 5f * Camera.main.pixelWidth / Camera.main.pixelHeight - sun.position.x;
        Run(1);
        float wide = sun.position.x, angle = rays.eulerAngles.z;
        Assert.Equal(2.5f, Gap(), 3);
        Camera.main.pixelWidth = 1024;
        Camera.main.pixelHeight = 768;
        Run(1);
        Assert.Equal(2.5f, Gap(), 3);
        Assert.NotEqual(wide, sun.position.x);
        Assert.True(rays.eulerAngles.z < angle);
        var pulse = Enumerable.Range(0, 60).Select(i => { Run(1); return (scale: sun.localScale.x, face: scene.Background.SunFace.localPosition.y); }).ToList();
        // Sixty frames make one second of music.
        Assert.InRange(pulse.Max(p => p.scale) - pulse.Min(p => p.scale), 0.04f, 0.05f);
        Assert.InRange(pulse.Max(p => p.face) - pulse.Min(p => p.face), 0.08f, 0.1f);
    }

    [Fact]
    public void GroundChecksCatchAFastFallAndHoldWhileOneCornerIsOnTheFloor()
    {
        // Over a unit a frame at the end, more than the floor is thick.
        scene.Player.transform.position = new Vector3(0, 200);
        while (scene.Player.Airborne) Run(1);
        Assert.Equal(0.5f, Player.y);
        // A ledge overhead, from 0.5 to 0.7: the jump rises through it, lands on its top and stays.
        var ledge = new GameObject("Ledge").AddComponent<BoxCollider2D>();
        // The ledge spans x from -2 to 2 and y from 0.5 to 0.7.
        ledge.transform.position = new Vector2(0, 0.6f);
        ledge.size = new Vector2(4, 0.2f);
        Run(1, KeyCode.Space);
        Run(90);
        // 0.7 + 0.5 puts the player on the ledge's top.
        Assert.Equal((1.2f, 2), (Player.y, Sounds("Land")));
        // The box spans 5.95 to 6.95, so only 0.05 of it is over the floor, which ends at 6.
        scene.Player.transform.position = new Vector3(6.45f, 0.5f);
        Run(1);
        Assert.False(scene.Player.Airborne);
        Run(2, Right);
        Assert.True(scene.Player.Airborne);
    }

    [Fact]
    public void HoldingJumpJumpsAgainOnTheFirstGroundedFrame()
    {
        Run(60);
        for (int i = 0; i < 150; i++)
        {
            Run(1, Jump);
            Assert.True(scene.Player.Airborne);
        }
        // The spawn fall's landing is among the three, so the third jump is still in the air when
        // the loop ends.
        Assert.Equal((3, 3), (Sounds("Jump"), Sounds("Land")));
    }

    [Fact]
    public void CameraTrailsByItsSlackAndAlwaysFollowsHeight()
    {
        Run(60, Right);
        Run(600);
        // At rest, the camera trails the player by one unit on the side it came from and stays 1.5
        // above.
        Assert.Equal(Player.x - 1, scene.Camera.transform.position.x, 0.05f);
        Assert.Equal(Player.y + 1.5f, scene.Camera.transform.position.y, 0.05f);
        Run(120, Left);
        Run(600);
        Assert.Equal(Player.x + 1, scene.Camera.transform.position.x, 0.05f);
    }
}
