/*
 * Flips LocalizationManager.EnableDebug when this element is clicked while Ctrl and Alt, on either
 * side, are both held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Convenience debug mode.
/// </summary>
public class LanguageDebug : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                // Each qualifying click toggles the setting, so a second click turns it back off.
                LocalizationManager.EnableDebug = !LocalizationManager.EnableDebug;
            }
        }
    }
}
