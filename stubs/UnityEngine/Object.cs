// Stand-in for UnityEngine.Object: identity, Unity's null semantics, Instantiate and Destroy,
// written from the calls the plug-in and the game stand-in make.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        private static int s_NextId;

        // Every live object by instance id; ids only grow, so iteration is creation order.
        internal static readonly SortedDictionary<int, Object> s_Live = new SortedDictionary<int, Object>();

        [NonSerialized] private int m_Id;
        [NonSerialized] private string m_Name;
        [NonSerialized] internal bool m_Destroyed;

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            m_Id = ++s_NextId;
            m_Name = m_Name ?? "";
            s_Live[m_Id] = this;
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        // Components answer with their GameObject's name.
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        // A C# null and a destroyed object are both "null" to code using Unity's operators.
        internal static bool Alive(Object o) => (object)o != null && !o.m_Destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = Alive(a), bLive = Alive(b);
            return aLive && bLive ? ReferenceEquals(a, b) : aLive == bLive;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // Destruction is deferred to the end of the current (or, between frames, the next) frame.
        public static void Destroy(Object obj)
        {
            if (Alive(obj)) Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj)) obj.DestroyNow();
        }

        // Assets (textures, meshes, materials...) only need to be marked.
        internal virtual void DestroyNow() => MarkDestroyed();

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            s_Live.Remove(m_Id);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Instantiate((Object)original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        // Without a parent the copy sits at the root where the original is in the world.
        public static Object Instantiate(Object original) => Clone(original, (copy, src) =>
        {
            copy.position = src.position;
            copy.rotation = src.rotation;
        });

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, (copy, src) =>
        {
            if (instantiateInWorldSpace)
            {
                copy.position = src.position;
                copy.rotation = src.rotation;
                copy.localScale = src.lossyScale;
            }
            copy.SetParent(parent, instantiateInWorldSpace);
        });

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, (copy, src) =>
        {
            copy.position = position;
            copy.rotation = rotation;
        });

        // Copies the hierarchy (or the asset), remaps references into it, places it, then wakes it.
        private static Object Clone(Object original, Action<Transform, Transform> place)
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)srcRoot == null)
            {
                Object asset = (Object)CreateBlank(original.GetType());
                map[original] = asset;
                CopyFields(original, asset, typeof(Object), map, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            GameObject root = CopyTree(srcRoot, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, typeof(Component), map, 0);
            }
            root.name = srcRoot.name + "(Clone)";
            place(root.transform, srcRoot.transform);
            Engine.AwakeTree(root);
            return map[original];
        }

        // Objects and components only; fields are filled in once every copy exists to remap to.
        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name, src.transform.GetType());
            copy.layer = src.layer;
            copy.m_ActiveSelf = src.activeSelf;
            map[src] = copy;
            map[src.transform] = copy.transform;
            foreach (Component c in src.m_Components)
            {
                if (!(c is Transform)) map[c] = copy.Attach(c.GetType());
            }
            for (int i = 0; i < src.transform.childCount; i++)
            {
                GameObject child = CopyTree(src.transform.GetChild(i).gameObject, map);
                child.transform.AttachTo(copy.transform);
            }
            return copy;
        }

        // Runs field initializers when there is a parameterless constructor; otherwise (Texture2D,
        // Material...) an empty instance that the field copy fills.
        private static object CreateBlank(Type t)
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (t.GetConstructor(Any, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(t, true);
            object o = FormatterServices.GetUninitializedObject(t);
            (o as Object)?.Register();
            return o;
        }

        // The stand-in's own types copy all their state except [NonSerialized] engine links; other
        // types follow Unity's serializer: public fields that are not [NonSerialized], and
        // [SerializeField] private ones. Readonly fields are copied too.
        private static void CopyFields(object src, object dst, Type stopAt, Dictionary<Object, Object> map, int depth)
        {
            const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = src.GetType(); t != null && t != stopAt; t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsNotSerialized || !(own || f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    if (Copyable(f.FieldType, depth)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
                }
            }
        }

        // Other class types (dictionaries, delegates, non-serializable classes) keep what the
        // constructor made. Plain classes nest at most 10 deep, as in Unity's serializer.
        private static bool Copyable(Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType(), depth);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0], depth);
            return depth < 10 && t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        private static object CopyValue(object value, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || t.IsValueType || t == typeof(string)) return value;
            // References into the copied hierarchy point at the copy; anything else is shared.
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Type e = t.GetElementType();
                Array copy = Array.CreateInstance(e, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), e, map, depth), i);
                return copy;
            }
            if (value is IList list)
            {
                Type e = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, e, map, depth));
                return copy;
            }
            object plain = CreateBlank(value.GetType());
            CopyFields(value, plain, typeof(object), map, depth + 1);
            return plain;
        }
    }
}
