using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Backing class for components that respond to <see cref="ToolEquipped"/> message.
/// </summary>
public abstract class ToolToolbarUi : LocalizedBehaviour
{
    /// <summary>
    /// Type of the tool component.
    /// </summary>
    public abstract Type ToolType { get; }
    
    /// <summary>
    /// Sets tool cast type to <see cref="Tool"/> and calls the virtual function
    /// <see cref="SetTool(T)"/> with cast context property.
    /// </summary>
    /// <param name="tool">The context.</param>
    public abstract void SetTool(Tool tool);
}

/// <inheritdoc />
public abstract class ToolToolbarUi<T> : ToolToolbarUi where T : Tool
{
    protected abstract void SetTool(T tool);
    public sealed override Type ToolType => typeof(T);
    public sealed override void SetTool(Tool tool)
    {
        SetTool((T) tool);
    }
}
