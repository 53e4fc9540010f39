/*
 * At bundle init, passes a new color for a material to ContentPatch.SetValue. The current color is
 * read, and the new one written, through the named property, or through the material's main color
 * when the name is empty.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Material Color Modifier", fileName = "MaterialColorModifier")]
public class MaterialColorModifier : BundleInitAsset {
    [Tooltip("Name of the color property, uses MainColor or the shader when empty")]
    public string ColorPropertyName = string.Empty;
    /// <summary>
    /// Lets the inspector edit alpha and HDR values above one.
    /// </summary>
    [ColorUsage(true, true)]
    public Color Color = Color.white;

    [NotNull]
    public Material Material;

    public override void Init() {
        ContentPatch.SetValue(Color, GetColor(Material, ColorPropertyName), v => SetColor(Material, ColorPropertyName, v));
    }

    private static Color GetColor(Material material, string colorName) {
        if (string.IsNullOrEmpty(colorName)) {
            return material.color;
        }

        return material.GetColor(colorName);
    }

    private static void SetColor(Material material, string colorName, Color color) {
        if (string.IsNullOrEmpty(colorName)) {
            material.color = color;
        } else {
            material.SetColor(colorName, color);
        }
    }
}
