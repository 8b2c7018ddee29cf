// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour and ScriptableObject: the engine's object model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;
        static int nextId;
        readonly int id = ++nextId;

        string name_ = "";

        // A component shares its game object's name, as in the engine.
        public string name
        {
            get => this is Component c && c.gameObject_ != null ? c.gameObject_.name : name_;
            set
            {
                if (this is Component c && c.gameObject_ != null) c.gameObject_.name = value;
                else name_ = value;
            }
        }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override string ToString() => name;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var an = IsNull(a);
            var bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0f)
            {
                var when = Time.time + t;
                void Later()
                {
                    if (Time.time < when) return;
                    StandIn.Engine.OnFrame -= Later;
                    DestroyImmediate(obj);
                }
                StandIn.Engine.OnFrame += Later;
                return;
            }
            // With no delay the object is destroyed at once. Unity's Destroy defers the
            // destruction until after the current Update loop, so the object still counts as alive
            // for the rest of that frame.
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            obj.OnDestroyObject();
        }

        internal virtual void OnDestroyObject()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            // Only a flag is set on the root, and the object's scene is left unchanged. Unity
            // moves the root into a separate DontDestroyOnLoad scene.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var copy = (T)Clone(original, parent, worldPositionStays);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent, false);
            var go = copy is Component c ? c.gameObject : copy as GameObject;
            if (go != null)
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return copy;
        }

        public static Object Instantiate(Object original) => Clone(original, null, true);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Instantiate<Object>(original, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return go.CloneTree(parent, worldPositionStays);
                case Component c:
                    var copy = c.gameObject.CloneTree(parent, worldPositionStays);
                    return copy.GetComponent(c.GetType());
                default:
                    // The memberwise copy keeps the original's id field, so the clone has the same
                    // GetInstanceID and hash code as the original, where Unity gives it a new ID.
                    // Lists and other references are shared by both objects, not copied as Unity's
                    // serialization would copy them.
                    var o = (Object)original.MemberwiseClone();
                    o.name = original.name + "(Clone)";
                    return o;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var go in StandIn.Engine.Objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.components.Where(type.IsInstanceOfType));
            }
            return found.ToArray();
        }
    }

    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool activeSelf_ = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(typeof(Transform));
            scene = SceneManagement.SceneManager.GetActiveScene();
            StandIn.Engine.Objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag being set is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get; internal set; }
        public bool activeSelf => activeSelf_;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelf_) return false;
                var p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            var before = AllBehaviours().Where(b => b.IsRunning).ToList();
            activeSelf_ = value;
            if (value)
            {
                foreach (var b in AllBehaviours().ToList()) b.Refresh();
            }
            else
            {
                foreach (var b in before) b.Refresh();
            }
        }

        IEnumerable<MonoBehaviour> AllBehaviours()
            => transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>());

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) && components.Count > 0) return transform;
            if (type == typeof(RectTransform)) return RectTransform.Ensure(this);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject_ = this;
            components.Add(c);
            if (c is MonoBehaviour mb) mb.Attach();
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
            => transform.SelfAndDescendants()
                .Where(t => includeInactive || t == transform || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => GetComponentsInParent(type).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
            => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // options is ignored, so nothing happens when no component has the method. With
            // RequireReceiver, Unity logs an error in that case.
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) c.CallMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var t in transform.SelfAndDescendants().ToArray()) t.gameObject.SendMessage(methodName, parameter, options);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, options);
        }

        /// <summary>
        /// The whole name is compared, so a path such as "Parent/Child", which Unity's Find
        /// resolves through the hierarchy, matches nothing here.
        /// </summary>
        public static GameObject Find(string name)
            => StandIn.Engine.Objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
            => StandIn.Engine.Objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => StandIn.Engine.Objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();

        /// <summary>
        /// Only a named object with a Transform is made, whereas Unity's primitive also gets a
        /// MeshFilter, a MeshRenderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

        internal GameObject CloneTree(Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<object, object>();
            var copy = CopyObjects(this, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            }
            copy.name = name + "(Clone)";
            var t = copy.transform;
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (worldPositionStays && parent == null)
            {
                t.position = transform.position;
                t.rotation = transform.rotation;
            }
            foreach (var go in copy.transform.SelfAndDescendants().Select(x => x.gameObject).ToList())
            {
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) mb.Attach();
            }
            return copy;
        }

        static GameObject CopyObjects(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name);
            dst.activeSelf_ = src.activeSelf_;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            if (src.transform is RectTransform srcRect)
            {
                // A UI object's copy keeps its anchors, pivot and size.
                var dstRect = RectTransform.Ensure(dst);
                foreach (var f in typeof(RectTransform).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly) f.SetValue(dstRect, f.GetValue(srcRect));
                }
            }
            map[src.transform] = dst.transform;
            dst.transform.CopyLocal(src.transform);
            foreach (var c in src.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject_ = dst;
                dst.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in src.transform.children)
            {
                var childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.SetParent(dst.transform, false);
                childCopy.transform.CopyLocal(child);
            }
            return dst;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // The engine's own bookkeeping (life cycle flags, coroutines) is not copied: a copy starts
            // its own life cycle; only whether it is enabled carries over. A readonly field is never
            // serialized, so the copy keeps the one its constructor made (a queue or set of its own).
            if (src is Behaviour sb && dst is Behaviour db) db.enabled_ = sb.enabled_;
            for (var type = src.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour)
                 && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    // Every other instance field is copied, including private fields without
                    // [SerializeField] and [NonSerialized] fields, which Unity's Instantiate
                    // leaves at their defaults. A value found in map is swapped for its copy. Any
                    // other reference, such as a List, ends up shared by the original and the
                    // clone, where Unity would give the clone its own.
                    var v = f.GetValue(src);
                    if (v != null && map.TryGetValue(v, out var mapped)) v = mapped;
                    f.SetValue(dst, v);
                }
            }
        }

        internal bool destroying;

        internal override void OnDestroyObject()
        {
            if (destroying) return;
            destroying = true;
            foreach (var child in transform.children.ToArray()) child.gameObject.OnDestroyObject();
            var t = transform;
            foreach (var c in components.Skip(1).ToArray().Reverse()) c.OnDestroyObject();
            t.SetParent(null);
            t.OnDestroyObject();
            base.OnDestroyObject();
            StandIn.Engine.Objects.Remove(this);
        }

        internal void RemoveComponent(Component c) => components.Remove(c);
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public partial class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject => gameObject_;
        public Transform transform => gameObject_?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessageUpwards(methodName, value, options);

        internal override void OnDestroyObject()
        {
            // Destroying a Transform here destroys its whole game object, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (this is Transform && gameObject_ != null && !gameObject_.destroyed && !gameObject_.destroying)
            {
                gameObject_.OnDestroyObject();
                return;
            }
            base.OnDestroyObject();
            gameObject_?.RemoveComponent(this);
        }
    }

    public partial class Behaviour : Component
    {
        internal bool enabled_ = true;

        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled => enabled_ && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.CallMessage("Awake");
            so.CallMessage("OnEnable");
            return so;
        }

        internal void CallMessage(string name)
        {
            var m = MonoBehaviour.FindMessage(GetType(), name, 0);
            m?.Invoke(this, null);
        }

        internal override void OnDestroyObject()
        {
            CallMessage("OnDisable");
            CallMessage("OnDestroy");
            base.OnDestroyObject();
        }
    }
}
