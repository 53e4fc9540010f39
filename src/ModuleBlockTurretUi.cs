/*
 * Shows a turret module's status. Turrets with a NetworkSettingLevel show the power-level menu and
 * a Low, Medium or High label for ActiveLevel 0, 1 or 2; others show an ammo count made of cargo
 * stock plus the amount loaded. Each frame the ammo icon follows the loaded ammo item, and two
 * images are tinted: yellow while the turret has a target, red while it is out of ammo. OnDisable
 * hides the menu and all texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ModuleBlockTurretUi : ModuleBlockUi
{
    [SerializeField, NotNull]
    private GameObject m_menu;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_turretText;
    [SerializeField, NotNull]
    private Image m_turretFieldTwoIcon;
    [SerializeField, NotNull]
    private Image m_moduleOnTargetImage;
    [SerializeField, NotNull]
    private Image m_noAmmoImage;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_turretTextLow;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_turretTextMedium;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_turretTextHigh;

    private DrillshipTurretView m_view;
    private NetworkSettingLevel m_teslaLevel;

    public override System.Type RequiredViewComponent => typeof(DrillshipTurretView);

    private void OnEnable()
    {
        m_view = (DrillshipTurretView)Module;
        m_teslaLevel = m_view.SettingLevel;

        if (m_teslaLevel != null)
        {
            m_menu.SetActive(true);
            m_turretText.gameObject.SetActive(false);
        }
        else
        {
            m_turretText.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        m_view = null;
        m_menu.SetActive(false);
        m_turretText.gameObject.SetActive(false);
        m_turretTextLow.gameObject.SetActive(false);
        m_turretTextMedium.gameObject.SetActive(false);
        m_turretTextHigh.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Icon and counts update only while ammo is loaded; the tint below runs either way.
        if (m_view.Turret.Weapon.Reloader.LoadedAmmoItem != null)
        {
            if (m_view.SettingLevel != null)
            {
                UpdatePowerLevelText();
                m_turretFieldTwoIcon.sprite = m_view.Turret.Weapon.Reloader.LoadedAmmoItem.Icon;
            }
            else
            {
                m_turretFieldTwoIcon.sprite = m_view.Turret.Weapon.Reloader.LoadedAmmoItem.Icon;
                // Total is ammo of the loaded type still in the defense system's cargo plus what
                // is in the weapon, so 20 in cargo and 5 loaded shows 25.
                m_turretText.SetTextValue(m_view.Turret.DefenseSystem.Cargo.GetAmount(m_view.Turret.Weapon.Reloader.LoadedAmmoItem) + m_view.Turret.Weapon.Reloader.LoadedAmmoAmount);
            }
        }
        UpdateIconColor(m_view.Turret.IsOutOfAmmo, m_view.Turret.HasTarget);
    }

    private void UpdatePowerLevelText()
    {
        m_turretTextLow.gameObject.SetActive(m_teslaLevel.ActiveLevel == 0);
        m_turretTextMedium.gameObject.SetActive(m_teslaLevel.ActiveLevel == 1);
        m_turretTextHigh.gameObject.SetActive(m_teslaLevel.ActiveLevel == 2);
    }

    private void UpdateIconColor(bool isAmmoDepleted, bool m_turretOnTarget)
    {
        m_moduleOnTargetImage.color = m_turretOnTarget ? Color.yellow : Color.white;
        m_noAmmoImage.color = isAmmoDepleted ? Color.red : Color.white;
    }

    public void SwitchPowerLevel()
    {
        // Power switching runs the view's first custom action on behalf of the local player.
        if (m_view.CustomAction != null)
            m_view.CustomAction.Actions[0].Use(Player.Local);
    }
}
