// Stand-in for the Unity engine: the object model (Object, assets, components, behaviours, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        private string _name = "";
        internal bool Destroyed;

        public Object()
        {
            // Objects other than GameObjects and their components are assets (never unloaded).
            if (!(this is GameObject) && !(this is Component))
            {
                UnityPlayer.Assets.Add(this);
            }
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID() => _id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => o is null || o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)UnityPlayer.Clone(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)UnityPlayer.Clone(original, position, rotation);

        /// <summary>Destroys at once (Unity would wait for the end of the frame).</summary>
        public static void Destroy(Object obj) => UnityPlayer.Destroy(obj);

        public static void DestroyImmediate(Object obj) => UnityPlayer.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is object)
            {
                UnityPlayer.Root(go).Persistent = true;
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

        /// <summary>Live objects of an active hierarchy; the array's element type is the given type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in UnityPlayer.Objects)
            {
                if (!UnityPlayer.IsLive(go) || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.Components.FindAll(type.IsInstanceOfType));
            }

            var result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Only the constructor runs here. Unity's CreateInstance also sends Awake and OnEnable to
        /// the new ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject Owner;

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;

        public override string name
        {
            get { return Owner.name; }
            set { Owner.name = value; }
        }

        public T GetComponent<T>() => Owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is only a flag: changing it sends no OnEnable or OnDisable, which Unity would send
        /// to a script. It is read only where the player loop checks it before Start, Update and
        /// OnMouseDown.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// Script base. Awake, Start, Update, OnDestroy, OnApplicationQuit and OnMouseDown are found by
    /// name and called by UnityPlayer.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine) => UnityPlayer.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines() => UnityPlayer.StopCoroutines(this);
    }

    public class YieldInstruction
    {
    }

    /// <summary>Waits for scaled time counted from each yield, so one instance can be yielded again.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    /// <summary>A scene load; see SceneManager.LoadSceneAsync.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string Scene;
        internal readonly SceneManagement.LoadSceneMode Mode;
        internal bool Reached;

        internal AsyncOperation(string scene, SceneManagement.LoadSceneMode mode)
        {
            Scene = scene;
            Mode = mode;
        }

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it
    /// waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal bool Done;
        internal int ReadyFrame;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> _waiters = new List<Coroutine>();
        private object _wait;
        private double _until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal void Stop() => Done = true;

        internal bool Ready()
        {
            switch (_wait)
            {
                case WaitForSeconds _:
                    return Time.Scaled + 1e-6 >= _until;
                case Coroutine other:
                    return other.Done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs until the next yield that has to wait, or to the end.</summary>
        internal void Run()
        {
            while (!Done)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }

                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Finish();
                        return;
                    }

                    continue;
                }

                _wait = top.Current;
                if (_wait is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }

                if (_wait is Coroutine other && other.Done || _wait is AsyncOperation op && op.isDone) continue;
                if (_wait is WaitForSeconds wait) _until = Time.Scaled + wait.Seconds;
                if (_wait is Coroutine waited) waited._waiters.Add(this);
                ReadyFrame = Time.frameCount + 1;
                return;
            }
        }

        private void Finish()
        {
            Done = true;
            foreach (var waiter in _waiters.ToArray())
            {
                if (!waiter.Done && waiter._wait == this && waiter.Owner && waiter.Owner.gameObject.activeInHierarchy)
                {
                    waiter.Run();
                }
            }

            _waiters.Clear();
        }
    }
}
