/*
 * When enabled on an active server, runs its help command, a page id or "Page#Section", through
 * Help.RunCommandServer.
 */
using Unity.Mathematics;
using UnityEngine;
using Rock.Unity;
using UnityEngine.Networking;

public class HelpTrigger : MonoBehaviour
{
    [NotNull][SerializeField][Tooltip("Id of page to enable, to enable section use Page#Section")] private string m_helpCommand = default;

    private void OnEnable()
    {
        if (NetworkServer.active)
        {
            Help.RunCommandServer(m_helpCommand);
        }
    }
}
