// Plain stand-in for the Unity engine: objects, components, transforms and the main camera.
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class Object
    {
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            var map = new Dictionary<object, object> { [original] = copy, [original.transform] = copy.transform };
            foreach (Component c in original.components.Skip(1))
            {
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                clone.state = 0;
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Component clone in copy.components.Skip(1))
                foreach (FieldInfo f in Engine.Fields(clone.GetType()))
                    if (f.GetValue(clone) is object v && map.TryGetValue(v, out object mapped))
                        f.SetValue(clone, mapped);
            return copy;
        }

        public static void Destroy(Object obj) => Engine.destroyed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal readonly int id = ++Engine.lastId;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T { gameObject = this });

        internal Component Attach(Component c)
        {
            components.Add(c);
            Engine.pending.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        /// <summary>0 new, 1 awake, 2 started.</summary>
        internal int state;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Camera : Component
    {
        public static Camera main => Engine.objects
            .Where(g => g.tag == "MainCamera" && g.activeInHierarchy && !Engine.destroyed.Contains(g))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    /// <summary>Keeps local values; position and rotation are the world values made from them.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent = newParent;
            position = p;
            rotation = r;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);
    }
}
