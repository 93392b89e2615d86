// Stand-in for the Unity engine's objects, components and transforms: not the engine, just enough for the TV console's scripts to run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The base of everything the scene holds. A destroyed object compares equal to null, as scripts expect.</summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";
        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public static void Destroy(Object obj) { if (obj) Player.Destroy(obj); }
        public static T Instantiate<T>(T original) where T : Object => Player.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Player.Clone(original, parent);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// The sort mode is ignored here, so results come in the player's own order, whereas Unity
        /// sorts by instance ID when asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object =>
            Player.Everything(inactive == FindObjectsInactive.Include).OfType<T>().ToArray();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive = FindObjectsInactive.Exclude) where T : Object =>
            Player.Everything(inactive == FindObjectsInactive.Include).OfType<T>().FirstOrDefault();

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool active = true;

        public GameObject() : this("New Game Object") { }

        /// <summary>Made at the scene's root, with a RectTransform (every transform here is one) and the given components.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Here the transform is always a RectTransform, whereas Unity gives a new GameObject a
            // plain Transform.
            this.components.Add(new RectTransform { gameObject = this });
            Player.Roots.Add(transform);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is not { } p || p.gameObject.activeInHierarchy);

        /// <summary>Activation cascades: behaviours below wake or are disabled as their objects come and go.</summary>
        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Player.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds [RequireComponent] types first; on an active object the new behaviour wakes at once.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in r.types)
                    if (GetComponent(needed) == null) AddComponent(needed);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Player.Added(component);
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Player.Tree(this, includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; if (this is MonoBehaviour b) Player.Refresh(b); }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy && !destroyed;
    }

    /// <summary>A script. The player finds its Awake, OnEnable, Start, Update, OnDisable, OnDestroy and
    /// OnApplicationQuit by name, public or not, as the engine does.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awake, on, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() => Player.StopCoroutines(this);
    }

    public sealed class Coroutine { internal MonoBehaviour owner; internal IEnumerator routine; internal bool done; }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) =>
            (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new();
        Vector3 position3;
        public virtual Vector3 localPosition { get => position3; set => position3 = value; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>A child by name; a path with slashes goes down level by level.</summary>
        public Transform Find(string path)
        {
            var at = this;
            foreach (var part in path.Split('/'))
                if ((at = at.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return at;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>With worldPositionStays the pivot keeps its place on screen; without it, the local layout is kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (var p = parent; p != null; p = p.parentTransform) if (p == this) return;
            var wasActive = gameObject.activeInHierarchy;
            var world = TransformPoint(Vector3.zero);
            Player.Siblings(parentTransform).Remove(this);
            parentTransform = parent;
            Player.Siblings(parent).Add(this);
            // Only the position is kept here, whereas Unity also keeps the world rotation and
            // scale.
            if (worldPositionStays) localPosition = parent != null ? parent.InverseTransformPoint(world) : world;
            if (wasActive != gameObject.activeInHierarchy) Player.Refresh(gameObject);
        }

        public int GetSiblingIndex() => Player.Siblings(parentTransform).IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            var list = Player.Siblings(parentTransform);
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Local to world, through every parent: scale, then rotation, then position.</summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform != null ? parentTransform.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentTransform != null) point = parentTransform.InverseTransformPoint(point);
            return Unscale(Quaternion.Inverse(localRotation) * (point - localPosition));
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            if (parentTransform != null) vector = parentTransform.InverseTransformVector(vector);
            return Unscale(Quaternion.Inverse(localRotation) * vector);
        }

        Vector3 Unscale(Vector3 v)
        {
            static float D(float a, float s) => s == 0 ? 0 : a / s;
            return new(D(v.x, localScale.x), D(v.y, localScale.y), D(v.z, localScale.z));
        }
    }

    /// <summary>Every transform here. Its rect comes from the parent's rect; a root is the 1920×1080 canvas.</summary>
    public sealed class RectTransform : Transform
    {
        public static readonly Vector2 CanvasSize = new(1920, 1080);
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        float z;

        public Rect rect
        {
            get
            {
                var size = parentTransform is RectTransform p
                    ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) + sizeDelta
                    : CanvasSize;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where in the parent's space the anchors put the pivot before anchoredPosition.</summary>
        Vector2 AnchorPoint
        {
            get
            {
                var p = parentTransform is RectTransform r ? r.rect : new Rect(-CanvasSize.x / 2, -CanvasSize.y / 2, CanvasSize.x, CanvasSize.y);
                return p.min + Vector2.Scale(p.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
            }
        }

        public override Vector3 localPosition
        {
            get { var p = AnchorPoint + anchoredPosition; return new Vector3(p.x, p.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorPoint; z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }
    }

    // The attributes the scripts carry. Only RequireComponent, DefaultExecutionOrder and
    // RuntimeInitializeOnLoadMethod change what the player does.
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) => menuItem = itemName; }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) => this.order = order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type requiredComponent) => types = new[] { requiredComponent };
        public RequireComponent(Type requiredComponent, Type requiredComponent2) => types = new[] { requiredComponent, requiredComponent2 };
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new();
    }

    /// <summary>The one scene the player holds.</summary>
    public struct Scene
    {
        /// <summary>
        /// The name here is always Main and isLoaded always true, whereas Unity reports the scene's
        /// own name and load state.
        /// </summary>
        public string name => "Main";
        public bool isLoaded => true;
        public int rootCount => Player.Roots.Count;
        public GameObject[] GetRootGameObjects() => Player.Roots.Select(t => t.gameObject).ToArray();
    }
}
