/*
 * Mirrors the local player's state onto toolbar toggles every frame: the flashlight toggle shows
 * whether it is lit, the drillship-call toggle shows a call in progress, and both the call and
 * periscope toggles only appear when the player's crew member has a primary drillship.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraToolbarBehaviour : MonoBehaviour
{
    [SerializeField, NotNull]
    private Toggle m_flashlight;
    [SerializeField, NotNull]
    private Toggle m_callDrillship;
    [SerializeField, NotNull]
    private Toggle m_periscope;

    private Flashlight m_playerFlashlight;
    private CallDrillshipBehaviour m_playerCallBehaviour;
    private TrainCrewMember m_crewMember;

    private void Update()
    {
        // Each component lookup is cached in its field, and a failed lookup counts as off.
        m_flashlight.isOn = Player.Local.TryCacheComponentSafe(ref m_playerFlashlight) && m_playerFlashlight.IsOn;

        bool hasLocalDrillship = Player.Local.TryCacheComponentSafe(ref m_crewMember) && m_crewMember.PrimaryDrillship != null;
        m_callDrillship.gameObject.SetActive(hasLocalDrillship);
        m_callDrillship.isOn = Player.Local.TryCacheComponentSafe(ref m_playerCallBehaviour) && m_playerCallBehaviour.Progress > 0;
        m_periscope.gameObject.SetActive(hasLocalDrillship);
    }
}
