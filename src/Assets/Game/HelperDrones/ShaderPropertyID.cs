using UnityEngine;

/// <summary>Ids of the pipeline's shader properties the game sets on property blocks.</summary>
public static class ShaderPropertyID
{
    public static readonly int _BaseColor = Shader.PropertyToID("_BaseColor");
}
