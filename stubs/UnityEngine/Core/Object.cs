// Stand-in for the Unity engine (UnityEngine.Object, Component, Behaviour, MonoBehaviour, ScriptableObject): the object
// model the game's scripts run on: instance ids, fake-null of destroyed objects, Instantiate (a deep copy of the object
// tree with references into it remapped), Destroy at the end of the frame, Find*, lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSaveInEditor = 4, DontSaveInBuild = 16, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    /// <summary>
    /// Unity also offers InstanceID; this stub has only None, and FindObjectsByType ignores the
    /// mode and returns objects in ascending instance-id order.
    /// </summary>
    public enum FindObjectsSortMode { None }

    public class Object
    {
        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        private string m_Name = "";
        private static int s_NextId;
        internal static readonly SortedDictionary<int, Object> s_Live = new SortedDictionary<int, Object>();

        public Object() { Register(); }

        internal void Register()
        {
            lock (s_Live) { m_InstanceID = ++s_NextId; s_Live[m_InstanceID] = this; }
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            return other == null && CompareBaseObjects(this, null);
        }

        private static bool CompareBaseObjects(Object l, Object r)
        {
            bool ln = l is null, rn = r is null;
            if (ln && rn) return true;
            if (rn) return l.m_Destroyed;
            if (ln) return r.m_Destroyed;
            return ReferenceEquals(l, r);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        // --- Destroy ---
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!(obj is null) && !obj.m_Destroyed) PlayerLoopRunner.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        /// <summary>
        /// The flag is ignored here; Unity refuses to destroy an asset unless allowDestroyingAssets
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_SceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: c.DestroyComponent(); break;
                case ScriptableObject so: so.SendMessageInternal("OnDisable"); so.SendMessageInternal("OnDestroy"); obj.MarkDestroyed(); break;
                default: obj.MarkDestroyed(); break;
            }
        }

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            lock (s_Live) s_Live.Remove(m_InstanceID);
        }

        // --- Find ---
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            Object[] all; lock (s_Live) all = s_Live.Values.ToArray();
            foreach (var o in all)
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
                if (o is Component c && (c.gameObject is null || (!includeInactive && !c.gameObject.activeInHierarchy))) continue;
                if (o is GameObject g && !includeInactive && !g.activeInHierarchy) continue;
                yield return o;
            }
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)FindObjectOfType(typeof(T), inactive == FindObjectsInactive.Include);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, (position, rotation));

        private static Object Clone(Object original, Transform parent, (Vector3 pos, Quaternion rot)? pose)
        {
            if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<int, Object>();
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot is null)
            {
                var copy = CreateBlank(original.GetType());
                map[original.m_InstanceID] = copy;
                ObjectCopier.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) { so.SendMessageInternal("Awake"); so.SendMessageInternal("OnEnable"); }
                return copy;
            }
            var root = CloneTree(srcRoot, map);
            foreach (var src in EnumerateTree(srcRoot)) ObjectCopier.CopyFields(src, map[src.m_InstanceID], map);
            root.name = srcRoot.name + "(Clone)";
            var t = root.transform; var st = srcRoot.transform;
            if (parent != null) t.SetParentSilently(parent);
            if (pose.HasValue) { t.position = pose.Value.pos; t.rotation = pose.Value.rot; }
            else if (parent == null) { t.position = st.position; t.rotation = st.rotation; }
            GameObject.RefreshActivation(root, false);
            return map[original.m_InstanceID];
        }

        private static IEnumerable<Object> EnumerateTree(GameObject go)
        {
            yield return go;
            foreach (var c in go.m_Components.ToArray()) yield return c;
            foreach (Transform child in go.transform.m_Children.ToArray())
                foreach (var o in EnumerateTree(child.gameObject)) yield return o;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<int, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            map[src.m_InstanceID] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var copy = c is Transform ? go.transform : go.AttachComponent(CreateBlank(c.GetType()) as Component);
                map[c.m_InstanceID] = copy;
            }
            foreach (var child in src.transform.m_Children)
                CloneTree(child.gameObject, map).transform.SetParentSilently(go.transform);
            return go;
        }

        internal static Object CreateBlank(Type type)
        {
            Object o;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                o = (Object)Activator.CreateInstance(type, true);
            else
                (o = (Object)FormatterServices.GetUninitializedObject(type)).Register();
            ObjectCopier.InitSerializedFields(o);
            return o;
        }

        // --- messages (Awake, OnEnable, Start ... found by name on public and non-public methods) ---
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string message)
        {
            lock (s_Messages)
            {
                if (s_Messages.TryGetValue((type, message), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == 0 && !x.IsAbstract && !x.ContainsGenericParameters);
                return s_Messages[(type, message)] = m;
            }
        }

        internal object SendMessageInternal(string message)
        {
            var m = FindMessage(GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetName() => m_GameObject is null ? base.GetName() : m_GameObject.name;
        internal override void SetName(string value) { if (m_GameObject is null) base.SetName(value); else m_GameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public int GetComponentIndex() => gameObject.m_Components.IndexOf(this);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => gameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);

        internal void DestroyComponent()
        {
            OnDestroying();
            FinishDestroy();
        }

        // Destroying runs in two steps, so that a destroyed object's components still see each other in OnDestroy.
        internal virtual void OnDestroying() { }

        internal void FinishDestroy()
        {
            m_GameObject?.m_Components.Remove(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] internal bool m_EnableCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!(m_GameObject is null) && m_GameObject.activeInHierarchy && !m_Destroyed) { if (value) Activate(); else Disable(); }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_EnableCalled && !m_Destroyed;

        internal virtual void Activate() { if (m_Enabled) Enable(); }
        internal virtual void Enable() { if (m_EnableCalled) return; m_EnableCalled = true; OnEnableInternal(); }
        internal virtual void Disable() { if (!m_EnableCalled) return; m_EnableCalled = false; OnDisableInternal(); }
        internal virtual void OnEnableInternal() { }
        internal virtual void OnDisableInternal() { }

        internal override void OnDestroying() => Disable();
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started, m_StartPending;
        [NonSerialized] internal Action m_Update, m_LateUpdate, m_FixedUpdate;

        internal override void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                m_Update = Bind("Update"); m_LateUpdate = Bind("LateUpdate"); m_FixedUpdate = Bind("FixedUpdate");
                PlayerLoopRunner.Register(this);
                SendMessageInternal("Awake");
                if (m_Destroyed || !gameObject.activeInHierarchy) return;
            }
            base.Activate();
        }

        private Action Bind(string message)
        {
            var m = FindMessage(GetType(), message);
            return m == null || m.ReturnType != typeof(void) ? null : (Action)Delegate.CreateDelegate(typeof(Action), this, m);
        }

        internal override void OnEnableInternal()
        {
            SendMessageInternal("OnEnable");
            if (!m_Started && !m_StartPending && m_EnableCalled) { m_StartPending = true; PlayerLoopRunner.QueueStart(this); }
        }

        internal override void OnDisableInternal() => SendMessageInternal("OnDisable");

        internal void RunStart()
        {
            m_StartPending = false;
            if (m_Started || !isActiveAndEnabled) return;
            m_Started = true;
            if (SendMessageInternal("Start") is IEnumerator routine) StartCoroutine(routine);
        }

        internal override void OnDestroying()
        {
            bool awoken = m_Awoken;
            Disable();
            StopAllCoroutines();
            if (awoken) SendMessageInternal("OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_GameObject is null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            return PlayerLoopRunner.StartCoroutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => PlayerLoopRunner.StopCoroutine(this, routine);
        public void StopAllCoroutines() => PlayerLoopRunner.StopCoroutine(this, null);
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)CreateBlank(type);
            so.SendMessageInternal("Awake");
            so.SendMessageInternal("OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
