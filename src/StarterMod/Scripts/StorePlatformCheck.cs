/*
 * On Start, invokes one of four inspector events chosen by the current store and whether that
 * store's API is initialized.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class StorePlatformCheck : MonoBehaviour {
    [SerializeField]
    private UnityEvent m_steamActive;
    [SerializeField]
    [FormerlySerializedAs( "m_steamInactive" )]
    private UnityEvent m_steamMissing;
    [SerializeField]
    private UnityEvent m_discordActive;
    [SerializeField]
    private UnityEvent m_discordMissing;

    private void Start() {
        UnityEvent unityEvent = GetEvent();
        // A null event is skipped.
        unityEvent?.Invoke();
    }

    private UnityEvent GetEvent() {
        switch ( StorePlatform.Current ) {
            case StorePlatform.Kind.Steam:
            // Any Kind value not listed falls back to the Steam checks.
            default:
                if ( Steam.IsInitialized ) {
                    return m_steamActive;
                }

                return m_steamMissing;
            case StorePlatform.Kind.Discord:
                if ( DiscordAPI.IsInitialized ) {
                    return m_discordActive;
                }

                return m_discordMissing;
        }
    }
}
