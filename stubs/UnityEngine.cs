// Stand-in for the Unity engine (namespace UnityEngine), so that the plug-in runs without the game: only the members
// that src/ and the start call. Objects live in a hierarchy with active flags; as in the engine, Awake runs when a
// component is added to an active object or when its object becomes active, and OnDestroy when it is destroyed.
// Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object is false and equal to null, as in the engine.
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Copies a GameObject with its children and components. Their lists, arrays and nested data are copied; the
        /// engine objects that they point at are shared.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Unlike Unity, only a GameObject can be passed: a Component fails this cast rather
            // than cloning its object. The copy keeps the original's name without the "(Clone)"
            // suffix. References inside the copied hierarchy still point at the originals instead
            // of being redirected to the copies.
            GameObject copy = ((GameObject)(Object)original).copy();
            copy.transform.parent = parent;
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj)
        {
            // The object is destroyed and its OnDestroy runs at once here, whereas Unity delays
            // destruction until after the current frame's update.
            if (obj)
                obj.destroy();
        }

        // There is one scene here, and nothing is unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void destroy() => destroyed = true;

        // The fields of a component or a plain data class, without the engine's own bookkeeping.
        internal static IEnumerable<FieldInfo> fieldsOf(Type type)
        {
            for (; type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        internal static void copyFields(object from, object to)
        {
            foreach (FieldInfo field in fieldsOf(from.GetType()))
                field.SetValue(to, copy(field.GetValue(from)));
        }

        static object copy(object value)
        {
            switch (value)
            {
                case null:
                case Object _:
                case string _:
                case ValueType _:
                    return value;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(copy(array.GetValue(i)), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                        listCopy.Add(copy(item));
                    return listCopy;
                default:
                    object data = Activator.CreateInstance(value.GetType());
                    copyFields(value, data);
                    return data;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = attach((Component)Activator.CreateInstance(type));
            wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// Unlike Unity's overload without arguments, this also returns components on inactive
        /// objects and their children.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        internal Component attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Runs Awake on every component that has not woken yet, once the object is active in the hierarchy.
        internal void wake()
        {
            if (!activeInHierarchy)
                return;
            foreach (Component component in components.ToList())
                if (!component.awoken)
                {
                    component.awoken = true;
                    component.call("Awake");
                }
            foreach (Transform child in transform.children.ToList())
                child.gameObject.wake();
        }

        internal GameObject copy()
        {
            var clone = new GameObject(name) { activeSelf = false };
            foreach (Component component in components)
                copyFields(component, clone.attach((Component)Activator.CreateInstance(component.GetType())));
            foreach (Transform child in transform.children)
                child.gameObject.copy().transform.setParent(clone.transform);
            clone.activeSelf = activeSelf;
            return clone;
        }

        internal override void destroy()
        {
            foreach (Component component in components.ToList())
                component.destroy();
            foreach (Transform child in transform.children.ToList())
                child.gameObject.destroy();
            transform.setParent(null);
            base.destroy();
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        internal override void destroy()
        {
            gameObject.components.Remove(this);
            base.destroy();
            if (awoken)
                call("OnDestroy");
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                setParent(value);
                gameObject.wake();
            }
        }

        Transform parentTransform;

        internal void setParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        /// <summary>
        /// Here materials is the very array behind sharedMaterials, while Unity's getter hands out
        /// per-renderer copies of the materials.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object
    {
        // The shaders that the loaded bundles name, by name.
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

        public static Shader Find(string name) => loaded.TryGetValue(name, out Shader shader) ? shader : null;

        internal static Shader named(string name) => Find(name) ?? (loaded[name] = new Shader { name = name });
    }

    public class Sprite : Object { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}
