/*
 * Keeps the drillship screen's drill health readout and damage markers in step with the
 * drillship's health events. SetDrillship runs on enable, on disable and on segment changes. It
 * moves the subscription from the old drillship's HealthChangedEvent to the new one's, then draws
 * the drill health once from the first wagon. OnHealthChanged flags the mini segment of a damaged
 * exterior module, and redraws the drill when the sender is a DrillHealth. UpdateDrillHealth sets
 * sprites, text and colors, then refreshes the front mini segment's highlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DrillshipScreenHealthUi : MonoBehaviour
{
    [NotNull, SerializeField] private DrillshipScreenUi m_ui;
    [NotNull, SerializeField] private DrillshipScreenMiniUi m_miniUi;
    [NotNull, SerializeField] private Image m_miniImage;
    [NotNull, SerializeField] private Image m_miniImageHighlight;
    [NotNull, SerializeField] private Image m_drillImage;
    [NotNull, SerializeField] private GameObject m_damageIndicator;
    [NotNull, SerializeField] private Sprite m_miniDamaged;
    [NotNull, SerializeField] private Sprite m_miniDamagedHighlight;
    [NotNull, SerializeField] private Sprite m_drillDamaged;
    [NotNull, SerializeField] private TextMeshProUGUI m_drillHealthText;
    [NotNull, SerializeField] private string m_format = "{0}%";
    [SerializeField] private Color m_drilDamageColor = Color.red;
    
    [SerializeField] private Color m_redTextColorVariant = new Color32(196, 0, 0, 255);
    [SerializeField] private Color m_orangeColorVariant = new Color32(240, 84, 0, 255);
    [SerializeField] private float m_redTextThreshold = 0.5f;

    private TrainWagons m_wagons;
    private EventInstance<HealthChangedEvent> m_healthEvent;
    private EventHandler<HealthChangedEvent> m_healthChanged;

    public DrillshipScreenHealthUi() {
        // The delegate is built once, so the same instance is passed to both Subscribe and
        // Unsubscribe.
        m_healthChanged = OnHealthChanged;
    }

    private void OnEnable() {
        SetDrillship(m_ui.Drillship);
    }
    
    private void OnDisable() {
        SetDrillship(null);
    }

    public void SetActiveSegment(int activeSegmentIndex) {
        // The index is unused; re-reading m_ui.Drillship picks up a drillship change, and an
        // unchanged drillship does nothing because of the guard in SetDrillship.
        SetDrillship(m_ui.Drillship);
    }
    
    private void SetDrillship(TrainWagons newWagons) {
        if (m_wagons != newWagons) {
            if (m_wagons != null) {
                // m_healthEvent still holds the old drillship's event here, so it must be
                // unsubscribed before it is overwritten below.
                m_healthEvent.Unsubscribe(m_healthChanged);
            }

            m_wagons = newWagons;
            if (m_wagons != null) {
                m_healthEvent = m_wagons.Core.Upgrades.Events.GetEvent<HealthChangedEvent>();
                m_healthEvent.Subscribe(m_healthChanged);

                if (m_wagons.WagonCount > 0) {
                    if (m_wagons[0].Wagon is WagonFirst wagonFirst) {
                        UpdateDrillHealth(wagonFirst.Drill);
                    }
                }
            }
        }
    }
    
    private void OnHealthChanged(HealthChangedEvent obj) {
        if (obj.Sender.gameObject.TryGetComponent(out GridModule module) && !module.IsInteriorModule) {
            // The segment is found from the module's container, and TryGetElement decides whether
            // a mini element exists for it.
            var segmentIndex = m_wagons.FindSegmentIndex(module.Container);
            if (m_miniUi.TryGetElement(segmentIndex, out var miniElement)) {
                miniElement.SetDamageHighlight();
            }
        }

        if (obj.Sender is DrillHealth drillHealth) {
            UpdateDrillHealth(drillHealth);    
        }
    }

    private void UpdateDrillHealth(DrillHealth drill) {

        var hasIssue = !drill.IsFunctional;

        m_miniImage.overrideSprite = hasIssue ? m_miniDamaged : null;
        m_miniImageHighlight.overrideSprite = hasIssue ? m_miniDamagedHighlight : null;
        m_drillImage.overrideSprite = hasIssue ? m_drillDamaged : null;
        m_drillImage.color = hasIssue ? m_drilDamageColor : Color.white;
        
        // Level is scaled by 100 and truncated, so 0.734 becomes 73, shown as "73%" with the
        // default format.
        m_drillHealthText.SetTextFormat(m_format, (int) (drill.Level * 100));
        // Green above FixThreshold, else orange above m_redTextThreshold (0.5 by default), else
        // red. Both tests are strict, so with a FixThreshold of 0.8 a level of exactly 0.8 is
        // orange and exactly 0.5 is red.
        m_drillHealthText.color = drill.Level > drill.FixThreshold ? Color.green : 
            drill.Level > m_redTextThreshold ? m_orangeColorVariant : m_redTextColorVariant;
        // The indicator shows for any level below full, even while the drill is still functional.
        m_damageIndicator.SetActive(drill.Level < 1);
        
        // Update main highlight if needed
        if (m_miniUi.TryGetElement(0, out var miniFront)) {
            miniFront.UpdateHighlight();
        }
    }
}
