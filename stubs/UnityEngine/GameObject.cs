// Stands in for UnityEngine.GameObject and Transform: components, active state, hierarchy, Find and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inWorld;
        bool active = true;
        readonly Transform _transform;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool world)
        {
            this.name = name;
            inWorld = world;
            _transform = new Transform();
            _transform.go = this;
            components.Add(_transform);
            if (world) Host.objects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            // Only Awake is sent when an object becomes active; OnEnable and OnDisable are never
            // called here, unlike Unity.
            if (!was && activeInHierarchy) Host.Wake(this);
        }

        internal void SetActiveSilently(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetTypes().FirstOrDefault(x => x.Name == className && typeof(Component).IsAssignableFrom(x));
                if (t != null) return AddComponent(t);
            }
            Debug.LogError("Can't add component because class '" + className + "' doesn't exist!");
            return null;
        }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Host.InitSerialized(c);
            c.go = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && inWorld && activeInHierarchy && Host.deferAwake == 0) Host.Awake(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject g in Tree())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                foreach (Component c in g.components) if (!c.destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        // this object and all below it, parents first
        internal List<GameObject> Tree()
        {
            List<GameObject> list = new List<GameObject> { this };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform t in list[i].transform.children) list.Add(t.gameObject);
            return list;
        }

        /// <summary>
        /// A message that nothing handles is silently dropped; Unity's SendMessage logs an error by
        /// default.
        /// </summary>
        public void SendMessage(string methodName) { Host.Send(this, methodName, null, false); }
        public void SendMessage(string methodName, object value) { Host.Send(this, methodName, value, true); }

        public static GameObject Find(string name)
        {
            // Matches the exact name only, first in creation order; Unity also accepts a path such
            // as parent/child.
            foreach (GameObject g in Host.objects)
                if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            // Adds the parents' positions only; unlike Unity, parent rotation and scale do not
            // affect the world position.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 world = position;
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (value != null) value.children.Add(this);
                position = world;
                Host.SetInWorld(gameObject, value == null || value.gameObject.inWorld);
            }
        }

        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Transform FindChild(string name)
        {
            foreach (Transform t in children) if (!t.destroyed && t.name == name) return t;
            return null;
        }

        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }
    }
}
