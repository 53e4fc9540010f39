using System.Linq;
using UnityEngine;

/// <summary>
/// Simple enabler and disabler of components on/from an <see cref="GameObject"/> based on <see cref="TeamId"/>.
/// </summary>
public class TeamSwitch : MonoBehaviour, ITeamChangeNotify
{
    #region Fields

    [NotNull]
    [SerializeField]
    private Team m_team;

    /// <summary>
    /// Team id to match with our <see cref="Team"/> script to enable all objects added to <see cref="m_enabledObjects"/> array.
    /// When <see cref="TeamId"/>s are not equal the objects will be disabled.
    /// </summary>
    [SerializeField]
    [Tooltip("Team which makes components enabled")]
    private TeamId m_teamId;

    /// <summary>
    /// Collection of objects holding targeting scripts which are enabled if the <see cref="Team.TeamId"/> 
    /// of our <see cref="Team"/> script matches <see cref="m_teamId"/>.
    /// </summary>
    [NotNull]
    [SerializeField]    
    private Object[] m_enabledObjects = EmptyArray<Object>.Value;

    /// <summary>
    /// Collection of objects holding targeting scripts which are disabled if the <see cref="Team.TeamId"/> 
    /// of our <see cref="Team"/> script matches <see cref="m_teamId"/>.
    /// </summary>
    [NotNull]
    [SerializeField]
    private Object[] m_disabledObjects = EmptyArray<Object>.Value;

    #endregion

    // Unity's Behaviour's OnEnable is called when the component is attached to enabled GameObject.
    // Our Behaviour's OnEnable will react to its enablery and it will be disregarded if the component is attached to disabled GameObject.
    private void OnEnable()
    {
        OnTeamChanged();
    }

    /// <inheritdoc />
    public void OnTeamChanged()
    {
        SetState(m_team.TeamId == m_teamId);
    }

    private void SetState(bool enabled)
    {
        Extensions.SetActive(m_enabledObjects, enabled);
        Extensions.SetActive(m_disabledObjects, !enabled);
    }

    #region Editor validations and utilities

    [Button(onPlayMode: true)]
    protected void SetEnabled()
    {
        SetState(true);
    }

    [Button(onPlayMode: true)]
    protected void SetDisabled()
    {
        SetState(false);
    }

    #endregion

    [Validate("Objects can be only: GameObject, Behaviour, Renderer or Collider")]
    private bool HasValidType => m_enabledObjects.Union(m_disabledObjects).All(s => 
        s.TryCast<Object, GameObject>(out _) || s.TryCast<Object, Behaviour>(out _) || s.TryCast<Object, Renderer>(out _) || s.TryCast<Object, Collider>(out _));
}
