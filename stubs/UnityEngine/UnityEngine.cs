// Stand-in for the Unity engine (UnityEngine.dll), not Unity itself: only the members that the
// game's scripts call, so that they build and run outside Unity. There is no renderer: what a
// player would see (a Text whose text changes, a GUI label) is written to the console with the
// object's name. Frame.Run plays one frame of Unity's player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Builds a new object tree from a prefab that Resources.Load read: one line a child, its
        /// path under the root ("." for the root), its component types and public fields to set
        /// (field=resource path).
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject prefab = (GameObject)original;
            Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
            foreach (string line in prefab.layout)
            {
                string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                {
                    continue;
                }
                string path = parts[0];
                int slash = path.LastIndexOf('/');
                GameObject obj = new GameObject(path == "." ? prefab.name + "(Clone)" : path.Substring(slash + 1), typeof(RectTransform));
                if (path != ".")
                {
                    obj.transform.SetParent(made[slash < 0 ? "." : path.Substring(0, slash)].transform);
                }
                made[path] = obj;
                Component component = null;
                foreach (string part in parts.Skip(1))
                {
                    int eq = part.IndexOf('=');
                    if (eq < 0)
                    {
                        component = obj.AddComponent(FindType(part));
                    }
                    else
                    {
                        component.GetType().GetField(part.Substring(0, eq)).SetValue(component, Resources.Load(part.Substring(eq + 1)));
                    }
                }
            }
            return made["."];
        }

        static Type FindType(string name)
        {
            Assembly engine = typeof(Object).Assembly;
            return engine.GetType("UnityEngine." + name) ?? engine.GetType("UnityEngine.UI." + name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.Destroy();
            }
        }

        internal virtual void Destroy()
        {
            destroyed = true;
        }

        /// <summary>There is one scene only, so nothing is unloaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in Unity, a destroyed or unloaded object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        /// <summary>Set on a prefab loaded from Resources: the layout that Instantiate builds.</summary>
        internal readonly string[] layout;
        readonly List<Component> _components = new List<Component>();
        bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            scene.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, string[] layout)
        {
            this.name = name;
            this.layout = layout;
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _active; }
        }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            _active = value;
        }

        public static GameObject Find(string name)
        {
            return scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return _components.FirstOrDefault(c => c.GetType().Name == type);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour)
            {
                Frame.Add((MonoBehaviour)component);
            }
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            _components.Add(component);
        }

        internal override void Destroy()
        {
            base.Destroy();
            scene.Remove(this);
            _components.ForEach(c => c.Destroy());
            transform.children.ToList().ForEach(c => c.gameObject.Destroy());
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    /// <summary>
    /// Stand-in only: Unity's player loop. Awake runs when a behaviour is added; each Run calls Start
    /// of the new behaviours, then Update and OnGUI of the enabled ones on active objects.
    /// </summary>
    public static class Frame
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        /// <summary>The behaviour whose OnGUI runs, for GUI's console lines.</summary>
        internal static MonoBehaviour current;

        internal static void Add(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            Call(behaviour, "Awake");
        }

        public static void Run()
        {
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour behaviour in Active().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Active())
            {
                Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in Active())
            {
                current = behaviour;
                Call(behaviour, "OnGUI");
            }
        }

        static MonoBehaviour[] Active()
        {
            return behaviours.Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy).ToArray();
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (info != null)
                {
                    info.Invoke(behaviour, null);
                }
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get; private set; }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        public void SetAsLastSibling()
        {
            Transform oldParent = parent;
            SetParent(null);
            SetParent(oldParent);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
            {
                sizeDelta.x = size;
            }
            else
            {
                sizeDelta.y = size;
            }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG's header; the stand-in keeps no pixels.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// Reads the project's Resources folder, copied beside the program: a .prefab is a layout file,
    /// a .png a Texture2D, anything else a TextAsset.
    /// </summary>
    public static class Resources
    {
        static readonly string root = Path.Combine(Application.home, "Resources");

        public static Object Load(string path)
        {
            string dir = Path.Combine(root, Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            string name = Path.GetFileName(path);
            switch (file == null ? null : Path.GetExtension(file))
            {
                case null:
                    return null;
                case ".prefab":
                    return new GameObject(name, File.ReadAllLines(file));
                case ".png":
                    Texture2D texture = new Texture2D(0, 0) { name = name };
                    texture.LoadImage(File.ReadAllBytes(file));
                    return texture;
                default:
                    return new TextAsset { name = name, text = File.ReadAllText(file) };
            }
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            Object.DestroyImmediate(assetToUnload);
        }
    }

    public enum RuntimePlatform { Android, IPhonePlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>The device: the player or a test sets its platform and network.</summary>
    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>The program's folder.</summary>
        internal static readonly string home = Path.GetDirectoryName(typeof(Application).Assembly.Location);
        public static string persistentDataPath = Path.Combine(home, "PersistentData");
        /// <summary>Stand-in only: set by Quit; the player ends on it.</summary>
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("[Application] Quit");
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application] OpenURL " + url);
        }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }

        public static int GetInt(string key)
        {
            int value;
            return ints.TryGetValue(key, out value) ? value : 0;
        }

        public static void Save()
        {
        }
    }

    public static class Screen
    {
        public static int width = 1334;
        public static int height = 750;
    }

    /// <summary>Writes a label when its text changes, with the name of the object that draws it.</summary>
    public static class GUI
    {
        static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        public static void Label(Rect position, string text)
        {
            Draw(position, text);
        }

        public static void Label(Rect position, Texture image)
        {
            Draw(position, "[" + image.name + " " + image.width + "x" + image.height + "]");
        }

        public static void Box(Rect position, string text)
        {
            Draw(position, text);
        }

        static void Draw(Rect position, string text)
        {
            string key = Frame.current.name + position.x + "," + position.y;
            string old;
            if (text.Length > 0 && !(shown.TryGetValue(key, out old) && old == text))
            {
                Console.WriteLine("[" + Frame.current.name + "] " + text);
            }
            shown[key] = text;
        }
    }

    public enum TextAnchor { MiddleCenter }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return Math.Max(0f, Math.Min(1f, value));
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>There is no Java side: each call is written to the console and gives default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Console.WriteLine("[Java] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            object value = typeof(T) == typeof(AndroidJavaObject) ? new AndroidJavaObject(className + "." + fieldName) : null;
            return (T)value;
        }
    }
}
