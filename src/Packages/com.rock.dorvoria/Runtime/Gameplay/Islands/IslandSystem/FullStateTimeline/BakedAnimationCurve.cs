using UnityEngine;

/// <summary>
/// A curve kept as an asset so several timeline elements share it.
/// </summary>
[CreateAssetMenu(menuName = "Animation/Baked Animation Curve")]
public class BakedAnimationCurve : ScriptableObject
{
    [SerializeField]
    private AnimationCurve m_curve = new AnimationCurve();

    public AnimationCurve Curve => m_curve;
}
