// Stand-in for the Unity engine: only the members that src/ and example/ call, and Engine, a plain
// frame loop that plays a scene as Unity would. Standard input drives it: a KeyCode's name presses
// that key, any other line clicks the Button at that path of GameObject names (a number picks a child).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            Dictionary<object, object> copies = new Dictionary<object, object>();
            GameObject copy = Copy(original.gameObject, copies);
            foreach (object o in copies.Values)
            {
                for (Type t = o.GetType(); t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(o);
                        if (v is UnityEvent e) f.SetValue(o, e.Copy(copies));
                        else if (v is List<Transform> children) f.SetValue(o, children.ConvertAll(c => (Transform)copies[c]));
                        else if (v != null && copies.TryGetValue(v, out object c)) f.SetValue(o, c);
                    }
                }
            }
            copy.transform.SetParent(parent);
            Engine.Wake();
            return (T)copies[original];
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> copies)
        {
            // MemberwiseClone copies every field, private and non-serialized ones too, where
            // Unity's Instantiate copies only serialized fields.
            GameObject copy = (GameObject)original.MemberwiseClone();
            copies[original] = copy;
            Engine.objects.Add(copy);
            copy.components = original.components.ConvertAll(c =>
            {
                Component component = (Component)c.MemberwiseClone();
                if (component is MonoBehaviour b) b.awoken = b.started = false;
                copies[c] = component;
                return component;
            });
            original.transform.children.ForEach(t => Copy(t.gameObject, copies));
            return copy;
        }
    }

    public class GameObject : Object
    {
        public bool activeSelf = true;
        public List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name, Transform parent = null)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, where a new Unity GameObject gets a
            // plain Transform.
            transform = AddComponent<RectTransform>();
            transform.SetParent(parent);
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes. Unlike Unity, no OnEnable, OnDisable or Awake runs here, and
        /// Awake for a newly active object waits for the next Engine.Wake.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Unity calls Awake on an added MonoBehaviour inside AddComponent when the object is
        /// active, but here Awake waits for the next Engine.Wake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Transform parent;
        public List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, localPosition;
        /// <summary>
        /// Height is always sizeDelta.y here, while in Unity the rect equals sizeDelta only when
        /// the anchors meet.
        /// </summary>
        public Rect rect => new Rect { height = sizeDelta.y };
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        /// <summary>
        /// As in Unity, the routine runs to its first yield at once. Here nothing is returned and
        /// the routine is not tied to this behaviour, so deactivating its object does not stop it;
        /// only a scene load clears it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(routine);
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }

        internal void Call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Engine.Log(e.InnerException);
            }
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public static Vector2 zero => new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float height;
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public class Sprite : Object
    {
    }

    public enum KeyCode
    {
        Escape,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    // The host: loads scenes, runs about 60 frames a second, takes one input line a frame.
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool quit;
        internal static int next = -1;
        static int frame;
        static List<(IEnumerator routine, int frame, double at)> routines = new List<(IEnumerator, int, double)>();
        static Stopwatch clock = Stopwatch.StartNew();

        public static void Run(int scene)
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Enqueue(line);
            }) { IsBackground = true }.Start();
            Load(scene);
            while (Step())
            {
            }
        }

        public static void Load(int scene)
        {
            Call("OnDestroy");
            objects.Clear();
            routines.Clear();
            quit = false;
            next = -1;
            SceneManagement.SceneManager.scenes[scene]();
            Wake();
        }

        // One frame: input, Awake and Start where due, Update, coroutines, then a scene load or quit.
        public static bool Step()
        {
            double start = clock.Elapsed.TotalSeconds;
            frame++;
            keys.Clear();
            if (input.TryDequeue(out string line))
            {
                if (Enum.IsDefined(typeof(KeyCode), line)) keys.Add(Enum.Parse<KeyCode>(line));
                else Click(line);
            }
            Wake();
            foreach (MonoBehaviour b in Behaviours(true).Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in Behaviours(true)) b.Call("Update");
            foreach (var r in routines.ToList())
            {
                if (r.frame < frame && r.at <= clock.Elapsed.TotalSeconds)
                {
                    routines.Remove(r);
                    Resume(r.routine);
                }
            }
            if (quit)
            {
                Call("OnApplicationQuit");
                Call("OnDestroy");
                objects.Clear();
                return false;
            }
            if (next >= 0) Load(next);
            int left = (int)((start + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000);
            if (left > 0) Thread.Sleep(left);
            return true;
        }

        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            GameObject found = objects.FirstOrDefault(o => o.name == names[0]);
            foreach (string name in names.Skip(1))
            {
                List<Transform> children = found?.transform.children ?? new List<Transform>();
                found = (int.TryParse(name, out int i) ? children.ElementAtOrDefault(i) : children.FirstOrDefault(c => c.gameObject.name == name))?.gameObject;
            }
            return found;
        }

        static void Click(string path)
        {
            GameObject button = Find(path);
            if (button == null || !button.activeInHierarchy) return;
            try
            {
                button.GetComponent<Button>()?.onClick.Invoke();
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        internal static void Wake()
        {
            foreach (MonoBehaviour b in Behaviours(true).Where(b => !b.awoken))
            {
                b.awoken = true;
                b.Call("Awake");
            }
        }

        internal static void Resume(IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Log(e);
                return;
            }
            double wait = routine.Current is WaitForSeconds w ? w.seconds : 0;
            routines.Add((routine, frame, clock.Elapsed.TotalSeconds + wait));
        }

        internal static void Log(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        static void Call(string method)
        {
            foreach (MonoBehaviour b in Behaviours(false)) b.Call(method);
        }

        static List<MonoBehaviour> Behaviours(bool active)
        {
            return objects.Where(o => !active || o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction listener)
        {
            listeners.Add(listener);
        }

        public void Invoke()
        {
            foreach (UnityAction listener in listeners) listener();
        }

        // A copied object's listeners call the copy's own parts.
        internal UnityEvent Copy(Dictionary<object, object> copies)
        {
            UnityEvent copy = new UnityEvent();
            foreach (UnityAction l in listeners)
            {
                copy.listeners.Add(l.Target != null && copies.TryGetValue(l.Target, out object target) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, l.Method) : l);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>
    /// verticalNormalizedPosition is a plain field here, so setting it moves no content, unlike
    /// Unity's property.
    /// </summary>
    public class ScrollRect : Component
    {
        public RectTransform content, viewport;
        public float scrollSensitivity, verticalNormalizedPosition;
    }
}

namespace TMPro
{
    /// <summary>
    /// TMP_Text is concrete here so that AddComponent can build it, while in TextMesh Pro it is
    /// abstract.
    /// </summary>
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            Success,
            ConnectionError,
        }

        public Result result;
        public DownloadHandler downloadHandler = new DownloadHandler();
        string uri;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { uri = uri };
        }

        /// <summary>
        /// The uri is read as a local file path, and the request finishes before this returns,
        /// unlike Unity's asynchronous request. Only an IOException becomes ConnectionError; other
        /// exceptions propagate.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                downloadHandler.text = File.ReadAllText(uri);
                result = Result.Success;
            }
            catch (IOException)
            {
                result = Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text;
    }

    public class UnityWebRequestAsyncOperation
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The build's scenes by index, registered by the host.
        public static Action[] scenes;

        public static void LoadScene(int index)
        {
            Engine.next = index;
        }
    }
}
