/*
 * Switches a tool between first- and third-person presentation. On enable, and whenever the user's
 * IsFirstPerson flag differs from the cached value, it assigns the matching controller to the tool
 * animator, activates one object list and deactivates the other. The validation properties and the
 * FixOrder button keep Animator entries at the front of each list.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Switches state manager for weapon view, when view is changed for tool.
/// </summary>
public class ToolViewState : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Tool m_tool;

    [NotNull]
    [SerializeField]
    private Animator m_toolAnimator;

    /// <summary> First person objects </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("First person objects")]
    private Object[] m_firstPerson = EmptyArray<Object>.Value;

    /// <summary> Third person objects </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("Third person objects")]
    private Object[] m_thirdPerson = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField]
    private RuntimeAnimatorController m_firstPersonController;

    [NotNull]
    [SerializeField]
    private RuntimeAnimatorController m_thirdPersonController;

    /// <summary>
    /// Cached view, compared in every Update so the swap runs only when the user's view actually
    /// changes.
    /// </summary>
    private bool m_isFirstPerson;

    /// <summary>
    /// All animator components in this list must come before any other component.
    /// </summary>
    [Validate("Animator components must be first in the FirstPerson list")]
    protected bool ValidateFirstPerson => ValidateFirst<Animator>(m_firstPerson);

    /// <summary>
    /// All animator components in this list must come before any other component.
    /// </summary>
    [Validate("Animator components must be first in the ThirdPerson list")]
    protected bool ValidateThirdPerson => ValidateFirst<Animator>(m_thirdPerson);

    /// <summary>
    /// The setters copy the given items into a new array.
    /// </summary>
    public ArrayReader<Object> FirstPerson { get => m_firstPerson; set => m_firstPerson = value.ToArray(); }
    public ArrayReader<Object> ThirdPerson { get => m_thirdPerson; set => m_thirdPerson = value.ToArray(); }

    private void Reset()
    {
        m_tool = GetComponentInParent<Tool>();
    }

    private void OnEnable()
    {
        UpdateState();
    }

    private void Update()
    {
        if (m_isFirstPerson != m_tool.User.IsFirstPerson)
        {
            UpdateState();
        }
    }

    public void UpdateState()
    {
        m_isFirstPerson = m_tool.User.IsFirstPerson;

        m_toolAnimator.runtimeAnimatorController = m_isFirstPerson ? m_firstPersonController : m_thirdPersonController;

        UnityEngine.Extensions.SetActive(m_firstPerson, m_isFirstPerson);
        UnityEngine.Extensions.SetActive(m_thirdPerson, !m_isFirstPerson);
    }

    /// <summary>
    /// Passes while Animator entries form a prefix, skipping nulls: once any other object is seen,
    /// found stays false and any later Animator fails. Example: [Animator, Transform, Animator]
    /// returns false, and an empty list returns true.
    /// </summary>
    private static bool ValidateFirst<T>(ArrayReader<Object> list)
    {
        bool found = true;

        foreach (var item in list)
        {
            if (item == null)
                continue;

            bool isType = item.GetType().Is<T>();
            if (isType && !found)
                return false;

            found &= isType;
        }

        return true;
    }

    private static void FixOrder<T>(Object[] list)
    {
        // Counts the items already moved to index 0; each read index is shifted by this count.
        int offset = 0;

        for (int i = list.Length - 1; i >= 0; i--)
        {
            var item = list[i + offset];
            if (item != null && item.GetType().Is<T>())
            {
                list.Move(i + offset, 0);
                offset++;
            }
        }
    }

    [Button]
    protected void FixOrder()
    {
        EditorUtils.RecordUndo(this, nameof(FixOrder));
        FixOrder<Animator>(m_firstPerson);
        FixOrder<Animator>(m_thirdPerson);
        EditorUtils.SetDirty(this);
    }
}
