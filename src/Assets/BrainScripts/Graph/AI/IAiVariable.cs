using System;

/// <summary>
/// A field of a brain node bound to a storage slot of the brain (see AiVariable&lt;T&gt;).
/// </summary>
public interface IAiVariable
{
    Type Type { get; }
    AiStorage Storage { get; set; }
    /// <summary>
    /// Which slot of Storage this field is bound to.
    /// </summary>
    int StorageId { get; set; }
    AiVariableDescriptor CreateDescriptor();
}
