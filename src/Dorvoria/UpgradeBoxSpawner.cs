/*
 * Keeps one upgrade box per enabled object: enabling spawns it under the module's container, and
 * disabling packs it away. After a save loads, a box for an upgrade in progress is spawned already
 * deployed. Each box is linked to this Upgradable so it can show its progress.
 */
using UnityEngine;

[ValidateComponent(typeof(GridModule))]
[ValidateComponent(typeof(Upgradable))]
public class UpgradeBoxSpawner : MonoBehaviour, IPersistentBehaviourPostLoad
{
    [NotNull, SerializeField] private UpgradeBox m_upgradeBoxPrefab;
    [NotNull, SerializeField] private GridModule m_module;
    [NotNull, SerializeField] private Upgradable m_upgradable;
    [SerializeField] private Vector3 m_spawnPosition = Vector3.zero;
    [SerializeField] private Vector3 m_spawnRotation = Vector3.zero;
    [SerializeField] private Vector3 m_spawnScale = Vector3.one;

    private UpgradeBox m_boxInstance;

    /// <summary>
    /// When the component is added in the editor, this fills both references from the same object.
    /// </summary>
    private void Reset()
    {
        gameObject.TryGetComponent(out m_module);
        gameObject.TryGetComponent(out m_upgradable);
    }

    private void OnEnable()
    {
        SpawnBox();
    }

    private void OnDisable()
    {
        if (m_boxInstance != null)
        {
            m_boxInstance.Pack();
            // Clearing the reference lets the next enable spawn a fresh box while the old one
            // packs and despawns.
            m_boxInstance = null;
        }
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        if (m_upgradable.IsUpgrading)
        {
            SpawnBox();
            // SpawnBox either creates the box or keeps the one from OnEnable, so m_boxInstance is
            // set here.
            m_boxInstance.SpawnDeployed();
        }
    }

    private void SpawnBox()
    {
        if (m_boxInstance != null)
        {
            // The guard stops a second box from appearing when OnEnable and PostLoad both run.
            return;
        }
        transform.GetPositionAndRotation(out Vector3 position, out Quaternion rotation);
        m_boxInstance = Instantiate(m_upgradeBoxPrefab, position, rotation,
            m_module.Container.transform);
        m_boxInstance.transform.localScale = m_spawnScale;
        // Rotate and Translate work in the box's local space, so the offset moves along the
        // already rotated axes.
        m_boxInstance.transform.Rotate(m_spawnRotation);
        m_boxInstance.transform.Translate(m_spawnPosition);
        m_boxInstance.Upgradable = m_upgradable;
    }
}
