// Stand-in for the Unity engine: GameObject and the Transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelf = true;
        internal bool Prefab;
        internal bool Persistent;

        /// <summary>Passing typeof(RectTransform) gives the object a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var types = components ?? Type.EmptyTypes;
            Attach(Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            UnityPlayer.Objects.Add(this);
            foreach (var type in types) AddComponent(type);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.Parent;
                return ActiveSelf && (parent is null || parent.Owner.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (ActiveSelf == value) return;
            bool was = activeInHierarchy;
            ActiveSelf = value;
            UnityPlayer.ActiveChanged(this, was);
        }

        public T GetComponent<T>()
        {
            foreach (var component in Components)
            {
                if (component is T found) return found;
            }

            return default(T);
        }

        public Component GetComponent(Type type) => Components.Find(type.IsInstanceOfType);

        /// <summary>This object's components, then those of its (active, unless asked) children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            foreach (var component in go.Components)
            {
                if (component is T match) found.Add(match);
            }

            foreach (var child in go.transform.Children)
            {
                if (includeInactive || child.Owner.ActiveSelf) Collect(child.Owner, includeInactive, found);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type), "AddComponent needs a component type.");
            if (type == typeof(RectTransform) && !(transform is RectTransform)) return UseRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return transform;

            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) is null) AddComponent(required.m_Type0);
            }

            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour) UnityPlayer.Wake(behaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component.Owner = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour) UnityPlayer.Behaviours.Add(behaviour);
        }

        private RectTransform UseRectTransform()
        {
            var old = transform;
            var rect = new RectTransform
            {
                Owner = this, Parent = old.Parent, localPosition = old.localPosition,
                localRotation = old.localRotation, localScale = old.localScale
            };
            rect.Children.AddRange(old.Children);
            foreach (var child in rect.Children) child.Parent = rect;
            if (old.Parent is object) old.Parent.Children[old.Parent.Children.IndexOf(old)] = rect;
            Components[0] = rect;
            return rect;
        }

        /// <summary>An active live object by name, or by path "A/B" (a leading "/" asks for a root).</summary>
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in UnityPlayer.Objects.ToArray())
            {
                if (go.name != parts[0] || !UnityPlayer.IsLive(go) || rootOnly && go.transform.Parent is object) continue;
                var target = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                if (target is object && target.Owner.activeInHierarchy) return target.Owner;
            }

            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) =>
            UnityPlayer.Objects.Find(go => go.tag == tag && UnityPlayer.IsLive(go) && go.activeInHierarchy);
    }

    /// <summary>
    /// Position, rotation and scale in a parent/child tree. World position is the parent's world
    /// position plus localPosition (parent rotation and scale are not applied to positions).
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform Parent;
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return Parent is null ? localPosition : Parent.position + localPosition; }
            set { localPosition = Parent is null ? value : value - Parent.position; }
        }

        public Quaternion rotation
        {
            get { return Parent is null ? localRotation : Parent.rotation * localRotation; }
            set { localRotation = Parent is null ? value : Quaternion.Inverse(Parent.rotation) * value; }
        }

        /// <summary>Re-parenting keeps the world position and rotation.</summary>
        public Transform parent
        {
            get { return Parent; }
            set
            {
                if (ReferenceEquals(value, Parent)) return;
                bool was = Owner.activeInHierarchy;
                var worldPosition = position;
                var worldRotation = rotation;
                Parent?.Children.Remove(this);
                Parent = value;
                value?.Children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
                UnityPlayer.ActiveChanged(Owner, was);
            }
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        /// <summary>A descendant by relative path "A/B/C", active or not; null if missing.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.Children.Find(child => child.Owner.name == part);
                if (current is null) return null;
            }

            return current;
        }

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition { get; set; }
    }
}
