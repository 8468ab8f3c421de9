using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The stand-in's statics and the scripts' statics are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene for each test, with the console caught so that the sounds can be counted.
/// </summary>
public abstract class SceneTest
{
    protected readonly Scene scene = new Scene();
    readonly StringWriter console = new StringWriter();

    protected SceneTest()
    {
        Console.SetOut(console);
    }

    protected Vector3 Player => scene.Player.transform.position;
    protected string Face => scene.Animator.PlayerFace.sprite.name;

    protected void Run(int frames, params KeyCode[] keys)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(keys);
        }
    }

    protected int Sounds(string name)
    {
        return Regex.Matches(console.ToString(), $"Sound: {name},").Count;
    }
}
