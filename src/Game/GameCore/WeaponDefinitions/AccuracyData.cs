using System;
using UnityEngine;

/// <summary>
/// Spread cone (degrees) of a weapon by stance, how much each shot widens it, and its widest.
/// </summary>
[Serializable]
public struct AccuracyData
{
    [Tooltip("Cone standing still")] public float Cone;
    [Tooltip("Cone when moving or in air")] public float ConeMoving;
    [Tooltip("Cone crouching")] public float ConeCrouch;
    [Tooltip("Cone crouching and moving")] public float ConeCrouchMoving;
    [Tooltip("Cone added by each shot")] public float Bloom;
    [Tooltip("Widest cone")] public float MaxConeAngle;
}
