/*
 * Network-spawns grid modules. The server writes an asset id, the container's network id and a
 * 16-bit packed placement, and the client handler registered for message 52 turns that back into a
 * module object under the matching container. PrepareSpawner fills m_assetId before any spawn data
 * is written, and gives default modules NetworkAssetId.Zero instead of a cached prefab id. On the
 * client, an empty asset id yields a null prefab, which means the disabled default module at the
 * sent placement is reused. Despawning hides default modules and destroys every other one.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;
using UnityEngine.Networking;

public class GridModuleSync : NetworkSpawnerSimple
{
    [SerializeField, NotNull] private GridModule m_module = null;

    private NetworkAssetId m_assetId;

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Links message type 52, the same value NetMsgType returns, to OnSpawn so clients can
        // build modules from this component's spawn data.
        Register(52, OnSpawn);
    }

    // For visibility filtering based on sync band visibility culling
    [Display(16)]
    public int SyncBand
    {
        // Interior modules use band 2 and all others band 1; OnCheckObserver passes this band to
        // the container's visibility test.
        get { return m_module.IsInteriorModule ? 2 : 1; }
    }

    public override short NetMsgType
    {
        get { return 52; }
    }

    protected override void Reset()
    {
        base.Reset();
        // Fills m_module from a GridModule on the same object when the component is reset in the
        // editor.
        TryGetComponent(out m_module);
    }

    protected override bool PrepareSpawner()
    {
        if (m_module.IsDefaultModule)
        {
            m_assetId = NetworkAssetId.Zero;
            return true;
        }

        // Looks up the prefab's network asset id. On failure the log names the item, or the object
        // name when Item is null, plus the variant key, and returning false disables spawning.
        bool foundPrefab = RuntimeAssetCache<NetworkResources>.Instance.GridModules.TryGet(m_module, out m_assetId);
        if (!foundPrefab)
        {
            string moduleName = m_module.Item != null ? m_module.Item.name : "<no item, " + m_module.gameObject.name + ">";
            Debug.LogError("Grid module " + moduleName + ":" + m_module.VariantKey + " not found in NetworkResources, spawn disabled " + gameObject.name, gameObject);
        }
        return foundPrefab;
    }

    public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
    {
        // A module without a container is visible to every connection. Otherwise visibility
        // follows the container's network parent for this module's sync band.
        return m_module.Container == null || m_module.Container.NetworkParent.IsVisible(conn, SyncBand);
    }

    protected override void OnDespawn()
    {
        // Default modules are only deactivated because the client spawn path finds them again by
        // placement instead of instantiating a prefab.
        if (m_module.IsDefaultModule)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private static GameObject OnSpawn(NetworkReader reader)
    {
        // Read module and container sent by server
        NetworkAssetId assetId = NetworkAssetIdSerialization.ReadAssetId(reader);
        NetworkInstanceId networkId = reader.ReadNetworkId();
        GridPlacement position = GridPlacement.Decompress(reader.ReadUInt16());

        // An empty asset id succeeds with a null prefab and takes the default-module branch. An
        // unknown id or a container not found locally makes the handler return null.
        if (TryGetPrefab(assetId, out GridModule prefab))
        {
            // Get container object
            NetworkIdentity containerIdentity = ClientScene.FindLocalObject(networkId);
            if (containerIdentity != null)
            {
                // Get grid container
                GridContainer container = containerIdentity.GetComponentInChildren<GridContainer>();
                if (prefab == null)
                {
                    // Default modules are disabled, we need to search for default module and return it
                    GridDefaultModules defaultModules = container.GetComponent<GridDefaultModules>();
                    foreach (GridModule module in defaultModules.DefaultModules)
                    {
                        // Matching compares the full placement, rotation included, rebuilt from
                        // each default module's transform.
                        if (new GridPlacement(module.transform) == position)
                        {
                            return module.gameObject;
                        }
                    }
                    Debug.LogError("Spawning default module, but no default module found");
                    return null;
                }
                else
                {
                    // Destroy current module and spawn new module
                    GridModule currentModule = container.GetModule(position);
                    if (currentModule != null)
                    {
                        // A module already at this placement with the same item and variant key is
                        // reused rather than replaced.
                        if (currentModule.Item == prefab.Item && currentModule.VariantKey == prefab.VariantKey)
                        {
                            return currentModule.gameObject;
                        }
                        else if (currentModule.IsDefaultModule)
                        {
                            // An occupying default module is hidden, not destroyed, so it stays
                            // available to the default-module lookup above.
                            currentModule.gameObject.SetActive(false);
                        }
                        else
                        {
                            currentModule.gameObject.DestroyAuto();
                        }
                    }
                    return GridModule.Spawn(prefab, container.transform, position).gameObject;
                }
            }
        }
        return null;
    }

    private static bool TryGetPrefab(NetworkAssetId assetId, out GridModule prefab)
    {
        if (assetId.IsEmpty)
        {
            prefab = null;
            return true;
        }
        return RuntimeAssetCache<NetworkResources>.Instance.GridModules.TryGet(assetId, out prefab);
    }

    protected override bool WriteSpawnData(NetworkWriter writer)
    {
        // Send prefab id, container network id and transform to client
        NetworkAssetIdSerialization.Write(writer, m_assetId);
        // Requires m_module.Container to be set; the client resolves this id with
        // ClientScene.FindLocalObject to find the container.
        NetworkExtensions.WriteNetworkId(writer, m_module.Container.NetworkParent.netId);
        // The placement goes through GridPlacement.Compress, whose bit widths allow X and Y from 0
        // to 15, Z from 0 to 63 and rotation from 0 to 3.
        writer.WriteUInt16(GridPlacement.Compress(new GridPlacement(m_module.transform)));
        return true;
    }
}

}
