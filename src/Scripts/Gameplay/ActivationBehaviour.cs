using System;
using UnityEngine;

/// <summary>
/// Base class for activator which enables or disables targets based on condition.
/// </summary>
public abstract class ActivationBehaviour : MonoBehaviour
{
  [SerializeField]
  [NotNull]
  [Tooltip("Objects which get active when condition is met.")]
  private UnityEngine.Object[] m_active = EmptyArray<UnityEngine.Object>.Value;

  [SerializeField]
  [NotNull]
  [Tooltip("Objects which are inactive when condition is met.")]
  private UnityEngine.Object[] m_inactive = EmptyArray<UnityEngine.Object>.Value;

  /// <summary>
  /// Gets enumerable of <see cref="UnityEngine.Object"/> which are active when condition is met.
  /// </summary>
  public ArrayReader<UnityEngine.Object> Active => m_active;

  /// <summary>
  /// Gets enumerable of <see cref="UnityEngine.Object"/> which are inactive when condition is met.
  /// </summary>
  public ArrayReader<UnityEngine.Object> Inactive => m_inactive;

  /// <summary>
  /// Replaces the original object with a replacement.
  /// </summary>
  public void Replace(UnityEngine.Object original, UnityEngine.Object replacement)
  {
    for (int i = m_active.Length - 1; i >= 0; --i)
    {
      if (m_active[i] == original)
      {
        m_active[i] = replacement;
      }
    }

    for (int i = m_inactive.Length - 1; i >= 0; --i)
    {
      if (m_inactive[i] == original)
      {
        m_inactive[i] = replacement;
      }
    }
  }

  /// <summary>
  /// Updates state of the activator.
  /// </summary>
  /// <param name="isConditionMet">Whether to enable active or inactive targets.</param>
  protected virtual void UpdateState(bool isConditionMet)
  {
    UnityEngine.Extensions.SetActive(m_active, isConditionMet);
    UnityEngine.Extensions.SetActive(m_inactive, !isConditionMet);
  }
}
