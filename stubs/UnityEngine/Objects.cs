// Stand-in for the Unity engine: objects, components, the transform hierarchy and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything in a scene; Instantiate copies a hierarchy and DestroyImmediate removes one.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the original's whole hierarchy under parent, keeping local placement; references
        /// that point inside the original point at the matching parts of the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = root.Hierarchy().ToDictionary(o => o, o => (Object)o.MemberwiseClone());
            foreach (Object copy in copies.Values)
            {
                copy.Remap(copies);
            }
            var rootCopy = (GameObject)copies[root];
            rootCopy.name += "(Clone)";
            rootCopy.transform.SetParent(parent);
            foreach (Component c in rootCopy.Hierarchy().OfType<Component>())
            {
                Engine.Add(c);
            }
            return (T)copies[original];
        }

        public static void DestroyImmediate(Object obj)
        {
            var go = (GameObject)obj;
            go.transform.SetParent(null);
            foreach (Component c in go.Hierarchy().OfType<Component>())
            {
                Engine.components.Remove(c);
            }
        }

        // Points every field, array and list of a fresh copy at the copies, so no copy shares a
        // collection or a part with its original.
        void Remap(Dictionary<Object, Object> copies)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(this);
                    if (value is IList list)
                    {
                        list = value is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                        for (int i = 0; i < list.Count; i++)
                        {
                            list[i] = Copy(list[i], copies);
                        }
                        f.SetValue(this, list);
                    }
                    else f.SetValue(this, Copy(value, copies));
                }
            }
        }

        static object Copy(object value, Dictionary<Object, Object> copies)
        {
            return value is Object o && copies.TryGetValue(o, out Object copy) ? copy : value;
        }
    }

    /// <summary>
    /// A scene object: a name, a layer, a Transform and the components added to it.
    /// </summary>
    public class GameObject : Object
    {
        public int layer;
        public Transform transform { get; private set; }
        List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// A behaviour's Awake runs here, as soon as it is added.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Engine.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // This object, its components and all its children's, depth first.
        internal IEnumerable<Object> Hierarchy()
        {
            return components.Prepend<Object>(this).Concat(transform.children.SelectMany(c => c.gameObject.Hierarchy()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent; the world values follow the parent chain.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }
        internal List<Transform> children = new();

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.ToWorld(localPosition);
            set => localPosition = parent == null ? value : parent.ToLocal(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }

        Vector3 ToWorld(Vector3 p)
        {
            p = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? p : parent.ToWorld(p);
        }

        Vector3 ToLocal(Vector3 p)
        {
            p = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.ToLocal(p)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    /// <summary>
    /// Stand-in for the engine's player loop, driven by the host: it holds the scene's live
    /// components and sends the behaviours their messages, found by name, as Unity does.
    /// </summary>
    public static class Engine
    {
        internal static List<Component> components = new();
        internal static int frameCount;

        /// <summary>
        /// Empties the scene and restarts the clock, for a new scene in the same process.
        /// </summary>
        public static void Reset()
        {
            components.Clear();
            frameCount = 0;
            Input.Hold();
        }

        /// <summary>
        /// One frame with the given keys held: Start for each new behaviour, then every Update.
        /// </summary>
        public static void Frame(params KeyCode[] held)
        {
            frameCount++;
            Input.Hold(held);
            var live = components.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(components.Contains))
            {
                Send(b, "Update");
            }
        }

        public static void Quit()
        {
            components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, "OnApplicationQuit"));
        }

        internal static void Add(Component c)
        {
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                b.started = false;
                Send(b, "Awake");
            }
        }

        static void Send(MonoBehaviour b, string message)
        {
            try
            {
                b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, a script's exception is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }
    }
}
