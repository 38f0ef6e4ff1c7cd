// Stand-in of Unity's Object (base of everything the engine owns), ScriptableObject, Resources and the RequireComponent attribute.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Base of every engine object: an id, a name, and "destroyed compares equal to null".</summary>
    public partial class Object
    {
        private static int _nextId;
        [NonSerialized] private int _id;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal bool _dontDestroyOnLoad;
        [NonSerialized] private string _name = "";

        public Object()
        {
            _id = ++_nextId;
            Engine.Register(this);
        }

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        public int GetInstanceID() => _id;

        private static bool IsNull(Object o) => (object)o == null || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

        /// <summary>Destroys at the end of the current frame (or of the first frame t seconds later).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) { Engine.DestroyLater(obj, t); } }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) { Engine.DestroyNow(obj); } }
        public static void DontDestroyOnLoad(Object target) { if (!IsNull(target)) { target._dontDestroyOnLoad = true; } }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.SceneObjects(typeof(T), includeInactive).Cast<T>().ToArray();
    }

    /// <summary>Data object not attached to a GameObject; CreateInstance calls Awake and OnEnable.</summary>
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.SendMessage(so, "Awake");
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public static partial class Resources
    {
        /// <summary>Every live object of the type (assets, prefabs and scene objects, active or not).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.LiveObjects().OfType<T>().ToArray();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { m_Type0 = type; }
        public Type m_Type0;
    }
}
