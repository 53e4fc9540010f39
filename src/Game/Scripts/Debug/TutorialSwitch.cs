/*
 * Shows one set of scene objects and hides another, depending on whether the current game settings
 * have tutorial mode on. It re-applies this on every settings change while the component is
 * enabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class TutorialSwitch : MonoBehaviour
{
    [SerializeField, NotNull] private GameObject[] m_tutorialObjects;
    [SerializeField, NotNull] private GameObject[] m_nonTutorialObjects;

    /// <summary>
    /// Editor validation rule: no toggled object in either array may carry a NetworkIdentity
    /// component.
    /// </summary>
    [Validate("Toggles objects cannot have network identity")]
    private bool ObjectsHaveNoNetworkIdentity => m_tutorialObjects
        .Union(m_nonTutorialObjects)
        .All(s => !s.TryGetComponent(out NetworkIdentity _));

    private void OnEnable()
    {
        // Applied once on enable so the objects match the settings before any Changed notification
        // arrives.
        Refresh();
        GameSettings.Changed += Refresh;
    }

    private void OnDisable()
    {
        GameSettings.Changed -= Refresh;
    }

    private void Refresh()
    {
        foreach (GameObject s in m_tutorialObjects)
        {
            s.SetActive(GameSettings.Current.Tutorial);
        }

        foreach (GameObject s in m_nonTutorialObjects)
        {
            s.SetActive(!GameSettings.Current.Tutorial);
        }
    }
}
