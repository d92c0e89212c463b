// Stand-in for the Unity engine: the objects, the player loop and the few engine types the program calls.
// Nothing is rendered; EngineLoop.RunFrame() runs one frame as the engine would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;

        // As in Unity, only marks the object; a GameObject goes at the end of the frame.
        public static void Destroy(Object obj)
        {
            // This stub defines no == for Object, so a destroyed object never equals null as it
            // does in Unity; destroying a Component only sets its flag, where Unity removes it at
            // the end of the frame.
            if (obj == null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject gameObject) EngineLoop.pendingDestroy.Add(gameObject);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal event Action destroyed;

        public GameObject(string name)
        {
            this.name = name;
            EngineLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            EngineLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal void OnDestroyed()
        {
            foreach (var component in components.ToList()) EngineLoop.Send(component, "OnDestroy");
            destroyed?.Invoke();
        }
    }

    // The engine's player loop.
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        static readonly List<(int frame, Action resume)> scheduled = new List<(int, Action)>();

        public static void RunFrame()
        {
            Time.frameCount++;
            var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in behaviours) Send(behaviour, "Update");
            foreach (var due in scheduled.Where(s => s.frame <= Time.frameCount).ToList())
            {
                scheduled.Remove(due);
                due.resume();
            }
            while (pendingDestroy.Count > 0)
            {
                var gameObject = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                objects.Remove(gameObject);
                gameObject.OnDestroyed();
            }
        }

        internal static void Schedule(int frame, Action resume) => scheduled.Add((frame, resume));

        // Messages are found by name on the class or a base class, public or not.
        internal static void Send(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"({x}, {y})";
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4);

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public enum RenderTextureFormat { ARGB32 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Create allocates nothing and always returns true, and Release does nothing, while
        /// Unity's allocate and free the texture; depth and format are ignored.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    // The renderer: draws nothing.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Built on System.Text.Json with fields included, so public properties are written and
        /// private [SerializeField] fields are not, unlike Unity's JsonUtility, which writes public
        /// and [SerializeField] fields only.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Application
    {
        /// <summary>
        /// The current directory here, not Unity's per-user application data folder.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }
}
