// Stand-in for the Unity engine (UnityEngine), not Unity itself: written from ItemRecipes' callers. Objects with
// components and a transform tree, RectTransform layout math, a sphere raycast and the player loop (Engine.Step),
// which the host runs where Unity would run it itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // equality is by reference, as in Unity
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Gone(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Gone(o);
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        internal Object Copy() => (Object)MemberwiseClone();

        // A clone of the whole hierarchy; references inside it point at the clones, as in Unity.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject clone = original.Clone(map);
            foreach (Component part in map.Values.OfType<Component>())
                for (Type type = part.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                               BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(part);
                        if (value != null && map.TryGetValue(value, out object copy)) field.SetValue(part, copy);
                        else if (value is Events.UnityEvent) field.SetValue(part, Activator.CreateInstance(value.GetType()));
                    }
            clone.transform.SetParent(parent, false);
            // Awake reaches every cloned behaviour, even ones under an inactive object, and
            // AddComponent below does the same. Unity delays Awake until the object is active.
            foreach (MonoBehaviour behaviour in map.Values.OfType<MonoBehaviour>()) Engine.Send(behaviour, "Awake");
            return clone;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) { if (obj) Engine.Doomed.Add(obj); }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.parts.OfType<T>()).ToArray();
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> parts = new();
        bool activeSelf = true;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            parts.Add(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here. No OnEnable, OnDisable or first Awake is sent, though
        /// Unity's SetActive triggers all of them.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var part = (Component)Activator.CreateInstance(type);
            part.gameObject = this;
            parts.Add(part);
            Engine.Send(part, "Awake");
            return part;
        }

        public T GetComponent<T>() => parts.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.parts.OfType<T>()).ToArray();

        IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Walk(includeInactive)) yield return g;
        }

        internal GameObject Clone(Dictionary<object, object> map)
        {
            var clone = new GameObject(name) { activeSelf = activeSelf, layer = layer };
            clone.parts.Clear();
            map[this] = clone;
            foreach (Component part in parts)
            {
                var copy = (Component)part.Copy();
                if (copy is MonoBehaviour behaviour) behaviour.started = false;
                clone.parts.Add(copy);
                map[part] = copy;
            }
            clone.transform = (Transform)map[transform];
            clone.transform.parentNode = null;
            clone.transform.children = new List<Transform>();
            foreach (Transform child in transform.children)
                child.gameObject.Clone(map).transform.SetParent(clone.transform, false);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>()
        {
            for (Transform node = transform; node != null; node = node.parent)
                if (node.GetComponent<T>() is T found) return found;
            return default;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs to its first yield now; `yield return null` goes on in the next frame, after Update.
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing where Unity returns a Coroutine. Any yielded value, a WaitForSeconds
            // too, resumes on the next frame, where Unity waits on it.
            if (routine.MoveNext()) Engine.Routines.Add((this, routine));
        }
    }

    // No rotation or scale: a transform's world position is its parent's plus its local one.
    public class Transform : Component, IEnumerable
    {
        internal Transform parentNode;
        internal List<Transform> children = new();
        public Vector3 localPosition;

        public Transform parent => parentNode;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position shifts with
        /// the new parent. Unity does that only for false.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            parentNode?.children.Remove(this);
            parentNode = parent;
            parent?.children.Add(this);
        }

        public virtual Vector3 position
        {
            get => (parentNode?.position ?? default) + localPosition;
            set => localPosition = value - (parentNode?.position ?? default);
        }

        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    // The rect follows anchors, pivot, sizeDelta and anchoredPosition against the parent's rect, as in Unity.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f);
        public Vector2 sizeDelta = new(100, 100), anchoredPosition;

        Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : default;
        Vector2 Span { get { Rect r = ParentRect; return new Vector2((anchorMax.x - anchorMin.x) * r.width, (anchorMax.y - anchorMin.y) * r.height); } }

        public Rect rect
        {
            get
            {
                Vector2 size = Span + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 position
        {
            get
            {
                Rect r = ParentRect;
                Vector2 anchor = new(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                                     r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
                Vector2 local = anchor + anchoredPosition;
                return (parent?.position ?? default) + new Vector3(local.x, local.y);
            }
        }

        public Vector2 offsetMin
        {
            get => new(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += new Vector2(shift.x * (1 - pivot.x), shift.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
            set
            {
                Vector2 shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += new Vector2(shift.x * pivot.x, shift.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size - Span.x;
            else sizeDelta.y = size - Span.y;
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 at = position;
            corners[0] = at + new Vector3(r.x, r.y);
            corners[1] = at + new Vector3(r.x, r.yMax);
            corners[2] = at + new Vector3(r.xMax, r.yMax);
            corners[3] = at + new Vector3(r.xMax, r.y);
        }
    }

    public class ScriptableObject : Object { }
    public sealed class Sprite : Object { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true, interactable = true;
    }

    public sealed class Canvas : Behaviour
    {
        // Rects are worked out whenever they are read, so there is no layout pass to force.
        public static void ForceUpdateCanvases() { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        /// <summary>
        /// Prints at most two decimals and drops trailing zeros, as in (10, -5). Unity prints a
        /// fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new(x + width / 2, y + height / 2);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws when min exceeds max; Unity's Mathf.Clamp does not throw.
        /// </summary>
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }
    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }
    public class Collider : Component { }
    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    // A view one unit wide that looks along +z from the camera's position.
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The first camera found on an active object counts. Unity's Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
        public Ray ViewportPointToRay(Vector3 point) =>
            new(transform.position + new Vector3(point.x - 0.5f, point.y - 0.5f), new Vector3(0, 0, 1));
    }

    public static class Physics
    {
        // The nearest active sphere on the mask's layers that the ray meets within the distance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            // Only sphere colliders are tested, and queryTriggerInteraction is ignored. A sphere
            // holding the ray's origin with its center ahead is hit at a negative distance, while
            // Unity skips colliders the ray starts inside.
            foreach (SphereCollider sphere in Object.FindObjectsOfType<SphereCollider>())
            {
                if ((layerMask & (1 << sphere.gameObject.layer)) == 0) continue;
                Vector3 to = sphere.transform.position - ray.origin, d = ray.direction;
                float along = to.x * d.x + to.y * d.y + to.z * d.z;
                float miss = to.x * to.x + to.y * to.y + to.z * to.z - along * along;
                float r2 = sphere.radius * sphere.radius;
                if (along < 0 || miss > r2) continue;
                float distance = along - MathF.Sqrt(r2 - miss);
                if (distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = sphere, distance = distance };
            }
            return hitInfo.collider != null;
        }
    }

    // The player loop, which Unity runs itself and the host runs here: each step is one frame.
    public static class Engine
    {
        /// <summary>
        /// Each step adds 0.05 to Time.unscaledTime, so 20 steps make one second. In Unity,
        /// unscaledTime follows real frame times.
        /// </summary>
        public const float FrameTime = 0.05f;
        internal static readonly List<Object> Doomed = new();
        internal static readonly List<(MonoBehaviour Owner, IEnumerator Routine)> Routines = new();

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.unscaledTime += FrameTime;
                foreach (MonoBehaviour b in Live().Where(b => !b.started)) { b.started = true; Send(b, "Start"); }
                foreach (MonoBehaviour b in Live()) Send(b, "Update");
                // A routine stops only when its owner is destroyed. Unity also stops a behaviour's
                // coroutines when its GameObject is deactivated.
                foreach (var routine in Routines.ToList())
                    if (!routine.Owner || !routine.Routine.MoveNext()) Routines.Remove(routine);
                foreach (MonoBehaviour b in Live()) Send(b, "LateUpdate");
                while (Doomed.Count > 0) { Object obj = Doomed[0]; Doomed.RemoveAt(0); Remove(obj); }
                InputSystem.Keyboard.current.pressed.Clear();
            }
        }

        static List<MonoBehaviour> Live() => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();

        static void Remove(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component part)
            {
                Send(part, "OnDestroy");
                part.destroyed = true;
                part.gameObject.parts.Remove(part);
                return;
            }
            var gameObject = (GameObject)obj;
            foreach (Transform child in gameObject.transform.children.ToList()) Remove(child.gameObject);
            foreach (Component each in gameObject.parts) { Send(each, "OnDestroy"); each.destroyed = true; }
            gameObject.destroyed = true;
            gameObject.transform.SetParent(null);
            GameObject.All.Remove(gameObject);
        }

        // Calls a message such as Awake or LateUpdate, public or not, as Unity does.
        internal static void Send(object target, string message)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }
}
