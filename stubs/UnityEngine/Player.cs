// Stand-in for the Unity player (UnityEngine): the scene's objects, its load, the frame loop with
// its messages and coroutines, and the engine's static state (Time, Application, Screen, Input,
// SystemInfo, QualitySettings, Debug). Player is the host-facing part for the example and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        private class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public object Waiting;
            public double ResumeAt;
        }

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<Routine> s_Routines = new List<Routine>();
        private static readonly List<KeyValuePair<string, string[]>> s_Messages = new List<KeyValuePair<string, string[]>>();
        private static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();
        private static bool s_Loaded;
        internal static double s_Time;
        internal static float s_DeltaTime;
        internal static readonly List<Touch> s_Touches = new List<Touch>();
        internal static readonly List<KeyCode> s_KeysDown = new List<KeyCode>();
        internal static bool s_TouchOverUI;

        public static RuntimePlatform Platform = RuntimePlatform.LinuxEditor;
        public static int ScreenWidth = 1080, ScreenHeight = 1920;
        public static int ProcessorFrequency = 2800;
        public static WebCamDevice[] CameraDevices = { new WebCamDevice("Back Camera", false) };
        /// <summary>The width of the frames a camera device delivers; 0: the width asked for.</summary>
        public static int CameraFrameWidth;
        public static bool QuitRequested;

        /// <summary>Ends every object (OnDisable, OnDestroy) and puts the player back as at launch.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (go.transform.parent == null) Destroy(go);
            s_Objects.Clear();
            s_Routines.Clear();
            s_Messages.Clear();
            s_Loaded = false;
            s_Time = 0;
            s_DeltaTime = 0;
            s_Touches.Clear();
            s_KeysDown.Clear();
            Platform = RuntimePlatform.LinuxEditor;
            ScreenWidth = 1080;
            ScreenHeight = 1920;
            ProcessorFrequency = 2800;
            CameraDevices = new[] { new WebCamDevice("Back Camera", false) };
            CameraFrameWidth = 0;
            QuitRequested = false;
            Application.targetFrameRate = -1;
            Camera.s_Cameras.Clear();
            RenderTexture.active = null;
        }

        /// <summary>Loads the scene built so far: Awake then OnEnable, object by object in creation order.</summary>
        public static void Load()
        {
            s_Loaded = true;
            foreach (GameObject go in s_Objects.ToArray())
                _Wake(go);
        }

        /// <summary>The input of the coming frame only: a touch that begins there, and whether it is on UI.</summary>
        public static void Touch(Vector2 position, bool overUI)
        {
            s_Touches.Add(new Touch { fingerId = s_Touches.Count, phase = TouchPhase.Began, position = position });
            s_TouchOverUI = overUI;
        }

        public static void PressKey(KeyCode key) { s_KeysDown.Add(key); }

        /// <summary>Queued as Unity's UnitySendMessage: delivered at the start of the next frame.</summary>
        public static void SendMessage(string objectName, string methodName, string message)
        {
            s_Messages.Add(new KeyValuePair<string, string[]>(objectName, new[] { methodName, message }));
        }

        public static GameObject Find(string objectName)
        {
            foreach (GameObject go in s_Objects)
                if (go.name == objectName) return go;
            return null;
        }

        /// <summary>One frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            s_DeltaTime = deltaTime;
            s_Time += deltaTime;
            List<KeyValuePair<string, string[]>> messages = new List<KeyValuePair<string, string[]>>(s_Messages);
            s_Messages.Clear();
            foreach (KeyValuePair<string, string[]> m in messages)
            {
                GameObject go = Find(m.Key);
                if (go == null) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    MethodInfo method = FindMethod(c.GetType(), m.Value[0], 1);
                    if (method != null) method.Invoke(c, new object[] { m.Value[1] });
                }
            }
            foreach (Behaviour b in _Behaviours())
                if (!b.m_Started && b.isActiveAndEnabled && b.m_Awoken)
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
            foreach (Behaviour b in _Behaviours())
                if (b.m_Started && b.isActiveAndEnabled) Send(b, "Update");
            _RunRoutines(false);
            foreach (Behaviour b in _Behaviours())
                if (b.m_Started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            _RunRoutines(true);
            s_Touches.Clear();
            s_KeysDown.Clear();
        }

        internal static void Register(GameObject go) { s_Objects.Add(go); }

        internal static void Attach(GameObject go, Component component)
        {
            component.m_GameObject = go;
            go.m_Components.Add(component);
        }

        internal static void Added(Component component)
        {
            if (s_Loaded && component.gameObject.activeInHierarchy) _Wake(component);
        }

        internal static void ActivityChanged(GameObject go, bool nowActive)
        {
            if (!s_Loaded) return;
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                Behaviour b = c as Behaviour;
                if (b == null || !_Follows(c.gameObject, go)) continue;
                if (nowActive && !b.m_Awoken) _Wake(c);
                else if (b.m_Awoken && b.enabled) Send(b, nowActive ? "OnEnable" : "OnDisable");
                if (!nowActive) s_Routines.RemoveAll(r => r.Owner == b);
            }
        }

        // whether the object's activity in the hierarchy follows the change of root
        private static bool _Follows(GameObject go, GameObject root)
        {
            for (GameObject g = go; g != root; g = g.transform.parent.gameObject)
                if (!g.activeSelf) return false;
            return true;
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_Children.ToArray())
                    Destroy(child.gameObject);
                foreach (Component c in go.m_Components.ToArray())
                    _End(c);
                go.transform.SetParent(null);
                s_Objects.Remove(go);
            }
            else if (obj is Component)
            {
                _End((Component)obj);
                ((Component)obj).gameObject.m_Components.Remove((Component)obj);
            }
            obj.m_Destroyed = true;
        }

        private static void _End(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !b.m_Awoken) return;
            if (b.isActiveAndEnabled) Send(b, "OnDisable");
            Send(b, "OnDestroy");
            s_Routines.RemoveAll(r => r.Owner == b);
        }

        private static void _Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
                _Wake(c);
        }

        private static void _Wake(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.m_Awoken || !c.gameObject.activeInHierarchy) return;
            b.m_Awoken = true;
            Send(b, "Awake");
            if (b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        private static List<Behaviour> _Behaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject go in s_Objects.ToArray())
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour) list.Add((Behaviour)c);
            return list;
        }

        internal static void Send(Behaviour b, string message)
        {
            if (!(b is MonoBehaviour)) return;
            MethodInfo method = FindMethod(b.GetType(), message, 0);
            if (method == null) return;
            // An exception from a message propagates out of Load, Frame or whatever sent it, where
            // Unity logs it and goes on with the other scripts. A Start that returns IEnumerator
            // is not run as a coroutine here, unlike Unity.
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>A message is found by name on the class or a base class, the most derived first.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + ":" + name + ":" + parameters;
            MethodInfo found;
            if (s_MethodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameters) { found = m; break; }
            s_MethodCache[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { Owner = owner, Body = body };
            _Step(routine);
            return new Coroutine();
        }

        private static void _Step(Routine routine)
        {
            if (!routine.Body.MoveNext())
            {
                s_Routines.Remove(routine);
                return;
            }
            routine.Waiting = routine.Body.Current;
            WaitForSeconds wait = routine.Waiting as WaitForSeconds;
            if (wait != null) routine.ResumeAt = s_Time + wait.m_Seconds - 1e-6;
            if (!s_Routines.Contains(routine)) s_Routines.Add(routine);
        }

        private static void _RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in s_Routines.ToArray())
            {
                if (!s_Routines.Contains(r)) continue;
                // Any other yielded value, a Coroutine included, resumes on the next frame after
                // Update. In Unity, yielding a Coroutine waits until that coroutine has finished.
                bool ready = endOfFrame ? r.Waiting is WaitForEndOfFrame
                    : !(r.Waiting is WaitForEndOfFrame) && (!(r.Waiting is WaitForSeconds) || s_Time >= r.ResumeAt);
                if (ready) _Step(r);
            }
        }
    }

    public enum RuntimePlatform { LinuxEditor, Android }
    public enum KeyCode { None, Escape }
    public enum TouchPhase { Began, Moved, Ended }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Time
    {
        public static float time { get { return (float)Player.s_Time; } }
        public static float deltaTime { get { return Player.s_DeltaTime; } }
    }

    public static class Application
    {
        /// <summary>
        /// A plain field here, which nothing reads to pace frames, unlike Unity. The host's
        /// deltaTime alone drives Frame.
        /// </summary>
        public static int targetFrameRate = -1;
        public static RuntimePlatform platform { get { return Player.Platform; } }
        public static bool isEditor { get { return Player.Platform == RuntimePlatform.LinuxEditor; } }
        public static bool isMobilePlatform { get { return Player.Platform == RuntimePlatform.Android; } }
        /// <summary>
        /// Only raises the flag for the host, where Unity shuts the player down.
        /// </summary>
        public static void Quit() { Player.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static int width { get { return Player.ScreenWidth; } }
        public static int height { get { return Player.ScreenHeight; } }
    }

    public static class SystemInfo
    {
        public static int processorFrequency { get { return Player.ProcessorFrequency; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public static class Input
    {
        public static int touchCount { get { return Player.s_Touches.Count; } }
        public static Touch GetTouch(int index) { return Player.s_Touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return Player.s_KeysDown.Contains(key); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}
