/*
 * Shows or hides m_target once, on Awake, depending on whether the game runs in the editor or in a
 * build.
 */
using UnityEngine;

public class PreRelease : MonoBehaviour
{
    #region Fields
    [NotNull, SerializeField]
    private GameObject m_target;
    [SerializeField, Tooltip("Show target in editor")]
    private bool m_editor;
    [SerializeField, Tooltip("Show target in prerelease build / final build")]
    private bool m_preReleaseBuild = true;
    #endregion
    #region MonoBehaviour
    private void Awake()
    {
        // In the editor m_editor decides. In a build the target is active only when
        // m_preReleaseBuild is false, so with the default of true the target is hidden.
        m_target.SetActive(Application.isEditor ? m_editor : !m_preReleaseBuild);
    }
    #endregion
}
