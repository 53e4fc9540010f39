/// <summary>An asset a content patch changed: its id and the definition the patch was applied to.</summary>
public struct PatchElement
{
    /// <summary>
    /// Identifies the changed asset; Asset holds the definition the patch changed.
    /// </summary>
    public GUID AssetId;
    public Definition Asset;
}
