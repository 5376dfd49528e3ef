// Stand-in for the Unity engine's Object (UnityEngine); no engine on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextInstanceId = 1;
        internal static readonly ConditionalWeakTable<Object, object> s_allObjects = new ConditionalWeakTable<Object, object>();

        int m_instanceId;
        string m_name = string.Empty;
        internal bool m_destroyed;

        public Object()
        {
            // Ids here count up from 1 for every object. Unity gives objects created at runtime
            // negative instance ids, so code should rely only on an id being unique, not on its
            // sign or size.
            m_instanceId = s_nextInstanceId++;
            s_allObjects.Add(this, null);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string p_name) { m_name = p_name; }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return Compare(this, (Object)other);
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        static bool IsNull(Object p_obj)
        {
            return (object)p_obj == null || p_obj.m_destroyed;
        }

        static bool Compare(Object p_lhs, Object p_rhs)
        {
            bool lhsNull = IsNull(p_lhs);
            bool rhsNull = IsNull(p_rhs);
            if (lhsNull || rhsNull)
                return lhsNull && rhsNull && ((object)p_lhs == null || (object)p_rhs == null || (object)p_lhs == (object)p_rhs);
            return (object)p_lhs == (object)p_rhs;
        }

        public static bool operator ==(Object x, Object y) { return Compare(x, y); }
        public static bool operator !=(Object x, Object y) { return !Compare(x, y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, and the object is destroyed either way. Unity
            // refuses to destroy an asset unless this is true.
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).gameObject;
            // For an object under a parent, this marks the root of its hierarchy. Unity applies
            // DontDestroyOnLoad only to root GameObjects and their components, and for other
            // objects it warns and keeps nothing.
            if (go != null)
                go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] objects = FindObjectsOfType(type);
            return objects.Length > 0 ? objects[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                foreach (GameObject go in EngineLoop.s_gameObjects)
                {
                    if (!go.activeInHierarchy)
                        continue;
                    if (type.IsInstanceOfType(go))
                        found.Add(go);
                    foreach (Component c in go.m_components)
                    {
                        if (type.IsInstanceOfType(c))
                            found.Add(c);
                    }
                }
                return ToTypedArray(found, type);
            }
            return FindAllLoaded(type);
        }

        internal static Object[] FindAllLoaded(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (KeyValuePair<Object, object> pair in s_allObjects)
            {
                if (!pair.Key.m_destroyed && type.IsInstanceOfType(pair.Key))
                    found.Add(pair.Key);
            }
            found.Sort((a, b) => a.m_instanceId.CompareTo(b.m_instanceId));
            return ToTypedArray(found, type);
        }

        // Unity hands back an array of the asked element type, so callers may cast it (as T[]).
        internal static Object[] ToTypedArray(List<Object> p_list, Type p_type)
        {
            Type elementType = typeof(Object).IsAssignableFrom(p_type) ? p_type : typeof(Object);
            Object[] array = (Object[])Array.CreateInstance(elementType, p_list.Count);
            p_list.CopyTo(array);
            return array;
        }

        // An empty object of the type, made without the constructor's arguments when it needs some.
        internal static Object CreateBlank(Type p_type)
        {
            if (p_type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return (Object)Activator.CreateInstance(p_type, true);
            Object blank = (Object)RuntimeHelpers.GetUninitializedObject(p_type);
            blank.m_instanceId = s_nextInstanceId++;
            blank.m_name = string.Empty;
            s_allObjects.Add(blank, null);
            return blank;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, position, rotation);
        }

        static Object Clone(Object p_original, Vector3? p_position, Quaternion p_rotation)
        {
            if (IsNull(p_original))
                throw new ArgumentException("The thing you want to instantiate is null.");

            GameObject sourceGo = p_original as GameObject;
            if ((object)sourceGo == null && p_original is Component)
                sourceGo = ((Component)p_original).gameObject;

            if ((object)sourceGo == null)
            {
                // For an object that is neither a GameObject nor a Component, every field is
                // copied, serialized or not. Arrays are cloned, and Object references keep
                // pointing at the original's targets. Unity instead copies only the serialized
                // data of such objects.
                Object copy = (Object)p_original.MemberwiseClone();
                for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyEngineValue(f.GetValue(copy), null));
                }
                copy.m_instanceId = s_nextInstanceId++;
                s_allObjects.Add(copy, null);
                copy.name = p_original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyHierarchy(sourceGo, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyComponentFields((Component)pair.Key, (Component)pair.Value, map);
            }

            root.name = sourceGo.name + "(Clone)";
            root.transform.localPosition = p_position ?? sourceGo.transform.position;
            root.transform.localRotation = p_position.HasValue ? p_rotation : sourceGo.transform.rotation;
            EngineLoop.ActivateHierarchy(root);
            return map[p_original];
        }

        static GameObject CopyHierarchy(GameObject p_source, Transform p_parent, Dictionary<Object, Object> p_map)
        {
            GameObject copy = new GameObject(p_source.name);
            copy.m_activeSelf = p_source.m_activeSelf;
            copy.tag = p_source.tag;
            copy.layer = p_source.layer;
            p_map[p_source] = copy;
            p_map[p_source.transform] = copy.transform;

            Transform t = copy.transform;
            t.m_parent = p_parent;
            if (p_parent != null)
                p_parent.m_children.Add(t);
            t.localPosition = p_source.transform.localPosition;
            t.localRotation = p_source.transform.localRotation;
            t.localScale = p_source.transform.localScale;

            foreach (Component c in p_source.m_components)
            {
                if (c is Transform)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                if (cc is MonoBehaviour)
                    EngineLoop.s_behaviours.Add((MonoBehaviour)cc);
                p_map[c] = cc;
            }
            foreach (Transform child in p_source.transform.m_children)
                CopyHierarchy(child.gameObject, t, p_map);
            return copy;
        }

        // Game and UI scripts get what Unity serializes (public or [SerializeField] fields); the
        // engine's own components keep all their state.
        static void CopyComponentFields(Component p_source, Component p_copy, Dictionary<Object, Object> p_map)
        {
            if (p_source is Behaviour)
                ((Behaviour)p_copy).m_enabled = ((Behaviour)p_source).m_enabled;
            for (Type t = p_source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Namespace == "UnityEngine";
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType)
                        f.SetValue(p_copy, CopyEngineValue(f.GetValue(p_source), p_map));
                    else if (IsSerialized(f, 0))
                        f.SetValue(p_copy, CopySerialized(f.GetValue(p_source), p_map, 0));
                }
            }
        }

        static object CopyEngineValue(object p_value, Dictionary<Object, Object> p_map)
        {
            Object obj = p_value as Object;
            if (p_map != null && (object)obj != null && p_map.TryGetValue(obj, out Object mapped))
                return mapped;
            if (p_value is Array && ((Array)p_value).Rank == 1)
            {
                Array array = (Array)((Array)p_value).Clone();
                for (int i = 0; p_map != null && i < array.Length; i++)
                    array.SetValue(CopyEngineValue(array.GetValue(i), p_map), i);
                return array;
            }
            if (p_value is ICollection && p_value.GetType().IsGenericType)
                return Activator.CreateInstance(p_value.GetType(), p_value);
            return p_value;
        }

        static bool IsSerialized(FieldInfo p_field, int p_depth)
        {
            return !p_field.IsInitOnly && !p_field.IsDefined(typeof(NonSerializedAttribute), false)
                && (p_field.IsPublic || p_field.IsDefined(typeof(SerializeField), true))
                && IsSerializable(p_field.FieldType, p_depth);
        }

        // The field types Unity's serializer keeps: values, strings, engine objects, one-dimensional
        // arrays and List<T> of those, and the game's own [Serializable] classes a few levels deep.
        static bool IsSerializable(Type p_type, int p_depth)
        {
            if (p_type.IsValueType || p_type == typeof(string) || typeof(Object).IsAssignableFrom(p_type))
                return true;
            if (p_type.IsArray)
                return p_type.GetArrayRank() == 1 && !p_type.GetElementType().IsArray && IsSerializable(p_type.GetElementType(), p_depth);
            if (p_type.IsGenericType && p_type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(p_type.GetGenericArguments()[0], p_depth);
            return p_type.IsClass && !p_type.IsAbstract && p_type.IsDefined(typeof(SerializableAttribute), false) && p_depth < 7
                && (p_type.Namespace == null || !p_type.Namespace.StartsWith("System"))
                && p_type.GetConstructor(Type.EmptyTypes) != null;
        }

        static object CopySerialized(object p_value, Dictionary<Object, Object> p_map, int p_depth)
        {
            // A null field stays null in the copy. Unity's serializer cannot store null for a
            // [Serializable] class field, so such a field gets a new default instance when it is
            // instantiated.
            if (p_value == null || p_value is string || p_value.GetType().IsValueType)
                return p_value;
            if (p_value is Object)
                return p_map.TryGetValue((Object)p_value, out Object mapped) ? mapped : p_value;
            Type type = p_value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)p_value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                    array.SetValue(CopySerialized(source.GetValue(i), p_map, p_depth), i);
                return array;
            }
            if (p_value is IList)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)p_value)
                    list.Add(CopySerialized(item, p_map, p_depth));
                return list;
            }
            object copy = Activator.CreateInstance(type);
            for (Type t = type; t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f, p_depth + 1))
                        f.SetValue(copy, CopySerialized(f.GetValue(p_value), p_map, p_depth + 1));
                }
            }
            return copy;
        }
    }
}
