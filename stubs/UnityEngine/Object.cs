// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, cloning and the frame loop.
// Not Unity's code; written from what the game's scripts call. Host is for the host program only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name;

        /// <summary>
        /// Only a GameObject can be cloned here: any other original, such as a component, becomes
        /// null and the clone fails, while Unity clones the component's GameObject and returns the
        /// copied component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Host.Clone(original as GameObject, null, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)(Object)Host.Clone(original as GameObject, position, rotation);
        }

        /// <summary>
        /// Destruction happens at once here and calls no OnDisable or OnDestroy, where Unity
        /// destroys the object at the end of the frame and calls both.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }
            GameObject gameObject = (GameObject)obj;
            gameObject.transform.Detach();
            Host.MarkDestroyed(gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool active = true;
        /// <summary>
        /// Any string is accepted here, where Unity throws when a tag is not defined in its tag
        /// list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating an object calls no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy) Host.Wake(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found) return found;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour) Host.Wake(behaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) Host.behaviours.Add(behaviour);
            if (component is Collider collider) Host.colliders.Add(collider);
            if (component is Rigidbody body) Host.bodies.Add(body);
            if (component is Camera camera) Host.cameras.Add(camera);
        }

        // Active objects only, as in Unity.
        public static GameObject Find(string name)
        {
            foreach (GameObject obj in Host.objects)
            {
                if (obj.name == name && obj.activeInHierarchy) return obj;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled calls neither OnEnable nor OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        // World values follow the parent's position and rotation; scale is not applied to children.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.rotation * localPosition + parentTransform.position; }
            set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            Detach();
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
            if (!wasActive && gameObject.activeInHierarchy) Host.Wake(gameObject);
        }

        internal void Detach()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = null;
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }

    // For the host program only, not Unity API: the scene's objects, cloning, waking and running frames.
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static List<Camera> cameras = new List<Camera>();
        private static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Empties the scene, as loading a new one would.
        public static void NewScene()
        {
            foreach (GameObject obj in objects.ToArray()) MarkDestroyed(obj);
            objects.Clear(); behaviours.Clear(); colliders.Clear(); bodies.Clear(); cameras.Clear();
            Resources.registered.Clear();
            Input.mousePosition = Vector3.zero;
        }

        // One frame: Start for new behaviours, FixedUpdate, the rigidbody step, Update, LateUpdate.
        public static void RunFrame()
        {
            behaviours.RemoveAll(b => b.destroyed);
            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in current)
            {
                if (!IsLive(behaviour) || behaviour.started) continue;
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per frame here, where Unity runs it as many times as
            // fixed steps fit into the elapsed time.
            foreach (MonoBehaviour behaviour in current) if (IsLive(behaviour)) Call(behaviour, "FixedUpdate");
            foreach (Rigidbody body in bodies.ToArray()) if (!body.destroyed && body.gameObject.activeInHierarchy) body.Step(Time.fixedDeltaTime);
            foreach (MonoBehaviour behaviour in current) if (IsLive(behaviour)) Call(behaviour, "Update");
            foreach (MonoBehaviour behaviour in current) if (IsLive(behaviour)) Call(behaviour, "LateUpdate");
        }

        private static bool IsLive(MonoBehaviour behaviour) => !behaviour.destroyed && behaviour.awoken && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        // Awake (once) and OnEnable for the object and its active children.
        internal static void Wake(GameObject obj)
        {
            if (!obj.activeInHierarchy) return;
            foreach (Component component in obj.components.ToArray())
            {
                if (component is MonoBehaviour behaviour) Wake(behaviour);
            }
            foreach (Transform child in obj.transform.children.ToArray()) Wake(child.gameObject);
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.destroyed) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled) Call(behaviour, "OnEnable");
        }

        internal static void MarkDestroyed(GameObject obj)
        {
            obj.destroyed = true;
            foreach (Component component in obj.components) component.destroyed = true;
            foreach (Transform child in obj.transform.children) MarkDestroyed(child.gameObject);
            objects.Remove(obj);
        }

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            (Type, string) key = (behaviour.GetType(), methodName);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a script is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        // Clones the object with its children and components: public and [SerializeField] fields are copied,
        // references into the cloned hierarchy point to the clones. The clone is a root object.
        internal static GameObject Clone(GameObject original, Vector3? position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> sources = new List<Component>();
            GameObject clone = CloneTree(original, map, sources);
            clone.name = original.name + "(Clone)";
            foreach (Component source in sources) CopyFields(source, (Component)map[source], map);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation;
            }
            Wake(clone);
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject clone = new GameObject(original.name);
            clone.tag = original.tag;
            clone.layer = original.layer;
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            foreach (Component component in original.components)
            {
                Component copy = component is Transform ? clone.transform : (Component)Activator.CreateInstance(component.GetType());
                if (!(component is Transform)) clone.Attach(copy);
                map[component] = copy;
                sources.Add(component);
            }
            foreach (Transform child in original.transform.children)
            {
                Transform childClone = CloneTree(child.gameObject, map, sources).transform;
                childClone.parent = clone.transform;
            }
            return clone;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
                    // Objects of plain classes are shared between the original and the clone,
                    // where Unity copies a serializable class by value.
                    field.SetValue(target, Map(field.GetValue(source), map));
                }
            }
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return map.TryGetValue(obj, out Object clone) ? clone : obj;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Map(item, map));
                return copy;
            }
            return value;
        }
    }
}
