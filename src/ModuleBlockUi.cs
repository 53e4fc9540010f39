/*
 * Base for module-block widgets: reads the module from the parent DrillshipModuleViewUi, which
 * Reset looks up among the parents.
 */
using System;
using UnityEngine;

public abstract class ModuleBlockUi : MonoBehaviour
{
    [SerializeField, NotNull]
    private DrillshipModuleViewUi m_ui;

    public DrillshipModuleView Module => m_ui.Module;

    public virtual Type RequiredViewComponent => null;

    protected virtual void Reset()
    {
        gameObject.TryGetComponentInParent(true, out m_ui);
    }
}
