// Stand-in for the Unity engine's GameObject (UnityEngine); no engine on this machine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal long m_notified;
        internal string m_tag = "Untagged";
        readonly Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.s_gameObjects.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, while Unity only accepts a layer from 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws a UnityException when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
        }

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf != value)
                EngineLoop.ChangeHierarchy(this, () => m_activeSelf = value);
        }

        [Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
        public void SetActiveRecursively(bool state)
        {
            EngineLoop.ChangeHierarchy(this, () =>
            {
                foreach (GameObject go in EngineLoop.Hierarchy(this))
                    go.m_activeSelf = state;
            });
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return GetComponent(typeof(T)) as T;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                if (c.GetType().Name == type)
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            return m_components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return (T[])GetComponentsInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.Hierarchy(this))
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_components)
                {
                    if (type.IsInstanceOfType(c))
                        found.Add(c);
                }
            }
            Component[] array = (Component[])Array.CreateInstance(type, found.Count);
            found.CopyTo(array);
            return array;
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_gameObject = this;
            m_components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineLoop.s_behaviours.Add(behaviour);
                if (activeInHierarchy)
                    EngineLoop.Awaken(behaviour);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            EngineLoop.SendMessage(new GameObject[] { this }, methodName, value, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            List<GameObject> targets = new List<GameObject>();
            for (Transform t = m_transform; t != null; t = t.m_parent)
                targets.Add(t.gameObject);
            EngineLoop.SendMessage(targets, methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            EngineLoop.SendMessage(EngineLoop.Hierarchy(this), methodName, parameter, options);
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool fromRoot = name.StartsWith("/");
            int first = fromRoot ? 1 : 0;
            foreach (GameObject go in EngineLoop.s_gameObjects)
            {
                if (go.name != parts[first] || !go.activeInHierarchy || fromRoot && go.m_transform.m_parent != null)
                    continue;
                Transform found = go.m_transform;
                for (int i = first + 1; i < parts.Length && found != null; i++)
                    found = found.Find(parts[i]);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, and null from FindGameObjectWithTag
        /// and FindWithTag, unlike Unity, which throws a UnityException; as in Unity, only objects
        /// active in the hierarchy are returned.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.s_gameObjects.FindAll(go => go.m_tag == tag && go.activeInHierarchy).ToArray();
        }
    }
}
