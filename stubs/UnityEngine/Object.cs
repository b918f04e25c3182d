// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Coroutine and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        private string myName = "";

        public virtual string name
        {
            get { return myName; }
            set { myName = value; }
        }

        // A destroyed object counts as null, as in Unity.
        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.isDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static Object Instantiate(Object original) { return CoreClone.Clone(original, false, Vector3.zero, Quaternion.identity); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return CoreClone.Clone(original, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CoreClone.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        // Destroys at once (Unity waits for the end of the frame); a GameObject takes its children with it.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                if (go.transform.myParent != null)
                {
                    EngineHost.RemoveRef(go.transform.myParent.myChildren, go.transform);
                    go.transform.myParent = null;
                }
                go.DestroyTree();
            }
            else if (c is Transform)
            {
                // Unity does not destroy a Transform on its own.
            }
            else if (c != null)
            {
                EngineHost.RemoveRef(c.gameObject.myComponents, c);
                c.DestroyComponent();
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        // Components of type T on objects active in the hierarchy, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so FindObjectsOfType<GameObject>() gives an empty
            // array here, while Unity returns the active GameObjects.
            List<T> found = new List<T>();
            foreach (GameObject go in EngineHost.theObjects)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.myComponents)
                    {
                        if (c is T)
                        {
                            found.Add((T)(object)c);
                        }
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> myComponents = new List<Component>();
        internal bool myActiveSelf = true;
        private readonly Transform myTransform;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform here, while Unity gives a new GameObject a
            // plain Transform.
            myTransform = new RectTransform();
            Attach(myTransform);
            EngineHost.theObjects.Add(this);
        }

        public Transform transform { get { return myTransform; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public bool activeSelf { get { return myActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return myActiveSelf && (myTransform.myParent == null || myTransform.myParent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only Awake is sent, to behaviours not yet awoken; Unity also calls OnEnable or OnDisable
        /// on the enabled behaviours affected.
        /// </summary>
        public void SetActive(bool value)
        {
            myActiveSelf = value;
            AwakeTree();
        }

        // The first active object with this name.
        public static GameObject Find(string name)
        {
            // Names are compared whole, so a path such as "Parent/Child" finds nothing here, while
            // Unity's Find accepts a hierarchy path.
            foreach (GameObject go in EngineHost.theObjects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType);
            Attach(c);
            CoreClone.FillDefaults(c, 0);
            AwakeTree();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in myComponents)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        // This object's and its active descendants' components (inactive ones skipped, as Unity's default).
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in myComponents)
            {
                if (c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            foreach (Transform child in myTransform.myChildren)
            {
                child.gameObject.CollectInChildren(found);
            }
        }

        internal void Attach(Component c)
        {
            c.myGameObject = this;
            myComponents.Add(c);
            if (c is MonoBehaviour)
            {
                EngineHost.theBehaviours.Add((MonoBehaviour)c);
            }
        }

        // Awake for every behaviour not yet awoken here and in active descendants, when active in the hierarchy.
        internal void AwakeTree()
        {
            if (isDestroyed || !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in myComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.isAwoken && !mb.isDestroyed)
                {
                    mb.isAwoken = true;
                    EngineHost.SendMessage(mb, "Awake");
                }
            }
            foreach (Transform child in myTransform.myChildren.ToArray())
            {
                child.gameObject.AwakeTree();
            }
        }

        internal void DestroyTree()
        {
            foreach (Transform child in myTransform.myChildren.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            myTransform.myChildren.Clear();
            foreach (Component c in myComponents)
            {
                c.DestroyComponent();
            }
            EngineHost.RemoveRef(EngineHost.theObjects, this);
            isDestroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject myGameObject;

        public GameObject gameObject { get { return myGameObject; } }

        public Transform transform { get { return myGameObject.transform; } }

        // A component shares its object's name and tag.
        public override string name
        {
            get { return myGameObject.name; }
            set { myGameObject.name = value; }
        }

        public string tag
        {
            get { return myGameObject.tag; }
            set { myGameObject.tag = value; }
        }

        public T GetComponent<T>() { return myGameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>() { return myGameObject.GetComponentsInChildren<T>(); }

        /// <summary>
        /// No OnDestroy is sent here, unlike Unity.
        /// </summary>
        internal void DestroyComponent()
        {
            if (this is MonoBehaviour)
            {
                EngineHost.RemoveRef(EngineHost.theBehaviours, (MonoBehaviour)this);
            }
            isDestroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: changing it sends no OnEnable or OnDisable, as Unity would.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool isAwoken;
        internal bool isStarted;

        // Runs the routine to its first yield now, then once a frame after the updates.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            co.Step();
            if (!co.isDone)
            {
                EngineHost.theCoroutines.Add(co);
            }
            return co;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal WWW waitFor;
        internal int lastStepFrame;
        internal bool isDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // One step: waits on an unfinished WWW, runs a yielded IEnumerator as a nested routine.
        internal void Step()
        {
            lastStepFrame = EngineHost.frameCount;
            if (waitFor != null && !waitFor.isDone)
            {
                return;
            }
            waitFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is WWW)
                {
                    waitFor = (WWW)top.Current;
                    return;
                }
                if (top.Current is IEnumerator)
                {
                    stack.Push((IEnumerator)top.Current);
                    continue;
                }
                // Any other value resumes one step later, including a Coroutine from
                // StartCoroutine, which Unity would wait on until it finishes.
                return;
            }
            isDone = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity's CreateInstance also calls the instance's Awake
        /// and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return Activator.CreateInstance<T>(); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
