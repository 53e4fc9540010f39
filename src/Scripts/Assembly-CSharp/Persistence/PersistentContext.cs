using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>One save or load pass: the persistent components' data, then the late and post loads; objects get reference ids for saved references.</summary>
public class PersistentContext
{
    /// <summary>How the components of one type are saved and loaded.</summary>
    private sealed class Handler
    {
        public Type DataType;
        public Action<object, DataComponent> Save, Load, LateLoad;
    }

    private static readonly Dictionary<Type, Handler> m_handlers = new Dictionary<Type, Handler>();
    private static readonly Dictionary<Type, Type> m_dynamicComponents = new Dictionary<Type, Type>();

    private readonly Dictionary<GameObject, int> m_referenceIds = new Dictionary<GameObject, int>();
    private readonly Dictionary<GameObject, DataGameObject> m_savedObjects = new Dictionary<GameObject, DataGameObject>();
    private readonly Dictionary<int, GameObject> m_loadedObjects = new Dictionary<int, GameObject>();
    private readonly List<KeyValuePair<object, DataComponent>> m_lateLoads = new List<KeyValuePair<object, DataComponent>>();
    private readonly List<IPersistentBehaviourPostLoad> m_postLoads = new List<IPersistentBehaviourPostLoad>();

    /// <summary>The context of the save or load in progress, null outside of one.</summary>
    public static PersistentContext Current { get; private set; }

    /// <summary>Called once the load is done, after the post loads of the objects.</summary>
    public event Action PostLoad;

    /// <summary>Components added at runtime: when a loaded object has data of this type but no component for it, the component is added.</summary>
    public static void RegisterDynamicComponent<TData, TComponent>() where TData : DataComponent where TComponent : Component, IPersistentBehaviourBase<TData>
    {
        m_dynamicComponents[typeof(TData)] = typeof(TComponent);
    }

    public void Save<TSaver, TData>(TSaver saver, ref TData data) where TSaver : IPersistentSaver<TData> where TData : Data
    {
        var result = data;
        Run(() => saver.Save(ref result));
        data = result;
    }

    public void Load<TSaver, TData>(TSaver saver, TData data) where TSaver : IPersistentSaver<TData> where TData : Data
    {
        Run(() =>
        {
            saver.Load(data);
            RunLateLoads();
            saver.LateLoad(data);
        });
    }

    /// <summary>Runs the action in this context, then finishes what it loaded.</summary>
    public void Run(Action action)
    {
        var previous = Current;
        Current = this;
        try
        {
            action();
            RunLateLoads();
            RunPostLoads();
        }
        finally
        {
            Current = previous;
        }
    }

    /// <summary>Runs the action in the current context, or in a context of its own when there is none.</summary>
    public static void Use(Action<PersistentContext> action)
    {
        if (Current != null)
            action(Current);
        else
        {
            var context = new PersistentContext();
            context.Run(() => action(context));
        }
    }

    public ObjectReference SaveReference(GameObject obj)
    {
        if (obj == null)
            return default;
        if (obj.TryGetComponent(out SceneObjectIdentifier sceneId) && sceneId.Id.IsValid)
            return ObjectReference.SceneReference(sceneId);

        if (!m_referenceIds.TryGetValue(obj, out int id))
        {
            m_referenceIds.Add(obj, id = m_referenceIds.Count + 1);
            if (m_savedObjects.TryGetValue(obj, out var data))
                data.ReferenceId = id;
        }
        return ObjectReference.Reference(id, obj.name);
    }

    public GameObject LoadReference(ObjectReference reference, bool logMissing = false)
    {
        GameObject result = null;
        if (reference.SceneObjectId.IsValid)
        {
            var sceneObject = SceneObjectRuntimeIds.Get(reference.SceneObjectId);
            result = sceneObject != null ? sceneObject.gameObject : null;
        }
        else if (reference.ReferenceId != 0)
        {
            m_loadedObjects.TryGetValue(reference.ReferenceId, out result);
        }

        if (result == null && logMissing && !reference.IsNull)
            Debug.LogWarning($"Saved reference not found: {reference.Name} (reference id {reference.ReferenceId}, scene id {reference.SceneObjectId})");
        return result;
    }

    /// <summary>Warns of references to objects that were not saved themselves: they will not resolve on load.</summary>
    public void ValidateSavedReferences()
    {
        foreach (var pair in m_referenceIds)
        {
            if (!m_savedObjects.ContainsKey(pair.Key))
                Debug.LogWarning($"Saved reference to an object that is not saved: {(pair.Key != null ? pair.Key.name : "<destroyed>")} (reference id {pair.Value})");
        }
    }

    public void SaveObject(GameObject obj, DataGameObject data)
    {
        data.IsEnabled = obj.activeSelf;
        data.Components.Clear();
        foreach (var component in GetPersistentComponents(obj))
        {
            var componentData = SaveComponent(component);
            if (componentData != null)
                data.Components.Add(componentData);
        }

        m_savedObjects[obj] = data;
        data.ReferenceId = m_referenceIds.TryGetValue(obj, out int id) ? id : 0;
    }

    /// <summary>Data of the component, null when it has none to save.</summary>
    public DataComponent SaveComponent(object component)
    {
        var handler = GetHandler(component.GetType());
        if (handler.DataType == null || (component is IPersistentSaveCondition condition && !condition.ShouldSave()))
            return null;

        var data = (DataComponent)Activator.CreateInstance(handler.DataType);
        handler.Save(component, data);
        return data;
    }

