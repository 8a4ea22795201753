// Stand-in for the Unity engine's core: objects, GameObjects in a hierarchy, components with their
// lifecycle (Awake, OnEnable, Start, Update, OnDisable), coroutines, and the frame loop that the host steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// This stub does not overload ==, so a destroyed object still compares unequal to null. In
    /// Unity a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var copy = Engine.Clone(source, parent);
            return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
        }

        /// <summary>
        /// This stub destroys at once, as DestroyImmediate does. Unity's Destroy waits until the
        /// end of the current frame, so the object stays usable until then.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj);
        public static T FindObjectOfType<T>() where T : Object => Engine.FindAll<T>(false).FirstOrDefault();

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { owner = this });
            Engine.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            var before = activeInHierarchy;
            _activeSelf = value;
            Engine.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) Engine.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// This stub also searches inactive children and returns disabled components. Unity's
        /// GetComponentInChildren without arguments only returns components found on active
        /// GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var found = owner.GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour behaviour && gameObject.activeInHierarchy)
                {
                    if (value) Engine.Wake(behaviour);
                    else Engine.Call(behaviour, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            for (var t = newParent; t != null; t = t.parentTransform)
                if (t == this) return; // Unity refuses to parent a transform under itself
            var before = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            Engine.ActivationChanged(gameObject, before);
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void ReplaceWith(Transform replacement)
        {
            replacement.owner = owner;
            replacement.parentTransform = parentTransform;
            replacement.children = children;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
            foreach (var child in children) child.parentTransform = replacement;
            owner.components[0] = replacement;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        // As Unity defines them: the corners' offsets from their anchors.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        private Vector2 ParentSize => parent is RectTransform rt ? new Vector2(rt.rect.width, rt.rect.height) : Vector2.zero;

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var delta = sizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - ParentSize.x * (anchorMax.x - anchorMin.x);
            else delta.y = size - ParentSize.y * (anchorMax.y - anchorMin.y);
            sizeDelta = delta;
        }
    }

    /// <summary>The engine's part that the host drives: the frame loop, and what Unity does between frames.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        /// <summary>Exceptions thrown by behaviours and coroutines; Unity logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new();

        /// <summary>One frame: Start once, then Update, on active behaviours; then coroutines move on.</summary>
        public static void Step(int frames = 1)
        {
            // Each frame of this stub runs only Start, Update and then coroutines. Unity's
            // FixedUpdate and LateUpdate are never called here.
            for (var i = 0; i < frames; i++)
            {
                foreach (var behaviour in ActiveBehaviours().Where(b => !b.started).ToList())
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                foreach (var behaviour in ActiveBehaviours().ToList())
                    if (!behaviour.destroyed) Call(behaviour, "Update");
                // In this stub, coroutines of an inactive object are only skipped and resume once
                // it is active again. Unity stops every coroutine of a behaviour whose GameObject
                // is deactivated.
                foreach (var coroutine in coroutines.ToList())
                    if (coroutine.owner.gameObject.activeInHierarchy && !coroutine.owner.destroyed) Run(coroutine);
                Input.EndFrame();
            }
        }

        /// <summary>Destroys every object and coroutine, for a fresh scene.</summary>
        public static void Reset()
        {
            foreach (var o in objects.ToList().Concat<Object>(objects.SelectMany(go => go.components))) o.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            Exceptions.Clear();
        }

        private static IEnumerable<MonoBehaviour> ActiveBehaviours() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled);

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled) Call(behaviour, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            var isActive = go.activeInHierarchy;
            if (wasActive == isActive) return;
            foreach (var behaviour in Subtree(go).Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (isActive && behaviour.gameObject.activeInHierarchy) Wake(behaviour);
                else if (!isActive && behaviour.enabled && behaviour.awoken) Call(behaviour, "OnDisable");
            }
        }

        private static IEnumerable<GameObject> Subtree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.SelectMany(c => Subtree(c.gameObject)));

        internal static void Call(MonoBehaviour behaviour, string name)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var type = behaviour.GetType(); type != null && method == null; type = type.BaseType)
                    method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        private static void Report(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine($"[Exception] {e}");
        }

        /// <summary>
        /// This stub runs the routine to its first yield even when the owner's GameObject is
        /// inactive, whereas Unity refuses with an error.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            Run(coroutine);
            if (coroutine.stack.Count > 0) coroutines.Add(coroutine);
            return coroutine;
        }

        // Runs to the next yield; a yielded IEnumerator runs nested, anything else waits a frame.
        private static void Run(Coroutine coroutine)
        {
            try
            {
                while (coroutine.stack.Count > 0)
                {
                    var top = coroutine.stack.Peek();
                    if (!top.MoveNext())
                    {
                        coroutine.stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator nested) coroutine.stack.Push(nested);
                    else return;
                }
            }
            catch (Exception e)
            {
                coroutine.stack.Clear();
                Report(e);
            }
            coroutines.Remove(coroutine);
        }

        internal static IEnumerable<T> FindAll<T>(bool includeInactive)
        {
            var live = objects.Where(o => includeInactive || o.activeInHierarchy).ToList();
            return live.OfType<T>().Concat(live.SelectMany(o => o.components.OfType<T>()));
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            // In this stub, destroying a Transform silently does nothing, where Unity refuses with
            // an error. OnDestroy is never called on destroyed behaviours, unlike Unity, which
            // calls it.
            if (obj is GameObject go)
            {
                go.SetActive(false);
                go.transform.SetParent(null);
                foreach (var o in Subtree(go).ToList())
                {
                    o.destroyed = true;
                    foreach (var c in o.components) c.destroyed = true;
                    objects.Remove(o);
                }
            }
            else if (obj is Component component && obj is not Transform)
            {
                if (component is MonoBehaviour behaviour && behaviour.enabled && component.gameObject.activeInHierarchy) Call(behaviour, "OnDisable");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        // Instantiate: a deep copy of the hierarchy; references inside it point at the copies.
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var component in map.Values.OfType<Component>())
            foreach (var field in Fields(component.GetType()))
            {
                var value = field.GetValue(component);
                // In this stub every UnityEvent field of a copy gets a new, empty event, so
                // listeners on the original are dropped. Unity's Instantiate keeps the listeners
                // serialized on the original.
                if (value is Object o && map.TryGetValue(o, out var mapped)) field.SetValue(component, mapped);
                else if (value is Events.UnityEventBase) field.SetValue(component, Activator.CreateInstance(value.GetType()));
            }
            copy.transform.SetParent(parent, false);
            foreach (var behaviour in Subtree(copy).Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                Wake(behaviour);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            copy.components.Clear();
            foreach (var component in source.components)
            {
                var c = (Component)component.ShallowCopy();
                c.owner = copy;
                if (c is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
                if (c is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                }
                copy.components.Add(c);
                map[component] = c;
            }
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.Name != nameof(Component.owner) && field.Name != nameof(Transform.parentTransform) && field.Name != nameof(Transform.children))
                        yield return field;
        }
    }
}
