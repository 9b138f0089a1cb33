// Stand-in for the Unity engine, which no registry serves: only the members that the plug-in, the
// example and the tests call. Objects made with new GameObject(name) make up one scene; world bounds
// are local bounds moved by the transform's position (no rotation or scale); OverlapBox is an
// axis-aligned test of those bounds. It renders and simulates nothing; a host drives the frames with
// EngineLoop.RunFrame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public Vector3 normalized
        {
            get { Vector3 v = this; v.Normalize(); return v; }
        }

        public void Normalize()
        {
            float m = (float)Math.Sqrt(sqrMagnitude);
            this = m > 1e-5f ? this * (1f / m) : zero;
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a - b).sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        // Grows the size by amount, so each side moves out by half of it.
        public void Expand(float amount) { extents += new Vector3(amount, amount, amount) * 0.5f; }

        public void Encapsulate(Bounds b)
        {
            Vector3 lo = new Vector3(Mathf.Min(min.x, b.min.x), Mathf.Min(min.y, b.min.y), Mathf.Min(min.z, b.min.z));
            Vector3 hi = new Vector3(Mathf.Max(max.x, b.max.x), Mathf.Max(max.y, b.max.y), Mathf.Max(max.z, b.max.z));
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }

        public bool Intersects(Bounds b)
        {
            return min.x <= b.max.x && max.x >= b.min.x
                && min.y <= b.max.y && max.y >= b.min.y
                && min.z <= b.max.z && max.z >= b.min.z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default(Quaternion);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        private bool _destroyed;

        public virtual string name { get; set; }

        internal virtual bool Alive => !_destroyed;

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return Scene.Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().ToArray();
        }

        // Takes the object out of the scene at once, a GameObject with everything below it.
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            GameObject go = obj as GameObject;
            if (go is null) return;
            Scene.Remove(go);
            go.transform.parent = null;
            foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.Alive, bNull = b is null || !b.Alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Scene.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) { _active = value; }

        // Runs the new component's Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (c is MonoBehaviour b) EngineLoop.Call(b, "Awake");
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Alive => base.Alive && gameObject.Alive;

        public T GetComponent<T>() => gameObject.Components.OfType<T>().FirstOrDefault();

        // Looks at this object first, then up through its parents.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // This object and everything below it.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.Components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        internal Transform() { }

        public Vector3 position { get; set; }

        // Nothing here rotates, so every transform faces world forward.
        public Vector3 forward => Vector3.forward;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (!(_parent is null)) _parent.children.Remove(this);
                _parent = value;
                if (!(value is null)) value.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds => Mesh.WorldBounds(transform, sharedMesh);
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }

        internal static Bounds WorldBounds(Transform t, Mesh mesh)
        {
            if (mesh == null) return new Bounds(t.position, Vector3.zero);
            return new Bounds(t.position + mesh.bounds.center, mesh.bounds.size);
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    // A renderer's bounds are those of the mesh in the MeshFilter beside it.
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => Mesh.WorldBounds(transform, GetComponent<MeshFilter>()?.sharedMesh);
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public static class Physics
    {
        // The enabled colliders on active objects whose world bounds meet the axis-aligned box.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Bounds box = new Bounds(center, halfExtents * 2f);
            return Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                .Where(c => !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                .Where(c => c.bounds.Intersects(box))
                .ToArray();
        }
    }

    public struct LayerMask
    {
        // The engine's built-in layers and the game's PlayerOnlyCollision; the index of the latter is
        // this stand-in's choice.
        private static readonly string[] Names = Enumerable.Range(0, 32).Select(i =>
            i == 0 ? "Default" : i == 1 ? "TransparentFX" : i == 2 ? "Ignore Raycast" : i == 4 ? "Water" : i == 5 ? "UI"
            : i == 16 ? "PlayerOnlyCollision" : "").ToArray();

        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }

    // Stands in for the engine's frame loop: a host calls RunFrame once a frame.
    public static class EngineLoop
    {
        public static void RunFrame(float seconds)
        {
            Time.unscaledTime += seconds;
            foreach (MonoBehaviour b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                if (b != null) Call(b, "Update");
            }
        }

        // The engine calls Awake and Update by name, private ones too.
        internal static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(b, null);
        }
    }
}