    /// <summary>Loads each data component into the next component of the object that saves that type of data; no data loads nothing.</summary>
    public void LoadObject(GameObject obj, DataGameObject data)
    {
        if (data == null)
            return;
        if (data.ReferenceId != 0)
            m_loadedObjects[data.ReferenceId] = obj;

        var components = GetPersistentComponents(obj);
        var used = new bool[components.Count];
        foreach (var componentData in data.Components)
        {
            if (componentData == null)
                continue;

            object target = null;
            for (int i = 0; i < components.Count && target == null; i++)
            {
                if (!used[i] && GetHandler(components[i].GetType()).DataType == componentData.GetType())
                {
                    used[i] = true;
                    target = components[i];
                }
            }

            if (target == null && m_dynamicComponents.TryGetValue(componentData.GetType(), out var componentType))
            {
                var added = obj.AddComponent(componentType);
                if (added is IPersistentBehaviourPostLoad postLoad)
                    m_postLoads.Add(postLoad);
                target = added;
            }

            if (target == null)
            {
                Debug.LogWarning($"Loading {obj.name}: no component to load {componentData.GetType().Name} into", obj);
                continue;
            }

            LoadComponent(target, componentData);
        }

        foreach (var component in components)
        {
            if (component is IPersistentBehaviourPostLoad postLoad)
                m_postLoads.Add(postLoad);
        }
    }

    /// <summary>Loads data into a persistent object that is not a component (its late and post loads run with the others).</summary>
    public void LoadCustom(IPersistentBehaviour behaviour, DataComponent data)
    {
        LoadComponent(behaviour, data);
        if (behaviour is IPersistentBehaviourPostLoad postLoad)
            m_postLoads.Add(postLoad);
    }

    private void LoadComponent(object target, DataComponent data)
    {
        GetHandler(target.GetType()).Load(target, data);
        m_lateLoads.Add(new KeyValuePair<object, DataComponent>(target, data));
    }

    private void RunLateLoads()
    {
        // Late loads may load more objects: those are run too.
        for (int i = 0; i < m_lateLoads.Count; i++)
        {
            var pair = m_lateLoads[i];
            GetHandler(pair.Key.GetType()).LateLoad(pair.Key, pair.Value);
        }
        m_lateLoads.Clear();
    }

    private void RunPostLoads()
    {
        for (int i = 0; i < m_postLoads.Count; i++)
            m_postLoads[i].PostLoad();
        m_postLoads.Clear();

        var postLoad = PostLoad;
        PostLoad = null;
        postLoad?.Invoke();
    }

    /// <summary>
    /// The persistent components of the object and its children, in hierarchy order. Children saved by a component of their
    /// parent (<see cref="IPersistentHierarchy"/>) and children saved as roots of their own (<see cref="IPersistentRoot"/>) are left out.
    /// </summary>
    public static List<Component> GetPersistentComponents(GameObject obj)
    {
        var result = new List<Component>();
        AddPersistentComponents(obj, result, new HashSet<GameObject>());
        return result;
    }

    private static void AddPersistentComponents(GameObject obj, List<Component> result, HashSet<GameObject> excluded)
    {
        foreach (var component in obj.GetComponents<Component>())
        {
            if (component is IPersistent)
                result.Add(component);
            if (component is IPersistentHierarchy hierarchy)
                hierarchy.GetChildren(excluded);
        }

        var transform = obj.transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i).gameObject;
            if (!excluded.Contains(child) && !child.TryGetComponent(out IPersistentRoot _))
                AddPersistentComponents(child, result, excluded);
        }
    }

    /// <summary>Type of the data the component type saves, null when it saves none.</summary>
    public static Type GetDataType(Type componentType) => GetHandler(componentType).DataType;

    private static Handler GetHandler(Type type)
    {
        if (m_handlers.TryGetValue(type, out var handler))
            return handler;

        handler = new Handler();
        foreach (var item in type.GetInterfaces())
        {
            if (item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IPersistentBehaviourBase<>))
            {
                // A component saving several types of data (a derived class) saves the most derived one.
                var dataType = item.GetGenericArguments()[0];
                if (handler.DataType == null || handler.DataType.IsAssignableFrom(dataType))
                    handler.DataType = dataType;
            }
        }

        if (handler.DataType != null)
        {
            handler.Save = Bind(nameof(SaveData), handler.DataType);
            handler.Load = Bind(nameof(LoadData), handler.DataType);
            handler.LateLoad = Bind(nameof(LateLoadData), handler.DataType);
        }
        m_handlers.Add(type, handler);
        return handler;
    }

    private static Action<object, DataComponent> Bind(string method, Type dataType)
    {
        var generic = typeof(PersistentContext).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(dataType);
        return (Action<object, DataComponent>)generic.CreateDelegate(typeof(Action<object, DataComponent>));
    }

    private static void SaveData<T>(object target, DataComponent data) where T : DataComponent => ((IPersistentBehaviourBase<T>)target).Save((T)data);

    private static void LoadData<T>(object target, DataComponent data) where T : DataComponent
    {
        if (target is IPersistentBehaviour<T> behaviour)
            behaviour.Load((T)data);
    }

    private static void LateLoadData<T>(object target, DataComponent data) where T : DataComponent
    {
        if (target is IPersistentBehaviourLateLoad<T> behaviour)
            behaviour.LateLoad((T)data);
    }
}
