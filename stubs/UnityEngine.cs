// Stand-in for the game's generated UnityEngine assemblies (CoreModule and PhysicsModule), which
// this machine lacks. The engine is not rebuilt: objects live in one plain list, a transform keeps
// only its own world pose, nothing is drawn and no physics runs. What the mod relies on is done
// for real: destroyed objects compare equal to null, Destroy acts at once, Instantiate copies a
// whole hierarchy, a scene load clears the previous scene, and the vector maths is Unity's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.SceneManagement;
using Num = System.Numerics;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        // Every live object, assets and scene objects alike, oldest first.
        internal static readonly List<Object> live = new List<Object>();
        private bool destroyed;
        private string objectName = "";

        public Object()
        {
            live.Add(this);
        }

        private Object Native => (Object)Pointer;

        public virtual string name { get => Native.objectName; set => Native.objectName = value; }

        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);

        private static Object Alive(Object o) => o is null || o.Native.destroyed ? null : o.Native;

        /// <summary>
        /// Unlike Unity, which waits until after the current frame's update loop to destroy an
        /// object, this stub removes it, its components and its children at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj = obj.Native;
            if (obj is Component component) component.gameObject.components.Remove(component);
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
                foreach (Component c in go.components) c.Forget();
            }
            obj.Forget();
        }

        private void Forget()
        {
            destroyed = true;
            live.Remove(this);
        }

        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = Copy(original, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Each component is a new instance with the same values; a MeshFilter keeps its mesh.
        private static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject go = (GameObject)source.MemberwiseClone();
            go.components = new List<Component>();
            go.scene = SceneManager.active;
            live.Add(go);
            foreach (Component c in source.components)
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                go.components.Add(copy);
                live.Add(copy);
            }
            go.transform.children = new List<Transform>();
            go.transform.parent = null;
            go.transform.SetParent(parent);
            foreach (Transform child in source.transform.children) Copy(child.gameObject, go.transform);
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        // An object made before any scene is loaded is an asset: its scene has no name.
        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.active;
            AddComponent<Transform>();
        }

        public Scene scene { get; internal set; }
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => Wrap(components.OfType<T>().FirstOrDefault());
        public T GetComponentInChildren<T>() => Wrap(SelfAndBelow<T>().FirstOrDefault());
        /// <summary>
        /// The includeInactive argument is ignored, and unlike Unity this stub also returns
        /// components on inactive objects.
        /// </summary>
        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) => new Il2CppArrayBase<T>(SelfAndBelow<T>().Select(Wrap).ToArray());

        private IEnumerable<T> SelfAndBelow<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.SelfAndBelow<T>()));

        // A component of a type derived from T is handed out as a new wrapper of type T.
        private static T Wrap<T>(T found)
        {
            if (found == null || found.GetType() == typeof(T)) return found;
            var wrapper = (Il2CppObjectBase)RuntimeHelpers.GetUninitializedObject(typeof(T));
            wrapper.pointer = (Il2CppObjectBase)(object)found;
            return (T)(object)wrapper;
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Unlike Unity, which finds only active objects, this stub also returns inactive ones,
        /// because activeSelf is not checked.
        /// </summary>
        public static GameObject Find(string name) =>
            live.OfType<GameObject>().FirstOrDefault(g => g.name == name && !string.IsNullOrEmpty(g.scene.name));
    }

    public class Component : Object
    {
        private GameObject owner;

        public GameObject gameObject { get => ((Component)Pointer).owner; internal set => owner = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collider : Component
    {
        private bool on = true;

        public bool enabled { get => ((Collider)Pointer).on; set => ((Collider)Pointer).on = value; }
    }

    public class CapsuleCollider : Collider { }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Transform parent { get; internal set; }
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// Unlike Unity, which accepts a slash-separated path, this stub matches only the exact
        /// name of a direct child.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }

    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic = 2 }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>
        /// Unlike Unity, which applies the move during the next physics step, this stub sets the
        /// transform at once; MoveRotation below does the same.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    public class MeshFilter : Component
    {
        private Mesh shared;
        private Mesh own;

        public Mesh sharedMesh { get => own ?? shared; set { shared = value; own = null; } }
        // The first read gives this filter its own copy of the shared mesh; later reads give that copy.
        public Mesh mesh => own ??= shared?.Copy();
    }

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Il2CppStructArray<Vector3> vertices
        {
            get => new Il2CppStructArray<Vector3>((Vector3[])verts.Clone());
            set => verts = (Vector3[])value.array.Clone();
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set => subMeshes = Enumerable.Range(0, value).Select(i => i < subMeshes.Count ? subMeshes[i] : new int[0]).ToList();
        }

        public Il2CppStructArray<int> GetTriangles(int submesh) => new Il2CppStructArray<int>((int[])subMeshes[submesh].Clone());
        /// <summary>
        /// Unity rejects indices that point past the vertex array, but this stub stores any indices
        /// without checking.
        /// </summary>
        public void SetTriangles(Il2CppStructArray<int> triangles, int submesh) => subMeshes[submesh] = (int[])triangles.array.Clone();

        // Nothing is drawn here, so normals and bounds have no use: these two do nothing.
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }

        internal Mesh Copy() => new Mesh { name = name + " Instance", verts = verts, subMeshes = subMeshes.ToList() };
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(Num.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal Num.Vector3 AsNumerics => new Num.Vector3(x, y, z);

        public Vector3 normalized => AsNumerics.Length() > 1e-5f ? new Vector3(Num.Vector3.Normalize(AsNumerics)) : default;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.AsNumerics + b.AsNumerics);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.AsNumerics - b.AsNumerics);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.AsNumerics);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.AsNumerics * d);

        public static float Distance(Vector3 a, Vector3 b) => Num.Vector3.Distance(a.AsNumerics, b.AsNumerics);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Num.Vector3.Lerp(a.AsNumerics, b.AsNumerics, Math.Clamp(t, 0f, 1f)));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        private const float Deg = MathF.PI / 180f;
        private readonly Num.Quaternion q;

        private Quaternion(Num.Quaternion q)
        {
            this.q = q;
        }

        public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);

        // Degrees; the turn is about Z, then X, then Y.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => new Vector3(Num.Vector3.Transform(v.AsNumerics, r.q));

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(Num.Quaternion.Slerp(a.q, b.q, Math.Clamp(t, 0f, 1f)));

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Num.Quaternion.Dot(a.q, b.q)), 1f);
            return dot > 1f - 1e-6f ? 0f : MathF.Acos(dot) * 2f / Deg;
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle == 0f ? to : new Quaternion(Num.Quaternion.Slerp(from.q, to.q, Math.Min(1f, maxDegreesDelta / angle)));
        }
    }

    public static class Time
    {
        // Set by the host's part, as the engine sets them before each callback.
        public static float deltaTime { get; set; }
        public static float fixedDeltaTime { get; set; }
    }

    public static class Physics
    {
        private static readonly HashSet<(Il2CppObjectBase, Il2CppObjectBase)> ignored = new HashSet<(Il2CppObjectBase, Il2CppObjectBase)>();

        // Pairs are kept by native object, whichever wrappers name them.
        public static void IgnoreCollision(Collider ca, Collider cb, bool ignore)
        {
            Il2CppObjectBase a = ca.Pointer, b = cb.Pointer;
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a.Pointer, b.Pointer));
    }

    public static class Resources
    {
        // Unity promises no order; this one gives the newest object first.
        public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object =>
            new Il2CppArrayBase<T>(Object.live.OfType<T>().Reverse().ToArray());
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active;

        // Destroys the previous scene's objects (assets stay) and makes the named scene active.
        public static void LoadScene(string sceneName)
        {
            // Unlike Unity, which finishes a single-mode load in the next frame, this stub clears
            // and switches scenes inside the call.
            foreach (GameObject go in Object.live.OfType<GameObject>().Where(g => !string.IsNullOrEmpty(g.scene.name)).ToList())
            {
                if (go != null) Object.Destroy(go);
            }
            active = new Scene { name = sceneName };
        }
    }
}
