/*
 * Mirrors a turret drone module's preload settings into the UI each frame: the slider value, which
 * label is shown, and one ammo slot per ammunition type showing the amount that will be preloaded.
 * The slider calls back into the module through SetStackCount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DroneWeaponSettingsUi : MonoBehaviour
{
    [SerializeField, NotNull] private UiContext m_context;
    [SerializeField, NotNull] private Slider m_stacksSlider;
    [SerializeField, NotNull] private TextMeshProUGUI m_stacksText;
    [SerializeField, NotNull] private TextMeshProUGUI m_defaultText;
    [SerializeField] private ItemCollection<InventorySlotUiData> m_ammo;

    private HelperTurretDroneModule m_module;

    private void Update()
    {
        if (m_context.Context.TryCacheComponentSafe<HelperTurretDroneModule>(ref m_module))
        {
            m_stacksSlider.value = m_module.PreloadStackCountOverride;

            // A positive override shows the stack text, and zero or less shows the default text.
            // Exactly one of the two is active.
            m_stacksText.gameObject.SetActive(m_module.PreloadStackCountOverride > 0);
            m_defaultText.gameObject.SetActive(m_module.PreloadStackCountOverride <= 0);

            HelperTurretDrone prefab = m_module.RequestedDronePrefab;
            int ammoAmount = m_module.GetPreloadAmmoAmount(prefab);
            // With no override, the reloader's capacity is added. For example, a preload of 40
            // with a capacity of 20 displays 60.
            if (m_module.PreloadStackCountOverride <= 0)
            {
                ammoAmount += prefab.Reloader.AmmoCapacity;
            }
            using (var token = m_ammo.Clear())
            {
                // Ammunition types are listed in reverse order, and each one shows the same
                // amount.
                foreach (var ammoDefinition in prefab.Reloader.Ammunition.Reverse())
                {
                    var slotData = new InventorySlotUiData(null, 0, new InventoryItem(ammoDefinition, ammoAmount));
                    m_ammo.Add(slotData);
                }
            }
        }
    }

    public void SetStackCount(float count)
    {
        // Ignored until Update has cached a module. The slider's float is rounded to the nearest
        // whole stack count.
        if (m_module != null)
        {
            m_module.SetPreloadStackCount(Mathf.RoundToInt(count));
        }
    }
}
