// Stand-in for the Unity engine: time, input, camera, sound, sprites, 2D physics and the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }

    /// <summary>
    /// The game clock: every frame lasts a fixed 1/60 s.
    /// </summary>
    public static class Time
    {
        public static float deltaTime => 1 / 60f;
        public static float unscaledDeltaTime => 1 / 60f;
        public static float realtimeSinceStartup => Engine.frameCount / 60f;
    }

    public enum KeyCode
    {
        Space,
        LeftArrow,
        RightArrow,
        G
    }

    /// <summary>
    /// The keys that the host holds in this frame and the last; the arrows make the Horizontal axis
    /// and Space the Jump button.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new();
        static HashSet<KeyCode> before = new();

        internal static void Hold(params KeyCode[] keys)
        {
            before = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static float GetAxisRaw(string axis)
        {
            if (axis != "Horizontal") throw new ArgumentException("Input Axis " + axis + " is not set up");
            return (held.Contains(KeyCode.RightArrow) ? 1 : 0) - (held.Contains(KeyCode.LeftArrow) ? 1 : 0);
        }

        public static bool GetButton(string button)
        {
            if (button != "Jump") throw new ArgumentException("Input Button " + button + " is not set up");
            return held.Contains(KeyCode.Space);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !before.Contains(key);
        }
    }

    /// <summary>
    /// An orthographic camera; the last one added is the main one, and the host sets the window's
    /// size in pixels.
    /// </summary>
    public class Camera : Component
    {
        public static Camera main { get; private set; }
        public float orthographicSize = 5;
        public int pixelWidth;
        public int pixelHeight;

        public Camera()
        {
            main = this;
        }
    }

    /// <summary>
    /// Nothing can sound here, so Play writes the sound's name and pitch to the console; time counts
    /// the seconds since Play.
    /// </summary>
    public class AudioSource : Component
    {
        public float pitch = 1;
        float playedAt = -1;

        public float time => playedAt < 0 ? 0 : Time.realtimeSinceStartup - playedAt;

        public void Play()
        {
            playedAt = Time.realtimeSinceStartup;
            Console.WriteLine($"Sound: {gameObject.name}, pitch {pitch:0.00}");
        }
    }

    /// <summary>
    /// A blank placeholder image with a name.
    /// </summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    /// <summary>
    /// An axis-aligned box, size in world units, centred on its transform.
    /// </summary>
    public class BoxCollider2D : Component
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public BoxCollider2D collider;
        public float distance;
        public Vector2 point;
    }

    public static class Physics2D
    {
        /// <summary>
        /// The nearest box along the ray, with no distance limit. A ray that starts inside a box or on
        /// its edge hits it at distance 0, and boxes on layer 2 (Ignore Raycast) are skipped.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Vector2 dir = direction.normalized;
            var best = new RaycastHit2D();
            foreach (BoxCollider2D box in Engine.components.OfType<BoxCollider2D>().Where(b => b.gameObject.layer != 2))
            {
                Vector2 min = (Vector2)box.transform.position - box.size / 2, max = min + box.size;
                float near = 0, far = float.PositiveInfinity;
                // near starts at 0, so a ray from inside a box or from its edge hits it there.
                if (!(Slab(origin.x, dir.x, min.x, max.x, ref near, ref far) && Slab(origin.y, dir.y, min.y, max.y, ref near, ref far))) continue;
                if (best.collider == null || near < best.distance)
                {
                    best = new RaycastHit2D { collider = box, distance = near, point = origin + dir * near };
                }
            }
            return best;
        }

        // Narrows near..far to where the ray is between lo and hi on one axis; false once they cross.
        static bool Slab(float origin, float dir, float lo, float hi, ref float near, ref float far)
        {
            if (dir == 0) return origin >= lo && origin <= hi;
            float t0 = (lo - origin) / dir, t1 = (hi - origin) / dir;
            near = Math.Max(near, Math.Min(t0, t1));
            far = Math.Min(far, Math.Max(t0, t1));
            return near <= far;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}
