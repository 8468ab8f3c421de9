using TMPro;
using UnityEngine;

/// <summary>
/// Builds the game's scene in code and wires the inspector fields, as the editor's scene would; the
/// example and the tests both start from it.
/// </summary>
public class Scene
{
    public Camera Camera;
    public BGManager Background;
    public Level Level;
    public PlayerScript Player;
    public PlayerAnimator Animator => Player.animator;
    public Multiplayer Multiplayer;
    public MPRenderer Remote;
    public TextMeshProUGUI Status => Multiplayer.dbg;

    public Scene()
    {
        Engine.Reset();
        Camera = Add<Camera>("Main Camera", null);
        Camera.pixelWidth = 1920;
        Camera.pixelHeight = 1080;
        Camera.transform.position = new Vector3(0, 1.5f, -10);

        Background = Add<BGManager>("Background", Camera.transform);
        Background.Sun = Child("Sun", Background.transform);
        Background.SunFace = Child("SunFace", Background.Sun);
        Background.Rays = Child("Rays", Background.transform);
        Background.Music = Add<AudioSource>("Music", Background.transform);
        // A play-on-awake source.
        Background.Music.Play();

        // An upper floor whose right edge drops to a lower floor, and a platform raised one unit
        // above the lower floor.
        Level = Add<Level>("Level", null);
        Level.Spawnpoint = Child("Spawnpoint", Level.transform);
        Level.Spawnpoint.position = new Vector3(0, 3);
        Box("Upper floor", new Vector2(-4, -0.5f), new Vector2(20, 1));
        Box("Lower floor", new Vector2(10, -3.5f), new Vector2(40, 1));
        Box("Platform", new Vector2(14, -2.5f), new Vector2(4, 1));

        var faces = new[] { new Sprite("normal"), new Sprite("rising"), new Sprite("falling"), new Sprite("emote") };
        Player = Add<PlayerScript>("Player", null);
        Player.gameObject.layer = 2;
        Player.gameObject.AddComponent<BoxCollider2D>();
        Player.animator = Look(Player.gameObject, faces);
        Player.Effects = new[] { Add<AudioSource>("Jump", Player.transform), Add<AudioSource>("Land", Player.transform) };
        // The level loader puts the player on the spawn point.
        Player.transform.position = Level.Spawnpoint.position;

        Multiplayer = Add<Multiplayer>("Network", null);
        Multiplayer.dbg = Add<TextMeshProUGUI>("Status", null);
        Remote = Multiplayer.gameObject.AddComponent<MPRenderer>();
        Remote.visualOutput = Child("Remote players", null);
        Remote.visual = new GameObject("Remote player");
        Look(Remote.visual, faces);
        Remote.visual.AddComponent<MPSFX>().Sounds = new[] { Add<AudioSource>("Remote jump", Remote.visual.transform), Add<AudioSource>("Remote land", Remote.visual.transform) };
    }

    // The body with its four outline bars, and the face, both the local player's and the prefab's.
    static PlayerAnimator Look(GameObject root, Sprite[] faces)
    {
        var look = root.AddComponent<PlayerAnimator>();
        look.PlayerBody = Child("Body", root.transform);
        look.PlayerOutlines = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            look.PlayerOutlines[i] = Child("Outline " + i, look.PlayerBody);
        }
        look.PlayerFace = Add<SpriteRenderer>("Face", root.transform);
        look.PlayerFace.sprite = faces[0];
        look.PlayerFaces = faces;
        return look;
    }

    static void Box(string name, Vector2 center, Vector2 size)
    {
        var box = Add<BoxCollider2D>(name, null);
        box.transform.position = center;
        box.size = size;
    }

    static Transform Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.transform;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        return Child(name, parent).gameObject.AddComponent<T>();
    }
}
