/*
 * Shows the local player logo texture, or a placeholder when the logo is the default, and shows an
 * error object when the logo bytes pass a size limit. A click reloads the logo and refreshes the
 * view. A double click, missing bytes or a held Shift also opens the logo's folder: on Windows
 * through Explorer, and elsewhere as a file URL.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Input = UnityEngine.Input;

/// <summary>
/// Displays the local logo preview in the main menu
/// </summary>
public class MainMenuLogoPreview : MonoBehaviour, IPointerClickHandler
{
    [NotNull, SerializeField]
    private RawImage m_preview;
    [NotNull, SerializeField]
    private GameObject m_tooLargeError;
    [NotNull, SerializeField]
    private GameObject m_noLogo;


    [Display(DisplayFlags.ShowInDebugger)]
    public NetworkHash128 Hash => LocalPlayerLogo.ContentHashNet;


    private void Awake()
    {
        Refresh();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        LocalPlayerLogo.Reload();
        Refresh();

        if (eventData.clickCount == 2 || LocalPlayerLogo.Bytes == null || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // Open explorer
                if (File.Exists(LocalPlayerLogo.Path))
                {
                    // Selects the logo file in Explorer; forward slashes become backslashes for
                    // the /select argument.
                    Process.Start("explorer.exe","/select," + LocalPlayerLogo.Path.Replace(@"/", @"\"));
                }
                else
                {
                    Process.Start("explorer.exe", Application.persistentDataPath.Replace(@"/", @"\"));
                }
            }
            else
            {
                // On other platforms the persistent data folder is opened as a file URL.
                Application.OpenURL("file://" + Application.persistentDataPath);
            }
        }
    }

    private void Refresh()
    {
        m_preview.texture = LocalPlayerLogo.Texture;
        // The preview and the placeholder are always set to opposite states.
        m_preview.gameObject.SetActive(!LocalPlayerLogo.IsDefault);
        m_noLogo.gameObject.SetActive(LocalPlayerLogo.IsDefault);
        // Shown only when logo bytes exist and are longer than 65520.
        m_tooLargeError.SetActive(LocalPlayerLogo.Bytes != null && LocalPlayerLogo.Bytes.Length > 65520);
    }
}
