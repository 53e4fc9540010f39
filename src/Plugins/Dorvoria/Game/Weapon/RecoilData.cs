using System;
using UnityEngine;

[Serializable]
public struct RecoilData
{
    public static readonly RecoilData Default = new RecoilData
    {
        Vertical = 0.3f,
        HorizontalMinMax = new Vector2(-0.15f, 0.15f),
        HorizontalTolerance = 0.3f,
        AngleMinMax = Vector2.zero,
        FirstShotMultiplier = 1.0f,
    };
    
    /// <summary>
    /// Positive vertical recoil. Always positive.
    /// </summary>
    public float Vertical;
    
    /// <summary>
    /// Horizontal recoil. When less than 0, recoil is applied leftwards.
    /// When greater than 0, recoil is applied rightwards.
    /// </summary>
    public Vector2 HorizontalMinMax;

    /// <summary>
    /// Horizontal recoil direction tolerance.
    ///   0 - Means that recoil direction will always change on every shot.
    ///   1 - Means that weapon should always bring camera to the same side.
    /// </summary>
    public float HorizontalTolerance;
    
    /// <summary>
    /// Min and max recoil angle in degrees. This angle is used to determine
    /// direction of horizontal recoil along with this, e.g:
    ///   (10, 90) - Light horizontal rotation at the begging, right at the end
    ///   
    /// where angles are as follow:
    ///       90
    ///       |
    ///     15|170
    ///    |  |  |
    ///    |  |  |
    ///    | _|  |
    ///    |/    |
    ///  0-------|-- 180
    ///    ^
    ///    |
    ///    origin/right
    /// </summary>
    public Vector2 AngleMinMax;

    /// <summary>
    /// Horizontal recoil direction tolerance. Used to make the weapon shot vertically on the first shot.
    ///   0 - Means no influence and is normal, every shot has effect
    ///   1 - Means that the first shot is going to be vertical which will make aiming easier
    /// </summary>
    public float FirstShotMultiplier;

    /// <summary>
    /// Minimum length of the burst session in seconds
    /// Recoil starts decreasing when burst session ends
    /// </summary>
    [Tooltip("Minimum length of the burst session in seconds\r\n" +
             "Recoil starts decreasing when burst session ends")]
    public float MinimumBurstLength;
}
