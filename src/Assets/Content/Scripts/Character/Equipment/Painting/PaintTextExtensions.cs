using Newtonsoft.Json;

/// <summary>Text (JSON) form of paint patterns and decals: copied to the clipboard and kept in the paint editor's undo history.</summary>
public static class PaintTextExtensions
{
    public static string WriteToString(this in PaintPalette.Pattern pattern) => JsonConvert.SerializeObject(pattern, JsonSettings.Save);

    public static string WriteToString(this in PaintDecal decal) => JsonConvert.SerializeObject(decal, JsonSettings.Save);
}
