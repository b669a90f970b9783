// Stand-in for Unity's scene objects (GameObject, Component, Behaviour, MonoBehaviour, Transform,
// RectTransform), written from the calls the plug-in and the game stand-in make.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] private readonly Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] private bool m_Dying;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        // Created active at the root; a RectTransform in the list replaces the plain Transform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_Transform = (Transform)Attach(rect ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any number is kept, where Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = m_Transform.m_Parent;
                return m_ActiveSelf && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Only activation does anything here: turning an object off calls nothing, where Unity
        /// calls OnDisable on its enabled behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (!was && activeInHierarchy) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adding a RectTransform here attaches a second transform and leaves transform pointing at
        /// the plain one, whereas Unity swaps the object's Transform for the RectTransform.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            Component c = Attach(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Awake(mb);
            return c;
        }

        // Creates and links a component without waking it (Instantiate wakes the whole copy at the end).
        internal Component Attach(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) Engine.s_Behaviours.Add(mb);
            return c;
        }

        // T may be an interface, so lookups test "is T" instead of constraining T to Component.
        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        // Depth-first in hierarchy order; without includeInactive, inactive objects are skipped.
        private bool Collect<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (Component c in m_Components)
            {
                if (!(c is T t)) continue;
                found.Add(t);
                if (firstOnly) return true;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                if (child.gameObject.Collect(found, includeInactive, firstOnly) && firstOnly) return true;
            }
            return false;
        }

        // Self, then ancestors; as in the engine, only objects active in the hierarchy count.
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal override void DestroyNow()
        {
            if (m_Dying) return;
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree) go.m_Dying = true;
            // OnDestroy runs while the whole tree is still intact and non-null, as in the engine.
            foreach (GameObject go in tree)
            {
                // Only OnDestroy is called; Unity first calls OnDisable on behaviours that were
                // active and enabled.
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Engine.Call(mb, Engine.OnDestroyHook);
                }
            }
            m_Transform.Detach();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components)
                {
                    Engine.Forget(c);
                    c.MarkDestroyed();
                }
                go.MarkDestroyed();
            }
        }

        private void CollectTree(List<GameObject> into)
        {
            into.Add(this);
            foreach (Transform child in m_Transform.m_Children) child.gameObject.CollectTree(into);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => (object)m_GameObject == null ? base.GetName() : m_GameObject.name;

        internal override void SetName(string value)
        {
            if ((object)m_GameObject == null) base.SetName(value);
            else m_GameObject.name = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (this is MonoBehaviour mb && mb.m_Awoken) Engine.Call(mb, Engine.OnDestroyHook);
            m_GameObject?.m_Components.Remove(this);
            Engine.Forget(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Started;

        public void Invoke(string methodName, float time) => Engine.Schedule(this, methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0f) throw new ArgumentException("Invoke repeat rate has to be larger than 0.", nameof(repeatRate));
            Engine.Schedule(this, methodName, time, repeatRate);
        }

        public bool IsInvoking() => Engine.IsInvoking(this);
    }

    public class Transform : Component
    {
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => (object)m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => m_LocalPosition = (object)m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        // Per-axis product of the chain's scales: exact unless a rotated parent scales non-uniformly.
        public Vector3 lossyScale => (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return (object)m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!Alive(p)) p = null;
            if ((object)p == m_Parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Detach();
            if ((object)p != null) AttachTo(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                m_LocalScale = (object)p == null ? scale : Divide(scale, p.lossyScale);
            }
            // Moving under an active parent wakes what was waiting in the subtree.
            if (!wasActive && gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        internal void AttachTo(Transform p)
        {
            m_Parent = p;
            p.m_Children.Add(this);
        }

        internal void Detach()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        // Root objects are listed in creation order, so only children can be reordered.
        public void SetAsLastSibling()
        {
            if ((object)m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        // A name, or a path of names separated by '/', below this transform.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.Find(c => c.name == part);
                if ((object)t == null) return null;
            }
            return t;
        }

        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
    }

    // Anchors, pivot and size are kept as set; there is no layout engine behind them.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        // Lower-left corner relative to the anchors; setting it keeps the upper-right corner.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        // Upper-right corner relative to the anchors; setting it keeps the lower-left corner.
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
    }
}
