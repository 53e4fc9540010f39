using UnityEngine;
/// <summary>
/// Allows choosing splat index of terrain
/// </summary>
public class SplatIndexAttribute : PropertyAttribute
{
    
}
