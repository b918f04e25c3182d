// Stand-in for the Unity engine (UnityEngine): Instantiate's cloning and the serializer's defaults for new components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class CoreClone
    {
        private const BindingFlags DeclaredFields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Clones the whole object of a GameObject or Component; returns the clone's counterpart of original.
        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            // Any Object that is neither a GameObject nor a Component fails this cast here with an
            // InvalidCastException, while Unity's Instantiate also clones objects such as
            // ScriptableObjects.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> components = new List<Component>();
            List<GameObject> objects = new List<GameObject>();
            GameObject root = CloneTree(source, null, map, components, objects);
            foreach (Component c in components)
            {
                CopyFields(c, map[c], map);
            }
            foreach (GameObject go in objects)
            {
                ((GameObject)map[go]).myActiveSelf = go.activeSelf;
            }
            root.name = source.name + "(Clone)";
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            // AwakeTree sends only Awake to the clone's behaviours, while Unity's Instantiate also
            // calls OnEnable on the enabled behaviours of an active clone.
            root.AwakeTree();
            return map[original];
        }

        // New objects (kept inactive until the fields are in) and new component instances, mirroring the hierarchy.
        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> components, List<GameObject> objects)
        {
            GameObject clone = new GameObject(source.name);
            clone.myActiveSelf = false;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            objects.Add(source);
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localScale = source.transform.localScale;
            clone.transform.rotation = source.transform.rotation;
            ((RectTransform)clone.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            foreach (Component c in source.myComponents)
            {
                if (!(c is Transform))
                {
                    Component n = (Component)Activator.CreateInstance(c.GetType());
                    clone.Attach(n);
                    FillDefaults(n, 0);
                    map[c] = n;
                    components.Add(c);
                }
            }
            foreach (Transform child in source.transform.myChildren)
            {
                CloneTree(child.gameObject, clone.transform, map, components, objects);
            }
            return clone;
        }

        private static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        // Fields Unity serializes in game scripts: public or [SerializeField], not [NonSerialized], static or readonly.
        private static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        private static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        // Field by field, from the type down to Component: game types copy their serialized fields,
        // engine types all fields but the engine's bookkeeping (Object, Component, MonoBehaviour).
        private static void CopyFields(object source, object clone, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral || (!engine && !IsSerializedField(f)))
                    {
                        continue;
                    }
                    object copy;
                    if (TryCopy(f.GetValue(source), engine, map, out copy))
                    {
                        f.SetValue(clone, copy);
                    }
                }
            }
        }

        // One value for a clone: references into the clone remapped, lists, arrays and [Serializable]
        // classes copied. False when a game field's value is not one Unity serializes (left as initialized).
        private static bool TryCopy(object value, bool engine, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            // A null string, list, array or [Serializable] class field is copied as null here,
            // overwriting the empty value FillDefaults gave the clone, while Unity's serializer
            // gives such a field an empty value in the clone.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                if (map.TryGetValue(o, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            Type t = value.GetType();
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array from = (Array)value;
                Array to = Array.CreateInstance(t.GetElementType(), from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    object item;
                    TryCopy(from.GetValue(i), engine, map, out item);
                    to.SetValue(item, i);
                }
                copy = to;
                return true;
            }
            if (IsList(t))
            {
                IList to = (IList)Activator.CreateInstance(t);
                foreach (object each in (IList)value)
                {
                    object item;
                    TryCopy(each, engine, map, out item);
                    to.Add(item);
                }
                copy = to;
                return true;
            }
            if (IsSerializableClass(t) || (engine && IsEngineType(t)))
            {
                copy = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, copy, map);
                return true;
            }
            return engine;
        }

        // Unity's serializer gives null string, List, array and [Serializable] class fields of game scripts empty values.
        internal static void FillDefaults(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(DeclaredFields))
                {
                    if (!IsSerializedField(f))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    object value = f.GetValue(target);
                    if (value == null)
                    {
                        if (ft.IsArray && ft.GetArrayRank() == 1)
                        {
                            value = Array.CreateInstance(ft.GetElementType(), 0);
                        }
                        else if (ft == typeof(string))
                        {
                            value = "";
                        }
                        else if (IsList(ft) || IsSerializableClass(ft))
                        {
                            value = Activator.CreateInstance(ft);
                        }
                        else
                        {
                            continue;
                        }
                        f.SetValue(target, value);
                    }
                    if (IsSerializableClass(ft) && depth < 7)
                    {
                        FillDefaults(value, depth + 1);
                    }
                }
            }
        }
    }
}
