/*
 * Binds six sliders to the cog group-size and respawn fields of GameSettings. LoadSettings copies
 * settings into the sliders, and SaveSettings copies slider values back. ResetSettings restores
 * the values the sliders showed when this component was last enabled. Because that snapshot is
 * taken in OnEnable, calling LoadSettings while the component stays enabled does not change what a
 * reset returns to.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AdvancedCogSettings : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    private Slider m_attackGroupSize;
    [SerializeField]
    [NotNull]
    private Slider m_defenseGroupSize;
    /// <summary>
    /// FormerlySerializedAs keeps references saved under the old field name, so existing scene or
    /// prefab assignments survive the rename.
    /// </summary>
    [SerializeField]
    [NotNull]
    [FormerlySerializedAs("m_landmarkGroupSize")]
    private Slider m_workGroupSize;
    [SerializeField]
    [NotNull]
    private Slider m_cogRespawnRate;
    [SerializeField]
    [NotNull]
    private Slider m_cogAmountPerPlayer;
    [SerializeField]
    [NotNull]
    private Slider m_cogRespawnRatePerPlayer;

    private float m_attackGroupSizeInitial;
    private float m_defenseGroupSizeInitial;
    private float m_workGroupSizeInitial;
    private float m_cogRespawnRateInitial;
    private float m_cogAmountPerPlayerInitial;
    private float m_cogRespawnRatePerPlayerInitial;

    /// <summary>
    /// Replaces the reset baseline on every enable with whatever the sliders show at that moment.
    /// </summary>
    private void OnEnable()
    {
        m_attackGroupSizeInitial = m_attackGroupSize.value;
        m_defenseGroupSizeInitial = m_defenseGroupSize.value;
        m_workGroupSizeInitial = m_workGroupSize.value;
        m_cogRespawnRateInitial = m_cogRespawnRate.value;
        m_cogAmountPerPlayerInitial = m_cogAmountPerPlayer.value;
        m_cogRespawnRatePerPlayerInitial = m_cogRespawnRatePerPlayer.value;
    }

    public void LoadSettings(GameSettings settings)
    {
        m_attackGroupSize.value = settings.AttackGroupSize;
        m_defenseGroupSize.value = settings.DefenseGroupSize;
        m_workGroupSize.value = settings.WorkGroupSize;
        m_cogRespawnRate.value = settings.EnemyRespawnRate;
        // Slider and setting names differ: cog amount per player maps to GroupSizePerExtraPlayer,
        // and cog respawn rate per player maps to RespawnRatePerExtraPlayer.
        m_cogAmountPerPlayer.value = settings.GroupSizePerExtraPlayer;
        m_cogRespawnRatePerPlayer.value = settings.RespawnRatePerExtraPlayer;
    }
    public void SaveSettings(GameSettings settings)
    {
        settings.AttackGroupSize = m_attackGroupSize.value;
        settings.DefenseGroupSize = m_defenseGroupSize.value;
        settings.WorkGroupSize = m_workGroupSize.value;
        settings.EnemyRespawnRate = m_cogRespawnRate.value;
        settings.GroupSizePerExtraPlayer = m_cogAmountPerPlayer.value;
        settings.RespawnRatePerExtraPlayer = m_cogRespawnRatePerPlayer.value;
    }

    public void ResetSettings()
    {
        m_attackGroupSize.value = m_attackGroupSizeInitial;
        m_defenseGroupSize.value = m_defenseGroupSizeInitial;
        m_workGroupSize.value = m_workGroupSizeInitial;
        m_cogRespawnRate.value = m_cogRespawnRateInitial;
        m_cogAmountPerPlayer.value = m_cogAmountPerPlayerInitial;
        m_cogRespawnRatePerPlayer.value = m_cogRespawnRatePerPlayerInitial;
    }
}
