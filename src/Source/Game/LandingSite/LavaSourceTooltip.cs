/*
 * Gives tooltip text for lava sources. It returns the active description when the island's current
 * lava source state shares any flag with m_activeInStates, and the destroyed description
 * otherwise. Both strings are localized in Awake through the ILocalizable callback.
 */
using UnityEngine;

public class LavaSourceTooltip : MonoBehaviour, ILocalizable
{
    [SerializeField, LocalizedStringFormat]
    LocalizedString m_sourceActiveDescription = LocalizedString.Empty;

    [SerializeField, LocalizedStringFormat]
    LocalizedString m_sourceDestroyedDescription = LocalizedString.Empty;

    [SerializeField]
    [Tooltip("States in which the active description is shown.")]
    LavaSourceActivation.States m_activeInStates = LavaSourceActivation.States.Default;

    void Awake()
    {
        LocalizationManager.Localize(this);
    }

    public string GetTooltip()
    {
        // A bitwise overlap test, so one shared flag is enough. Island.Current is dereferenced, so
        // a current island is required.
        if ((LavaSourceActivation.GetCurrentState(Island.Current.LavaSources) & m_activeInStates) != 0)
        {
            return m_sourceActiveDescription.Text;
        }

        return m_sourceDestroyedDescription.Text;
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_sourceActiveDescription);
        handler.Process(ref m_sourceDestroyedDescription);
    }
}
