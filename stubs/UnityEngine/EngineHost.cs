// Stand-in for the Unity engine (UnityEngine): the player loop driven by the host (EngineHost), Time, Input, Application and Screen.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> theObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> theBehaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> theCoroutines = new List<Coroutine>();
        internal static int frameCount;
        private static readonly Dictionary<Tuple<Type, string>, MethodInfo> theMethods = new Dictionary<Tuple<Type, string>, MethodInfo>();

        // Service stand-ins subscribe to clear their own static state; Reset keeps the subscribers.
        public static event Action OnReset;

        // One frame: Start for behaviours not yet started, then FixedUpdate and Update, then one step of each coroutine.
        public static void Frame(float dt)
        {
            frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            Input.NextFrame();
            MonoBehaviour[] behaviours = theBehaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.isStarted && IsLive(mb))
                {
                    mb.isStarted = true;
                    SendMessage(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isStarted && IsLive(mb))
                {
                    // FixedUpdate runs exactly once per frame here, whatever dt is, unlike Unity,
                    // which runs it on a fixed timestep zero or more times per frame.
                    SendMessage(mb, "FixedUpdate");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.isStarted && IsLive(mb))
                {
                    SendMessage(mb, "Update");
                }
            }
            foreach (Coroutine co in theCoroutines.ToArray())
            {
                // A coroutine stops with its behaviour's object; one started this frame waits for the next.
                if (!co.isDone && !co.owner.isDestroyed && co.owner.gameObject.activeInHierarchy && co.lastStepFrame != frameCount)
                {
                    co.Step();
                }
                if (co.isDone || co.owner.isDestroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    theCoroutines.Remove(co);
                }
            }
        }

        // OnApplicationPause to every behaviour on an active object, enabled or not.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in theBehaviours.ToArray())
            {
                if (!mb.isDestroyed && mb.gameObject.activeInHierarchy)
                {
                    SendMessage(mb, "OnApplicationPause", paused);
                }
            }
        }

        // Destroys every object and clears the engine's static state (not PlayerPrefs), then OnReset.
        public static void Reset()
        {
            foreach (GameObject go in theObjects.ToArray())
            {
                Object.Destroy(go);
            }
            theObjects.Clear();
            theBehaviours.Clear();
            theCoroutines.Clear();
            frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Input.Clear();
            Application.isQuitRequested = false;
            Application.targetFrameRate = -1;
            Screen.width = 1080;
            Screen.height = 1920;
            if (OnReset != null)
            {
                OnReset();
            }
        }

        private static bool IsLive(MonoBehaviour mb) { return !mb.isDestroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        // Calls the named message (private ones too) when the behaviour's class declares it.
        internal static void SendMessage(MonoBehaviour mb, string method, params object[] args)
        {
            Tuple<Type, string> key = Tuple.Create(mb.GetType(), method);
            MethodInfo m;
            if (!theMethods.TryGetValue(key, out m))
            {
                Type[] signature = args.Length == 0 ? Type.EmptyTypes : new Type[] { typeof(bool) };
                for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, signature, null);
                }
                theMethods[key] = m;
            }
            if (m != null)
            {
                // An exception thrown by a message escapes Frame and skips the rest of that frame.
                // Unity instead logs it and goes on with the other behaviours.
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        // Removes by reference (Equals treats all destroyed objects as equal).
        internal static void RemoveRef<T>(List<T> list, T item)
        {
            int index = list.FindIndex(each => ReferenceEquals(each, item));
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    // The host sets the mouse and keys; a frame sees the state set before it, and the Down/Up edges for one frame.
    public static class Input
    {
        private static Vector3 myMousePosition;
        private static bool myMouseHeld;
        private static bool myMouseButton;
        private static bool myMouseDown;
        private static bool myMouseUp;
        private static readonly HashSet<KeyCode> myKeysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> myKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> myKeysDown = new HashSet<KeyCode>();

        // No touch screen here: the host drives the mouse.
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index) { return new Touch(); }

        public static Vector3 mousePosition { get { return myMousePosition; } }

        /// <summary>
        /// Only button 0 is tracked. Other buttons always read false, unlike Unity, which reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && myMouseButton; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && myMouseDown; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && myMouseUp; }

        public static bool GetKey(KeyCode key) { return myKeys.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return myKeysDown.Contains(key); }

        public static void SetMouse(float x, float y, bool held)
        {
            myMousePosition = new Vector3(x, y, 0f);
            myMouseHeld = held;
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                myKeysHeld.Add(key);
            }
            else
            {
                myKeysHeld.Remove(key);
            }
        }

        internal static void NextFrame()
        {
            myMouseDown = myMouseHeld && !myMouseButton;
            myMouseUp = !myMouseHeld && myMouseButton;
            myMouseButton = myMouseHeld;
            myKeysDown.Clear();
            myKeysDown.UnionWith(myKeysHeld);
            myKeysDown.ExceptWith(myKeys);
            myKeys.Clear();
            myKeys.UnionWith(myKeysHeld);
        }

        internal static void Clear()
        {
            myMousePosition = Vector3.zero;
            myMouseHeld = myMouseButton = myMouseDown = myMouseUp = false;
            myKeysHeld.Clear();
            myKeys.Clear();
            myKeysDown.Clear();
        }
    }

    public static class Application
    {
        // Set by Quit; the host reads it.
        public static bool isQuitRequested;

        /// <summary>
        /// The value is only stored. Nothing here paces frames by it, since the host chooses dt.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only prints the URL; unlike Unity, nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("[url] " + url); }

        /// <summary>
        /// Unlike Unity, which ends the player, the program keeps running and frames go on until
        /// the host acts on the flag.
        /// </summary>
        public static void Quit() { isQuitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }
}
