/*
 * Reports a UI state tag to the local player's PlayerUiState while this object is enabled,
 * activating it in OnEnable and deactivating it in OnDisable.
 */
using UnityEngine;
using UnityEngine.Serialization;

internal class UiStateModifier : MonoBehaviour
{
    [NotNull, SerializeField, FormerlySerializedAs("m_screenTag")]
    [Tooltip("The tag that defines the UI screen that this state modifier belongs to")]
    private TagDefinition m_stateTag;

    private PlayerUiState m_cachedState;

    private void OnEnable()
    {
        if(Player.Local.TryCacheComponentSafe(ref m_cachedState))
            m_cachedState.StateActivated(m_stateTag);
    }

    private void OnDisable()
    {
        // Uses the cached component, so deactivation is sent only if a lookup has succeeded at
        // some point.
        if(m_cachedState != null)
            m_cachedState.StateDeactivated(m_stateTag);
    }
}
