/*
 * Handles a help request in a fixed order. An open help window or tutorial screen is closed first.
 * Otherwise pending tutorials are shown. Failing that, a raycast from the first active camera
 * looks for an IHelpProvider and help toggles to its command. If nothing is found, the general
 * help page opens.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;

public class ContextualHelp : MonoBehaviour
{
    [SerializeField, NotNull]
    [Tooltip("Cameras for raycast, first active camera in list is used")]
    private Camera[] m_cameras = EmptyArray<Camera>.Value;

    public void Open()
    {
        if (UiScreenManager<GameWindowManager>.Instance.Close(GameWindows.Help))
        {
            return;
        }

        if (TutorialScreenDirector.CloseTutorialScreen())
        {
            return;
        }
        else if (TutorialScreenDirector.HasTutorialsToShow())
        {
            TutorialScreenDirector.OpenTutorialScreen();
        }
        else if (TryGetActiveCamera(out Camera camera) && Help.Raycast(camera.transform, out IHelpProvider help))
        {
            ArchiveHelp.Toggle(help.HelpCommand);
        }
        else
        {
            ArchiveHelp.Toggle(string.Empty);
        }
    }

    private bool TryGetActiveCamera(out Camera camera)
    {
        foreach (Camera c in m_cameras)
        {
            // The first camera in array order that is active and enabled is used, so the listed
            // order sets priority.
            if (c.isActiveAndEnabled)
            {
                camera = c;
                return true;
            }
        }
        camera = null;
        return false;
    }
}

}
