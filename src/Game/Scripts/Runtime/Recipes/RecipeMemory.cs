/*
 * Keeps the set of recipes currently available: the default recipes plus every recipe group
 * unlocked by an item the player knows. The server rebuilds the set on enable and after loading.
 * On sync it sends each known item that has unlock groups, ended by a null item, and clients
 * rebuild from the defaults with those items. A newly learned item unlocks at once and is
 * forwarded by RPC, so clients raise GroupUnlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class RecipeMemory : NetworkBehaviour, IPersistentBehaviourPostLoad
{
    [NotNull]
    [SerializeField]
    private ItemMemory m_itemMemory;

    private HashSet<Recipe> m_availableRecipes = new HashSet<Recipe>(256);
    
    public static RecipeMemory Instance => TrackingHandler<RecipeMemory>.Instance;
    public HashSetReader<Recipe> AvailableRecipes => m_availableRecipes;

    private static readonly RpcCall<RecipeMemory, ItemDefinition> m_unlockRpc = new RpcCall<RecipeMemory, ItemDefinition>((comp, data) => comp.RpcUnlock(data), true);
    
    public static event Action<RecipeMemory, RecipeUnlockGroup> GroupUnlocked;

    private void OnEnable()
    {
        TrackingHandler<RecipeMemory>.AddInstance(this);
        m_itemMemory.ItemAdded += OnItemAdded;
        
        if (NetworkServer.active)
        {
            RebuildAvailableRecipes();
            SetDirtyBit(uint.MaxValue);
        }
    }

    private void OnDisable()
    {
        m_itemMemory.ItemAdded -= OnItemAdded;
        TrackingHandler<RecipeMemory>.RemoveInstance(this);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Items with no unlock groups are skipped; the trailing null item ends the list, which
        // OnDeserialize reads until Deserialize returns false.
        MultiDictionary<ItemDefinition, RecipeUnlockGroup>.ValueList recipes = default;
        
        foreach (var item in m_itemMemory.KnownItems)
        {
            if (RuntimeAssetCache<GameResourcesRecipes>.Instance.UnlockLookup.TryGetValues(item, ref recipes))
            {
                RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, item);
            }
        }

        RuntimeAssetCache<NetworkResources>.Instance.Items.Serialize(writer, null);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Start from scratch, processing even true initial state
        LoadDefaultRecipes();

        // Events are not raised during sync, so only unlocks delivered by RPC notify listeners.
        while (RuntimeAssetCache<NetworkResources>.Instance.Items.Deserialize(reader, out var item))
        {
            Unlock(item, raiseEvents: false);
        }
    }

    public bool IsAvailable(Recipe recipe)
    {
        return m_availableRecipes.Contains(recipe);
    }
    
    private void OnItemAdded(ItemDefinition item)
    {
        // The RPC goes out whenever the item has unlock groups, even if their recipes were already
        // available.
        if (Unlock(item))
        {
            m_unlockRpc.CallRpc(this, item);
        }
    }

    private bool RpcUnlock(ItemDefinition item)
    {
        return Unlock(item);
    }
    
    /// <summary>
    /// Rebuilding from the defaults each time drops recipes from items that are no longer known.
    /// </summary>
    private void RebuildAvailableRecipes()
    {
        LoadDefaultRecipes();
        
        foreach (var item in m_itemMemory.KnownItems)
        {
            Unlock(item, raiseEvents:false);
        }
    }

    private void LoadDefaultRecipes()
    {
        m_availableRecipes.Clear();
        foreach (var recipe in RuntimeAssetCache<GameResourcesRecipes>.Instance.DefaultRecipes)
        {
            m_availableRecipes.Add(recipe);
        }
    }
    
    private bool Unlock(ItemDefinition item, bool raiseEvents = true)
    {
        MultiDictionary<ItemDefinition, RecipeUnlockGroup>.ValueList recipes = default;
        
        if (RuntimeAssetCache<GameResourcesRecipes>.Instance.UnlockLookup.TryGetValues(item, ref recipes))
        {
            // With events off the handler is null, so groups are added silently.
            var handler = raiseEvents ? GroupUnlocked : null;
            
            foreach (var unlockGroup in recipes)
            {
                foreach (var recipe in unlockGroup.Recipes)
                {
                    m_availableRecipes.Add(recipe);
                }
                handler?.Invoke(this, unlockGroup);
            }

            // True means the item is in the unlock lookup, not that a new recipe was added.
            return true;
        }

        return false;
    }

    void IPersistentBehaviourPostLoad.PostLoad() => RebuildAvailableRecipes();
}
