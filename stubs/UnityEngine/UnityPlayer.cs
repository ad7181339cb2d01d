// Stand-in for the Unity engine: the few calls Unity's player makes, for the example host and the
// tests only (register scenes, make assets and prefabs, step frames, give input, quit), and the
// player loop behind them (object registry, scene loading, Awake/Start/Update, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        /// <summary>Seconds of unscaled time in one frame.</summary>
        public static float FrameStep = 1f / 30f;

        /// <summary>Raised once a frame after every Update and coroutine (tweens advance here).</summary>
        public static event Action FrameUpdated;

        /// <summary>Where Debug output goes.</summary>
        public static Action<string> Log = Console.WriteLine;

        public static int TouchCount;
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Assets = new List<Object>();
        internal static readonly List<AsyncOperation> Loads = new List<AsyncOperation>();
        internal static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
        internal static Scene ActiveScene = new Scene("");
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly HashSet<KeyCode> ReleasedKeys = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly object Gate = new object();
        private static List<Action> _nextFrame = new List<Action>();
        private static bool _building;
        private static Thread _mainThread;

        /// <summary>Runs the action at the start of the next frame (services answer this way).</summary>
        public static void NextFrame(Action action)
        {
            lock (Gate)
            {
                _nextFrame.Add(action);
            }
        }

        /// <summary>As in Unity, the engine's calls throw on any thread but the one that runs the frames.</summary>
        internal static void MainThreadOnly(string member)
        {
            if (_mainThread != null && Thread.CurrentThread != _mainThread)
            {
                throw new InvalidOperationException(member + " can only be called from the main thread.");
            }
        }

        /// <summary>The builder makes the scene's objects; it runs each time the scene loads.</summary>
        public static void RegisterScene(string pathOrName, Action build)
        {
            Scenes.RemoveAll(s => string.Equals(s.Key, pathOrName, StringComparison.OrdinalIgnoreCase));
            Scenes.Add(new KeyValuePair<string, Action>(pathOrName, build));
        }

        /// <summary>
        /// An object outside every scene: never woken, updated or unloaded; Instantiate makes live
        /// copies. Children parented under it (before adding scripts to them) belong to it.
        /// </summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name) { Prefab = true };

        /// <summary>Loads the first scene at once (build, Awake, sceneLoaded); the next Step starts it.</summary>
        public static void Start(string firstScenePathOrName)
        {
            _mainThread = Thread.CurrentThread;
            var key = ResolveScene(firstScenePathOrName);
            if (key != null) LoadNow(key, LoadSceneMode.Single);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Steps ceil(seconds / FrameStep) frames of unscaled time.</summary>
        public static void RunFor(float seconds) => Step((int)Math.Ceiling(seconds / FrameStep - 1e-4));

        /// <summary>Input.GetKeyUp(key) is true during the next stepped frame.</summary>
        public static void ReleaseKey(KeyCode key) => ReleasedKeys.Add(key);

        /// <summary>Sends OnMouseDown to the object's scripts and clicks its Button, if active.</summary>
        public static void Tap(GameObject target)
        {
            if (!target || !target.activeInHierarchy || !IsLive(target)) return;
            foreach (var component in target.Components.ToArray())
            {
                // No Collider or pointer raycast is involved. Every awoken, enabled script on the
                // tapped object gets OnMouseDown directly, while Unity sends it only to objects
                // whose Collider the pointer hits.
                if (component is MonoBehaviour b && b.Awoken && !b.Destroyed && b.enabled) Call(b, "OnMouseDown");
            }

            var button = target.GetComponent<UI.Button>();
            if (button && button.enabled && button.interactable && Interactable(target.transform)) button.onClick.Invoke();
        }

        /// <summary>Live root objects of the loaded scenes (DontDestroyOnLoad ones included).</summary>
        public static IEnumerable<GameObject> SceneObjects =>
            Objects.Where(go => go.transform.Parent is null && !go.Prefab && !go.Destroyed).ToArray();

        private static bool Interactable(Transform t)
        {
            for (; t is object; t = t.Parent)
            {
                var group = t.Owner.GetComponent<CanvasGroup>();
                if (group && !group.interactable) return false;
            }

            return true;
        }

        private static void Frame()
        {
            Time.frameCount++;
            Time.Scaled += Time.deltaTime;
            KeysUp.UnionWith(ReleasedKeys);
            ReleasedKeys.Clear();

            List<Action> actions;
            lock (Gate)
            {
                actions = _nextFrame;
                _nextFrame = new List<Action>();
            }

            foreach (var action in actions) Safe(action);
            ProcessLoads();

            bool started;
            do
            {
                started = false;
                foreach (var b in Behaviours.ToArray())
                {
                    if (b.Started || !b.Awoken || b.Destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                    b.Started = started = true;
                    Call(b, "Start");
                }
            } while (started);

            foreach (var b in Behaviours.ToArray())
            {
                if (b.Started && !b.Destroyed && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            }

            foreach (var c in Coroutines.ToArray())
            {
                if (c.Done) continue;
                if (!c.Owner || !c.Owner.gameObject.activeInHierarchy) c.Stop();
                else if (Time.frameCount >= c.ReadyFrame && c.Ready()) c.Run();
            }

            Coroutines.RemoveAll(c => c.Done);
            if (FrameUpdated != null)
            {
                foreach (Action handler in FrameUpdated.GetInvocationList()) Safe(handler);
            }

            KeysUp.Clear();
        }

        private static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- scripts ----

        internal static GameObject Root(GameObject go)
        {
            while (go.transform.Parent is object) go = go.transform.Parent.Owner;
            return go;
        }

        internal static bool IsLive(GameObject go) => !go.Destroyed && !Root(go).Prefab;

        /// <summary>Calls a script message (any visibility, most derived declaration), logging exceptions.</summary>
        internal static void Call(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!Methods.TryGetValue(key, out var method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                }

                Methods[key] = method;
            }

            if (method == null) return;
            try
            {
                method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Awake, once, when the script is live and active (deferred while a scene is built).</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (_building || b.Awoken || b.Destroyed || !b.gameObject.activeInHierarchy || !IsLive(b.gameObject)) return;
            b.Awoken = true;
            // Unity follows Awake with OnEnable. This player never sends OnEnable, OnDisable,
            // LateUpdate or FixedUpdate; it sends only the messages named in MonoBehaviour's
            // summary.
            Call(b, "Awake");
        }

        private static void WakeTree(GameObject go)
        {
            foreach (var component in go.Components.ToArray())
            {
                if (component is MonoBehaviour b) Wake(b);
            }

            foreach (var child in go.transform.Children.ToArray()) WakeTree(child.Owner);
        }

        /// <summary>After activation changes: wakes what became active, ends coroutines of what did not stay so.</summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive) WakeTree(go);
            if (wasActive && !now) StopDeadCoroutines();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Run();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in Coroutines)
            {
                if (ReferenceEquals(c.Owner, owner)) c.Stop();
            }
        }

        private static void StopDeadCoroutines()
        {
            foreach (var c in Coroutines)
            {
                if (!c.Owner || !c.Owner.gameObject.activeInHierarchy) c.Stop();
            }
        }

        // ---- destroying ----

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    go.transform.Parent?.Children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    return;
                case Component component:
                    DestroyComponent(component);
                    component.Owner.Components.Remove(component);
                    break;
                default:
                    obj.Destroyed = true;
                    Assets.Remove(obj);
                    break;
            }

            StopDeadCoroutines();
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var component in go.Components.ToArray()) DestroyComponent(component);
            foreach (var child in go.transform.Children.ToArray()) DestroyTree(child.Owner);
            go.Destroyed = true;
            Objects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            if (component.Destroyed) return;
            if (component is MonoBehaviour b)
            {
                if (!Behaviours.Remove(b)) return;
                if (b.Awoken) Call(b, "OnDestroy");
            }

            component.Destroyed = true;
        }

        // ---- scenes ----

        internal static string ResolveScene(string pathOrName)
        {
            string wanted = NormalizeScene(pathOrName);
            foreach (var scene in Scenes)
            {
                if (NormalizeScene(scene.Key) == wanted) return scene.Key;
            }

            foreach (var scene in Scenes)
            {
                string key = NormalizeScene(scene.Key);
                if ((wanted.IndexOf('/') < 0 || key.IndexOf('/') < 0) && LastPart(key) == LastPart(wanted)) return scene.Key;
            }

            Debug.LogError("Scene '" + pathOrName + "' couldn't be loaded because it has not been registered.");
            return null;
        }

        private static string NormalizeScene(string path)
        {
            path = (path ?? "").Trim('/').ToLowerInvariant();
            return path.EndsWith(".unity") ? path.Substring(0, path.Length - 6) : path;
        }

        internal static string LastPart(string path) => path.Substring(path.LastIndexOf('/') + 1);

        private static void ProcessLoads()
        {
            while (Loads.Count > 0)
            {
                var op = Loads[0];
                if (!op.Reached)
                {
                    op.Reached = true;
                    op.progress = 0.9f;
                }

                if (!op.allowSceneActivation) break;
                Loads.RemoveAt(0);
                LoadNow(op.Scene, op.Mode);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        /// <summary>Unloads (Single), builds, wakes in creation order, then raises sceneLoaded.</summary>
        private static void LoadNow(string key, LoadSceneMode mode)
        {
            var scene = new Scene(key);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Objects.ToArray())
                {
                    if (go.transform.Parent is null && !go.Destroyed && !go.Prefab && !go.Persistent) Destroy(go);
                }

                ActiveScene = scene;
            }

            _building = true;
            try
            {
                Scenes.First(s => s.Key == key).Value?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _building = false;
            }

            foreach (var b in Behaviours.ToArray()) Wake(b);
            SceneManager.RaiseSceneLoaded(scene, mode);
        }

        // ---- quitting ----

        internal static void Quit()
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (b.Awoken && !b.Destroyed) Call(b, "OnApplicationQuit");
            }

            // After quitting, every object stays alive and no OnDisable or OnDestroy follows,
            // which Unity sends as the player shuts down. Step just stops running frames from here
            // on.
            QuitRequested = true;
        }

        // ---- Instantiate ----

        /// <summary>
        /// Copies a GameObject tree (new component instances, serialized fields copied, references
        /// into the tree pointed at the copy) and wakes it; other objects get a field copy.
        /// </summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var root = CloneTree(source, null, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component component) CopyFields(component, pair.Value, map);
            }

            root.name = source.name + "(Clone)";
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            WakeTree(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : null)
            {
                tag = source.tag, ActiveSelf = source.ActiveSelf
            };
            if (parent is object)
            {
                go.transform.Parent = parent;
                parent.Children.Add(go.transform);
            }

            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var component in source.Components)
            {
                if (component is Transform) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                go.Attach(copy);
                map[component] = copy;
            }

            foreach (var child in source.transform.Children) CloneTree(child.Owner, go.transform, map);
            return go;
        }

        private static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

        private static bool IsSerializableClassOrStruct(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true &&
            !typeof(Delegate).IsAssignableFrom(t);

        /// <summary>Fields Unity would serialize: public or [SerializeField], not readonly, of a serializable type.</summary>
        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (IsEngineType(f.DeclaringType)) return true;
            return (f.IsPublic && !f.IsInitOnly || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType);
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            return IsEngineType(t) && t.IsValueType || IsSerializableClassOrStruct(t);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = source.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (IsSerialized(field)) field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        /// <summary>Deep copy of a serialized value; references into the cloned tree are remapped.</summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null value stays null. Unity's serializer would instead give a null field of a
                // [Serializable] class type a new default instance in the copy.
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when list.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }

            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is Delegate || !IsEngineType(t) && !IsSerializableClassOrStruct(t))
            {
                return value;
            }

            object copy;
            try
            {
                copy = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                copy = RuntimeHelpers.GetUninitializedObject(t);
            }

            CopyFields(value, copy, map);
            return copy;
        }
    }
}
