/*
 * Narrows the non-generic DetailsUi to type T: TryUpdateUi forwards a component to the typed
 * UpdateUi only when it is a T.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public abstract class DetailsUi<T> : DetailsUi
    where T : class
{
    public override Type TargetType => typeof(T);

    public override bool TryUpdateUi(Component target, ToolInput input)
    {
        if (target is T targetT) {
            UpdateUi(targetT, input);
            return true;
        }

        // False means the target is not a T, so no update happened.
        return false;
    }

    protected abstract void UpdateUi(T target, ToolInput input);
}
