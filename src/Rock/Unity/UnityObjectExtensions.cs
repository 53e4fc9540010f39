// The game's scripts call these helpers also where they do not import UnityEngine: the extension methods (only they)
// are imported once here for the whole game assembly.
global using static UnityEngine.UnityObjectExtensions;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Component lookups on game objects and components. "Safe" forms accept a null or destroyed receiver.
    public static class UnityObjectExtensions
    {
        // The game object of a game object or component; null for a null or destroyed one.
        public static GameObject GetGameObject(this Object obj) => obj == null ? null : obj as GameObject ?? (obj as Component)?.gameObject;

        public static GameObject AsGameObject(this Object obj) => obj.GetGameObject();

        public static bool TryGetComponentSafe<T>(this Object obj, out T component)
        {
            var go = obj.GetGameObject();
            component = go != null ? go.GetComponent<T>() : default;
            return component is Object c ? c != null : component != null;
        }

        public static T TryGetComponentSafe<T>(this Object obj) => obj.TryGetComponentSafe(out T component) ? component : default;

        // Keeps the cached component while it is alive and on the receiver's game object, else looks it up again.
        public static bool TryCacheComponent<T>(this Object obj, ref T cache)
        {
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            if (cache is Component c && c != null && c.gameObject == go)
                return true;
            cache = go.GetComponent<T>();
            return cache is Object o && o != null;
        }

        public static bool TryCacheComponentSafe<T>(this Object obj, ref T cache)
        {
            if (obj != null)
                return obj.TryCacheComponent(ref cache);
            cache = default;
            return false;
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component => go.TryGetComponent(out T component) ? component : go.AddComponent<T>();

        public static bool TryGetComponentInChildren<T>(this GameObject go, out T component)
        {
            component = go.GetComponentInChildren<T>();
            return component != null;
        }

        public static bool TryGetComponentInParent<T>(this GameObject go, out T component) => go.TryGetComponentInParent(false, out component);

        public static bool TryGetComponentInParent<T>(this GameObject go, bool includeInactive, out T component)
        {
            component = go.GetComponentInParent<T>(includeInactive);
            return component != null;
        }

        // Index of the component on its game object, which GetComponentByIndex takes back (the same on every peer).
        public static int GetComponentIndex<T>(this T component) where T : Component => component.GetComponentIndex();

        public static T GetComponentByIndex<T>(this GameObject go, int index) where T : Component
        {
            var components = go.GetComponents<Component>();
            return index >= 0 && index < components.Length ? components[index] as T : null;
        }

        public static List<T> GetComponentsInDirectChildren<T>(this GameObject go)
        {
            var result = new List<T>();
            foreach (Transform child in go.transform)
                result.AddRange(child.GetComponents<T>());
            return result;
        }

        public static IEnumerable<Transform> GetChildren(this GameObject go) => go.transform.GetChildren();

        public static GameObject GetRoot(this GameObject go) => go.transform.root.gameObject;

        public static void SetLayerRecursive(this GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
                child.gameObject.SetLayerRecursive(layer);
        }

        public static bool IsCloserThan(this GameObject go, Vector3 position, float distance) => (go.transform.position - position).sqrMagnitude < distance * distance;

        // A prefab asset belongs to no scene.
        public static bool IsPrefab(this GameObject go) => !go.scene.IsValid();

        public static bool IsPrefabOrPreviewScene(this GameObject go)
        {
#if UNITY_EDITOR
            if (UnityEditor.SceneManagement.EditorSceneManager.IsPreviewScene(go.scene))
                return true;
#endif
            return go.IsPrefab();
        }

        // Stored as an asset rather than living in a scene.
        public static bool IsPersistent(this Object obj)
        {
#if UNITY_EDITOR
            return UnityEditor.EditorUtility.IsPersistent(obj);
#else
            var go = obj.GetGameObject();
            return go != null && go.IsPrefab();
#endif
        }

        // An instance whose Awake and OnEnable wait until the caller activates it.
        public static T InstantiateDisabled<T>(this T original) where T : Object => InstantiateDisabled(original, () => Object.Instantiate(original));

        public static T InstantiateDisabled<T>(this T original, Vector3 position, Quaternion rotation) where T : Object => InstantiateDisabled(original, () => Object.Instantiate(original, position, rotation));

        public static T InstantiateDisabled<T>(this T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => InstantiateDisabled(original, () => Object.Instantiate(original, position, rotation, parent));

        private static T InstantiateDisabled<T>(T original, Func<T> instantiate) where T : Object
        {
            var go = original.GetGameObject();
            bool wasActive = go.activeSelf;
            go.SetActive(false);
            try { return instantiate(); }
            finally { go.SetActive(wasActive); }
        }

        // A copy of the prefab reduced to its meshes, on the given layer, for showing where something would go.
        public static GameObject InstantiatePreview(this GameObject prefab, Transform parent, int layer)
        {
            var preview = prefab.InstantiateDisabled();
            preview.transform.SetParent(parent, true);
            var components = new List<Component>();
            preview.GetComponentsInChildren(true, components);
            components.SortByDependencies();
            foreach (var component in components)
            {
                if (!(component is Transform || component is Renderer || component is MeshFilter))
                    Object.DestroyImmediate(component);
            }
            preview.SetLayerRecursive(layer);
            preview.SetActive(true);
            return preview;
        }

        public static void SetPreviewColor(this GameObject preview, MaterialPropertyBlock block)
        {
            foreach (var renderer in preview.GetComponentsInChildren<Renderer>(true))
                renderer.SetPropertyBlock(block);
        }

        // Orders components so that each comes before those it requires, so they can be destroyed in that order.
        public static void SortByDependencies(this List<Component> components)
        {
            var pending = new List<Component>(components);
            components.Clear();
            while (pending.Count > 0)
            {
                int next = pending.FindIndex(c => !pending.Exists(other => other != c && other.gameObject == c.gameObject && Requires(other.GetType(), c.GetType())));
                if (next < 0) next = 0;
                components.Add(pending[next]);
                pending.RemoveAt(next);
            }
        }

        private static bool Requires(Type type, Type required)
        {
            foreach (RequireComponent attribute in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (attribute.m_Type0 != null && attribute.m_Type0.IsAssignableFrom(required) || attribute.m_Type1 != null && attribute.m_Type1.IsAssignableFrom(required)
                    || attribute.m_Type2 != null && attribute.m_Type2.IsAssignableFrom(required))
                    return true;
            }
            return false;
        }

        // Bounds of the meshes of the object and its children, in the object's local space.
        public static Bounds CalculateMeshBounds(this GameObject go)
        {
            var bounds = BoundsExtensions.Empty;
            var worldToLocal = go.transform.worldToLocalMatrix;
            foreach (var filter in go.GetComponentsInChildren<MeshFilter>())
            {
                if (filter.sharedMesh != null)
                    bounds = bounds.Encapsulate(filter.sharedMesh.bounds, worldToLocal * filter.transform.localToWorldMatrix);
            }
            return bounds.IsEmpty() ? new Bounds() : bounds;
        }

        // World bounds of the enabled colliders of the object (and its children) on the layers of the mask.
        public static Bounds GetPhysicalBounds(this GameObject go, int layerMask, bool includeChildren, bool includeTriggers, bool includeInactive)
        {
            var bounds = BoundsExtensions.Empty;
            foreach (var collider in includeChildren ? go.GetComponentsInChildren<Collider>(includeInactive) : go.GetComponents<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && (includeTriggers || !collider.isTrigger) && collider.enabled && collider.gameObject.activeInHierarchy)
                    bounds.Encapsulate(collider.bounds);
            }
            return bounds.IsEmpty() ? new Bounds(go.transform.position, Vector3.zero) : bounds;
        }

        public static T Find<T>(bool includeInactive) where T : Component => Object.FindObjectOfType<T>(includeInactive);

        public static T[] FindAll<T>(bool includeInactive) where T : Component => Object.FindObjectsOfType<T>(includeInactive);

        // Logs every game object of the loaded scenes that has a missing (null) script.
        public static void LogMissingComponents()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRoots())
                {
                    foreach (var transform in root.GetComponentsInChildren<Transform>(true))
                    {
                        foreach (var component in transform.GetComponents<Component>())
                        {
                            if (component == null)
                                Debug.LogWarning("Missing component on " + transform.GetPath(), transform.gameObject);
                        }
                    }
                }
            }
        }
    }
}

// The out form of the cache lookups, for scripts that keep no cache to compare with: a plain lookup. It stands in a
// class of its own because one class cannot overload a method on ref and out alone.
public static class ComponentLookupExtensions
{
    public static bool TryCacheComponent<T>(this UnityEngine.Object obj, out T component) => obj.TryGetComponentSafe(out component);

    public static bool TryCacheComponentSafe<T>(this UnityEngine.Object obj, out T component) => obj.TryGetComponentSafe(out component);
}
