using UnityEngine;

/// <summary>
/// A component that can forbid removing (picking up, deconstructing) its object; gives the notification to show when it does.
/// </summary>
public interface IRemoveCondition
{
    bool Evaluate(GameObject player, out string errorNotificationId);
}
