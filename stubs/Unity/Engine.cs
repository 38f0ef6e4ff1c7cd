// Stand-in of Unity's player loop (UnityEngine.Engine is stand-in only: the host drives frames), with Time, Screen, Debug and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host-facing frame driver: object registry, messages, deferred destruction and coroutines.</summary>
    public static partial class Engine
    {
        private static readonly List<Object> _objects = new List<Object>();
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        private static readonly List<(Object obj, float due)> _pendingDestroy = new List<(Object, float)>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => _gameObjects.Where(g => !g._destroyed).ToList();

        internal static void Register(Object o) => _objects.Add(o);
        internal static void RegisterGameObject(GameObject g) => _gameObjects.Add(g);
        internal static IEnumerable<Object> LiveObjects() => _objects.Where(o => !o._destroyed).ToList();

        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (GameObject g in AllObjects)
            {
                if (!includeInactive && !g.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(g))
                {
                    yield return g;
                }
                foreach (Component c in g._components.ToList())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b)
            {
                _behaviours.Add(b);
            }
        }

        /// <summary>Runs one frame: Start (once), Update, coroutines, LateUpdate on active enabled behaviours in creation order, then ends the frame.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            List<Behaviour> list = _behaviours.ToList();
            foreach (Behaviour b in list)
            {
                if (!b._started && b.isActiveAndEnabled)
                {
                    b._started = true;
                    SendMessage(b, "Start");
                }
            }
            foreach (Behaviour b in list)
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    SendMessage(b, "Update");
                }
            }
            RunCoroutines();
            foreach (Behaviour b in list)
            {
                if (b._started && b.isActiveAndEnabled)
                {
                    SendMessage(b, "LateUpdate");
                }
            }
            EndFrame();
        }

        private static void EndFrame()
        {
            Input.EndFrame();
            while (_pendingDestroy.Any(p => p.due <= Time.time))
            {
                List<Object> now = _pendingDestroy.Where(p => p.due <= Time.time).Select(p => p.obj).ToList();
                _pendingDestroy.RemoveAll(p => p.due <= Time.time);
                foreach (Object o in now)
                {
                    DestroyNow(o);
                }
            }
            _objects.RemoveAll(o => o._destroyed);
            _gameObjects.RemoveAll(o => o._destroyed);
            _behaviours.RemoveAll(o => o._destroyed);
        }

        /// <summary>OnApplicationQuit on every behaviour, then destroys every object.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in _behaviours.ToList())
            {
                if (!b._destroyed)
                {
                    SendMessage(b, "OnApplicationQuit");
                }
            }
            DestroyAll();
        }

        /// <summary>
        /// Destroys everything without quitting and resets Input, Screen and Random; the clock goes on
        /// (it never goes back in a running process).
        /// </summary>
        public static void Reset()
        {
            DestroyAll();
            _pendingDestroy.Clear();
            _coroutines.Clear();
            Time.Reset();
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            Random.InitState(0);
        }

        private static void DestroyAll()
        {
            foreach (GameObject g in _gameObjects.ToList())
            {
                if (!g._destroyed && g.transform._parent == null)
                {
                    DestroyNow(g);
                }
            }
            foreach (Object o in _objects.ToList())
            {
                if (!o._destroyed)
                {
                    DestroyNow(o);
                }
            }
            _objects.Clear();
            _gameObjects.Clear();
            _behaviours.Clear();
        }

        /// <summary>Destroys at the end of the frame, or of the first frame at least delay seconds later.</summary>
        internal static void DestroyLater(Object o, float delay)
        {
            if (!_pendingDestroy.Any(p => ReferenceEquals(p.obj, o)))
            {
                _pendingDestroy.Add((o, Time.time + Math.Max(0f, delay)));
            }
        }

        /// <summary>Destroys at once: OnDisable then OnDestroy (children first for a GameObject), then marks destroyed.</summary>
        internal static void DestroyNow(Object o)
        {
            if (o._destroyed)
            {
                return;
            }
            if (o is GameObject g)
            {
                if (g.activeInHierarchy)
                {
                    SendDisable(g);
                }
                DestroyTree(g);
                g.transform._parent?._children.Remove(g.transform);
                g.transform._parent = null;
            }
            else if (o is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b && b._onEnableSent)
                {
                    b._onEnableSent = false;
                    SendMessage(b, "OnDisable");
                }
                if (c is Behaviour b2 && b2._awoken)
                {
                    SendMessage(b2, "OnDestroy");
                }
                c._destroyed = true;
                c._gameObject?._components.Remove(c);
                _coroutines.RemoveAll(r => r._owner == c);
            }
            else
            {
                if (o is ScriptableObject)
                {
                    SendMessage(o, "OnDisable");
                    SendMessage(o, "OnDestroy");
                }
                o._destroyed = true;
            }
        }

        private static void SendDisable(GameObject g)
        {
            foreach (Component c in g._components.ToList())
            {
                if (c is Behaviour b && b._onEnableSent && !b._destroyed)
                {
                    b._onEnableSent = false;
                    SendMessage(b, "OnDisable");
                }
            }
            foreach (Transform child in g.transform._children.ToList())
            {
                if (child.gameObject._activeSelf)
                {
                    SendDisable(child.gameObject);
                }
            }
        }

        private static void DestroyTree(GameObject g)
        {
            foreach (Transform child in g.transform._children.ToList())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in g._components.ToList())
            {
                if (c is Behaviour b && b._awoken && !b._destroyed)
                {
                    SendMessage(b, "OnDestroy");
                }
                c._destroyed = true;
                _coroutines.RemoveAll(r => r._owner == c);
            }
            g._destroyed = true;
        }

        /// <summary>First activation of a component: Awake, then OnEnable when enabled.</summary>
        internal static void Wake(Component c)
        {
            if (c is Behaviour b && !b._awoken && !b._destroyed)
            {
                b._awoken = true;
                SendMessage(b, "Awake");
                if (b.enabled && !b._destroyed && b.gameObject.activeInHierarchy && !b._onEnableSent)
                {
                    b._onEnableSent = true;
                    SendMessage(b, "OnEnable");
                }
            }
        }

        internal static void SetEnabledState(Behaviour b, bool on)
        {
            if (on && !b._onEnableSent)
            {
                b._onEnableSent = true;
                SendMessage(b, "OnEnable");
            }
            else if (!on && b._onEnableSent)
            {
                b._onEnableSent = false;
                SendMessage(b, "OnDisable");
                _coroutines.RemoveAll(r => r._owner == b);
            }
        }

        /// <summary>Called when g's activeInHierarchy flipped: walks the subtree whose state follows g.</summary>
        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            foreach (Component c in g._components.ToList())
            {
                if (!(c is Behaviour b) || b._destroyed)
                {
                    continue;
                }
                if (nowActive)
                {
                    if (!b._awoken)
                    {
                        Wake(b);
                    }
                    else if (b.enabled)
                    {
                        SetEnabledState(b, true);
                    }
                }
                else
                {
                    SetEnabledState(b, false);
                    _coroutines.RemoveAll(r => r._owner == b);
                }
                if (g._destroyed || g.activeInHierarchy != nowActive)
                {
                    return;
                }
            }
            foreach (Transform child in g.transform._children.ToList())
            {
                if (child.gameObject._activeSelf)
                {
                    ActivationChanged(child.gameObject, nowActive);
                }
            }
        }

        /// <summary>Calls a parameterless engine message (Awake, Update, ...) declared anywhere on the object's class chain; exceptions are logged.</summary>
        internal static void SendMessage(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (_messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            _messages[(type, message)] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            if (owner.isActiveAndEnabled)
            {
                _coroutines.Add(co);
                Step(co);
            }
            else
            {
                co._done = true;
            }
            return co;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (co._done || (co._owner as Object) == null)
                {
                    _coroutines.Remove(co);
                    continue;
                }
                if (co._waitFor != null && !co._waitFor._done)
                {
                    continue;
                }
                if (Time.time < co._resumeTime)
                {
                    continue;
                }
                Step(co);
            }
        }

        /// <summary>Advances a coroutine to its next yield; nested enumerators run inline.</summary>
        private static void Step(Coroutine co)
        {
            co._waitFor = null;
            co._resumeTime = 0f;
            while (co._stack.Count > 0)
            {
                IEnumerator top = co._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co._stack.Clear();
                    break;
                }
                if (!more)
                {
                    co._stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w)
                {
                    co._resumeTime = Time.time + w._seconds;
                }
                else if (y is Coroutine other)
                {
                    co._waitFor = other;
                }
                return;
            }
            co._done = true;
            _coroutines.Remove(co);
        }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }

    /// <summary>Screen size; the host may change it.</summary>
    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Log calls go to Application.logMessageReceived, or to the console when nobody listens.</summary>
    public static partial class Debug
    {
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.StackTrace ?? "" : "";
            if (Application.HasLogListener)
            {
                Application.RaiseLog(text, stack, type);
            }
            else
            {
                (type == LogType.Log ? System.Console.Out : System.Console.Error).WriteLine($"[{type}] {text}" + (stack.Length > 0 ? "\n" + stack : ""));
            }
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        internal static bool HasLogListener => logMessageReceived != null;
        internal static void RaiseLog(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
    }
}
