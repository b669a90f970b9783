// Stand-in for Unity's player loop and engine services (Time, Input, Resources, SystemInfo,
// LayerMask, Debug), written from the calls the plug-in and the game stand-in make, plus the
// host-facing driver UnityEngine.StandIn.Engine that runs frames in place of the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, D = 100, E = 101, F = 102, Q = 113, R = 114, S = 115, W = 119,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324,
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Time
    {
        // Kept in double so long runs of small frames add up without drift.
        internal static double s_Time, s_Unscaled;

        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            s_Time += deltaTime;
            s_Unscaled += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => s_Held.Contains(key) || s_Down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        // Host-facing. Starting to hold a key is also its key-down for the next frame.
        public static void Hold(KeyCode key)
        {
            if (s_Held.Add(key)) s_Down.Add(key);
        }

        public static void Release(KeyCode key) => s_Held.Remove(key);

        // Host-facing: down (and pressed) for the next frame only.
        public static void Press(KeyCode key) => s_Down.Add(key);

        internal static void EndFrame() => s_Down.Clear();

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Builtin = new Dictionary<string, Object>();

        // Live objects of the type, inactive ones and assets included, in creation order.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in Object.s_Live.Values)
            {
                if (o is T t) found.Add(t);
            }
            return found.ToArray();
        }

        // One object per type and path, named after the path's file name.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + "|" + path;
            if (!s_Builtin.TryGetValue(key, out Object o) || !Object.Alive(o))
            {
                o = (T)Activator.CreateInstance(typeof(T), true);
                o.name = Path.GetFileNameWithoutExtension(path);
                s_Builtin[key] = o;
            }
            return (T)o;
        }
    }

    public static class SystemInfo
    {
        // Settable so the host can play a headless server (GraphicsDeviceType.Null).
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.OpenGLCore;
    }

    public struct LayerMask
    {
        private static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            Reset();
        }

        public static int NameToLayer(string layerName) =>
            string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] : "";

        // Host-facing: the game names its own layers (e.g. "piece").
        public static void SetLayerName(int layer, string name) => s_Names[layer] = name ?? "";

        internal static void Reset()
        {
            for (int i = 0; i < s_Names.Length; i++) s_Names[i] = "";
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.StandIn
{
    // Host-facing driver: runs frames the way the engine's player loop does.
    public static class Engine
    {
        // Exceptions thrown by lifecycle methods, invoked methods and click handlers, in order.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal const int AwakeHook = 0, StartHook = 1, UpdateHook = 2, LateUpdateHook = 3, OnDestroyHook = 4;
        private static readonly string[] s_HookNames = { "Awake", "Start", "Update", "LateUpdate", "OnDestroy" };
        private static readonly Dictionary<Type, MethodInfo[]> s_Hooks = new Dictionary<Type, MethodInfo[]>();

        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<Invocation> s_Invokes = new List<Invocation>();

        private sealed class Invocation
        {
            public MonoBehaviour Target;
            public MethodInfo Method;
            public double Due;
            public float Rate; // 0 for a one-shot Invoke
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] live = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in live)
            {
                if (!Runnable(mb, false)) continue;
                mb.m_Started = true;
                Call(mb, StartHook);
            }
            foreach (MonoBehaviour mb in live)
            {
                if (Runnable(mb, true)) Call(mb, UpdateHook);
            }
            RunInvokes();
            foreach (MonoBehaviour mb in live)
            {
                if (Runnable(mb, true)) Call(mb, LateUpdateHook);
            }
            // OnDestroy may destroy more, so drain until nothing is left.
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) Object.DestroyImmediate(o);
            }
            Input.EndFrame();
        }

        // Counts the frame times handed to Frame (game time at timeScale 1), so it always ends.
        public static void Run(float seconds, float frameTime = 0.1f)
        {
            double left = seconds;
            while (left > 1e-7)
            {
                float dt = (float)Math.Min(frameTime, left);
                Frame(dt);
                left -= dt;
            }
        }

        // Forgets every object without OnDestroy; old references then compare equal to null.
        public static void Reset()
        {
            foreach (Object o in Object.s_Live.Values) o.m_Destroyed = true;
            Object.s_Live.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            Exceptions.Clear();
            Time.Reset();
            Input.Reset();
            LayerMask.Reset();
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.OpenGLCore;
            RenderTexture.active = null;
        }

        // Live root GameObjects in creation order.
        public static GameObject[] Roots()
        {
            var roots = new List<GameObject>();
            foreach (Object o in Object.s_Live.Values)
            {
                if (o is GameObject go && (object)go.transform.m_Parent == null) roots.Add(go);
            }
            return roots.ToArray();
        }

        private static bool Runnable(MonoBehaviour mb, bool started) =>
            !mb.m_Destroyed && mb.m_Awoken && mb.m_Started == started && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void QueueDestroy(Object obj)
        {
            if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Destroyed) return;
            mb.m_Awoken = true;
            Call(mb, AwakeHook);
        }

        // Wakes what waited for activation, parents first and in component order; an Awake that
        // deactivates its object postpones the rest.
        internal static void AwakeTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && ReferenceEquals(mb.m_GameObject, go)) Awake(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) AwakeTree(child.gameObject);
        }

        // Drops a destroyed component from the loop and cancels its pending invokes.
        internal static void Forget(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Remove(mb);
            CancelInvokes(mb);
        }

        internal static void Call(MonoBehaviour mb, int hook)
        {
            Type type = mb.GetType();
            if (!s_Hooks.TryGetValue(type, out MethodInfo[] hooks))
            {
                hooks = Array.ConvertAll(s_HookNames, n => FindMethod(type, n));
                s_Hooks[type] = hooks;
            }
            if (hooks[hook] != null) Execute(hooks[hook], mb);
        }

        // By name on the runtime type, public or private, declared there or on a base class.
        private static MethodInfo FindMethod(Type type, string name)
        {
            const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        // As the engine does, an exception is logged and the loop goes on.
        private static void Execute(MethodInfo method, object target)
        {
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        internal static void Report(Exception e)
        {
            Console.Error.WriteLine(e);
            Exceptions.Add(e);
        }

        internal static void Schedule(MonoBehaviour mb, string methodName, float time, float rate)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new Invocation { Target = mb, Method = m, Due = Time.s_Time + time, Rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour mb) => s_Invokes.RemoveAll(i => ReferenceEquals(i.Target, mb));

        internal static bool IsInvoking(MonoBehaviour mb) => s_Invokes.Exists(i => ReferenceEquals(i.Target, mb));

        // Fires due calls in due-time order; a repeating call catches up once per elapsed period.
        private static void RunInvokes()
        {
            double now = Time.s_Time;
            while (true)
            {
                Invocation next = null;
                foreach (Invocation inv in s_Invokes)
                {
                    if (inv.Due <= now && inv.Target.gameObject.activeInHierarchy && (next == null || inv.Due < next.Due)) next = inv;
                }
                if (next == null) break;
                if (next.Rate > 0f) next.Due += next.Rate;
                else s_Invokes.Remove(next);
                Execute(next.Method, next.Target);
            }
            // Periods that fell due while the object was inactive are skipped, not made up later;
            // a one-shot Invoke waits until the object is active again.
            foreach (Invocation inv in s_Invokes)
            {
                while (inv.Rate > 0f && inv.Due <= now) inv.Due += inv.Rate;
            }
        }
    }
}
