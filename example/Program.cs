/*
 * Reads commands from standard input and turns each line into held keys and a frame count. It
 * paces the engine's frames against a stopwatch and then prints the player, the camera, the sun,
 * the status text and any remote players. Input ends on "quit" or at the end of input, and
 * Engine.Quit then sends every behaviour its quit message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// The host's part: builds the scene, then for each typed line holds its keys for its frames, at 60
// frames a second, and prints what the screen shows. The optional argument is the server's address.
var scene = new Scene();
if (args.Length > 0) scene.Multiplayer.ServerAddress = args[0];
var keys = new Dictionary<string, KeyCode> { ["left"] = KeyCode.LeftArrow, ["right"] = KeyCode.RightArrow, ["jump"] = KeyCode.Space, ["g"] = KeyCode.G };
var clock = Stopwatch.StartNew();
long frame = 0;
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var held = new List<KeyCode>();
    int frames = 1;
    // "size W H" resizes the window; with the words then cleared, one frame runs with no key held
    // before the state is printed.
    if (words.Length == 3 && words[0] == "size")
    {
        Camera.main.pixelWidth = int.Parse(words[1]);
        Camera.main.pixelHeight = int.Parse(words[2]);
        words = new string[0];
    }
    // Each key word adds its key and a number word sets the frame count, so "right jump 10" holds
    // both keys for 10 frames.
    foreach (string word in words)
    {
        if (keys.TryGetValue(word, out KeyCode key)) held.Add(key);
        else if (!int.TryParse(word, out frames)) Console.WriteLine("Unknown word: " + word);
    }
    for (int i = 0; i < frames; i++)
    {
        // Frame n is due n*1000/60 ms after start; frame 3, for example, is due at 50 ms. A late
        // frame sleeps 0, so slow frames are caught up without waiting.
        Thread.Sleep(TimeSpan.FromMilliseconds(Math.Max(0, ++frame * 1000 / 60 - clock.ElapsedMilliseconds)));
        Engine.Frame(held.ToArray());
    }
    Show();
}
Engine.Quit();

void Show()
{
    PlayerAnimator look = scene.Animator;
    // The face looks left when its x scale is negative.
    Console.WriteLine($"player {At(scene.Player.transform)} {(scene.Player.Airborne ? "airborne" : "grounded")}, face {look.PlayerFace.sprite.name} looking {(look.PlayerFace.transform.localScale.x < 0 ? "left" : "right")}, body {look.PlayerBody.localScale.x:0.00} x {look.PlayerBody.localScale.y:0.00}");
    Console.WriteLine($"camera {At(scene.Camera.transform)}");
    Transform sun = scene.Background.Sun;
    Console.WriteLine($"sun {At(sun)} scale {sun.localScale.x:0.00}, face at {scene.Background.SunFace.localPosition.y:0.00}, rays at {scene.Background.Rays.eulerAngles.z:0.0} degrees");
    Console.WriteLine(scene.Status.text);
    // Enumerating a Transform walks its direct children, here one per remote player.
    foreach (Transform remote in scene.Remote.visualOutput)
    {
        Console.WriteLine($"remote player {At(remote)} face {remote.GetComponent<PlayerAnimator>().PlayerFace.sprite.name}");
    }
}

static string At(Transform t) => $"({t.position.x:0.00}, {t.position.y:0.00})";
