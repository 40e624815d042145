// Stand-in for the Unity engine (namespace UnityEngine), so that the scripts in src/ run outside
// it: only the members they call, plus what the start needs to build a scene, feed input and run
// frames. Not Unity's code; each member does its work from its inputs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public enum KeyCode { Alpha1, Alpha2 }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => v.Length();
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        internal N.Vector3 v => new N.Vector3(x, y, z);

        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.v + b.v);
        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.v - b.v);
        public static Vector3 operator *(Vector3 a, float d) => From(a.v * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        // A critically damped spring toward target that takes about smoothTime to get there.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime);
            float x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            Vector3 change = current - target;
            Vector3 temp = (currentVelocity + change * omega) * Time.deltaTime;
            currentVelocity = (currentVelocity - temp * omega) * exp;
            return target + (change + temp) * exp;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        internal N.Quaternion q;

        internal Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.normalized.v, angle * MathF.PI / 180f));

        // Turns +z to forward, keeping +y up as far as it can.
        public static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.magnitude < 1e-5f)
            {
                return identity;
            }
            N.Vector3 f = forward.normalized.v;
            N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, f));
            N.Vector3 u = N.Vector3.Cross(f, r);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
                r.X, r.Y, r.Z, 0f, u.X, u.Y, u.Z, 0f, f.X, f.Y, f.Z, 0f, 0f, 0f, 0f, 1f)));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) =>
            new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp(t, 0f, 1f)));

        public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.From(N.Vector3.Transform(point.v, rotation.q));
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Time
    {
        internal static int frameCount;

        /// <summary>
        /// A fixed step of 1/60 s, so 60 frames make one second of game time; Unity measures each
        /// frame's real length instead.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => frameCount * deltaTime;
    }

    /// <summary>
    /// Input as the start sets it: a press or a key is down in the one frame after it, a button is
    /// held from that frame until it is released, and an axis has its value for one frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        internal static readonly HashSet<int> pressed = new HashSet<int>(), held = new HashSet<int>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetMouseButton(int button) => held.Contains(button) || pressed.Contains(button);
        public static bool GetMouseButtonDown(int button) => pressed.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// An axis that was not set this frame reads 0 here; Unity throws an ArgumentException for
        /// an axis name that is not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Prints a line instead of drawing anything; Unity draws gizmos in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Gizmos: wire sphere at {0}, radius {1}, {2}", center, radius, color));
    }

    public static class Physics
    {
        // The nearest hit along the ray among the active box colliders.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            // There is no distance limit or layer mask, only box colliders count, and each box is
            // taken as axis-aligned whatever the rotation; Unity's Raycast also meets other
            // collider shapes and rotated boxes.
            foreach (BoxCollider box in Engine.Active().SelectMany(o => o.components.OfType<BoxCollider>()))
            {
                N.Vector3 min = (box.transform.position + box.center).v - box.size.v * 0.5f;
                N.Vector3 t1 = (min - ray.origin.v) / ray.direction.v;
                N.Vector3 t2 = (min + box.size.v - ray.origin.v) / ray.direction.v;
                float near = Math.Max(Math.Max(Math.Min(t1.X, t2.X), Math.Min(t1.Y, t2.Y)), Math.Min(t1.Z, t2.Z));
                float far = Math.Min(Math.Min(Math.Max(t1.X, t2.X), Math.Max(t1.Y, t2.Y)), Math.Max(t1.Z, t2.Z));
                if (near <= far && far >= 0f && Math.Max(near, 0f) < nearest)
                {
                    nearest = Math.Max(near, 0f);
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * nearest, transform = box.transform };
                }
            }
            return nearest < float.PositiveInfinity;
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// True for any non-null reference; Unity's conversion also gives false for a destroyed
        /// object.
        /// </summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null);

        /// <summary>
        /// A deep copy of a GameObject with its children and components, placed at position. A
        /// reference that points inside the copied hierarchy points at the copy's own part.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be the original here, since anything else makes source null
            // and Copy then throws; Unity's Instantiate also copies a lone component along with
            // its object.
            var source = original as GameObject;
            GameObject copy = Copy(source, null, map);
            copy.name = source.name + "(Clone)";
            Vector3 shift = position - source.transform.position;
            foreach (Component component in map.Values.OfType<Component>())
            {
                if (component is Transform transform)
                {
                    transform.position += shift;
                }
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            // Only the root takes the rotation and its children keep their own, whereas in Unity
            // the whole copy turns with its root.
            copy.transform.rotation = rotation;
            return copy as T;
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.parent = parent;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                Component clone = component.Clone();
                clone.started = false;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();
        /// <summary>A prefab is a template outside the scene: its scripts never run and look-ups miss it.</summary>
        internal bool isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined just matches nothing here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool started;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Itself, then its children, active ones only.
        public T GetComponentInChildren<T>() where T : class
        {
            if (!gameObject.activeInHierarchy)
            {
                return null;
            }
            return GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    /// <summary>World position and rotation; children are only listed, not moved with it.</summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    /// <summary>An axis-aligned box round transform.position + center, for Physics.Raycast.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public class Animator : Behaviour
    {
        internal Dictionary<string, bool> flags = new Dictionary<string, bool>();

        /// <summary>
        /// Any name works as a flag: SetBool creates it, and GetBool gives false for one that was
        /// never set, without the warning Unity logs for a parameter its controller lacks.
        /// </summary>
        public void SetBool(string name, bool value) => flags[name] = value;
        public bool GetBool(string name) => flags.TryGetValue(name, out bool value) && value;

        internal override Component Clone()
        {
            var copy = (Animator)base.Clone();
            copy.flags = new Dictionary<string, bool>(flags);
            return copy;
        }
    }

    /// <summary>A perspective camera at its transform, on a screen of 800 x 600 pixels, origin bottom left.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        const float width = 800f, height = 600f;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        float tanHalf => MathF.Tan(fieldOfView * MathF.PI / 360f);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var local = new Vector3((pos.x / width * 2f - 1f) * tanHalf * width / height, (pos.y / height * 2f - 1f) * tanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        // z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = new Quaternion(N.Quaternion.Inverse(transform.rotation.q)) * (position - transform.position);
            return new Vector3((local.x / local.z / (tanHalf * width / height) + 1f) * width / 2f, (local.y / local.z / tanHalf + 1f) * height / 2f, local.z);
        }
    }

    /// <summary>The engine's own part: the scene's objects and the frame loop.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        internal static IEnumerable<GameObject> Active() => objects.Where(o => o.activeInHierarchy);

        /// <summary>An empty scene at time zero with no input.</summary>
        public static void Reset()
        {
            objects.Clear();
            Time.frameCount = 0;
            Input.held.Clear();
            EndFrame();
        }

        /// <summary>
        /// One frame: Start on every active component not yet started (what a Start instantiates is
        /// started too), then Update on every active, started one, then time moves on.
        /// </summary>
        public static void Frame()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                foreach (Component component in objects[i].components.Where(c => !c.started).ToList())
                {
                    if (component.gameObject.activeInHierarchy)
                    {
                        component.started = true;
                        Send(component, "Start");
                    }
                }
            }
            foreach (Component component in objects.SelectMany(o => o.components).Where(c => c.started).ToList())
            {
                if (component.gameObject.activeInHierarchy)
                {
                    Send(component, "Update");
                }
            }
            Time.frameCount++;
            EndFrame();
        }

        static void EndFrame()
        {
            Input.pressed.Clear();
            Input.keys.Clear();
            Input.axes.Clear();
        }

        /// <summary>Calls the component's method of that name, public or not, if it has one.</summary>
        public static void Send(Component component, string method) =>
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
    }
}
