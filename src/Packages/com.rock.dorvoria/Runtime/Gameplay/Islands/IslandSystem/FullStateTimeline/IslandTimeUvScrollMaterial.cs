/*
 * Feeds two curves, X and Y scroll speed, into a material. Apply writes the speed to
 * _UvScrollSpeed and adjusts mainTextureOffset, scaled by the main texture scale read in
 * SetCurves. A missing curve falls back to AnimationCurves.Constant.
 */
using System;
using UnityEngine;


public class IslandTimeUvScrollMaterial : IslandTimelineElement
{
    [NotNull]
    [SerializeField] private Material m_material;
    [SerializeField] private BakedAnimationCurve m_scrollX;
    [SerializeField] private BakedAnimationCurve m_scrollY;

    private static int m_uvScrollSpeedPropertyId = Shader.PropertyToID("_UvScrollSpeed");

    private Vector2 m_lastOffset;
    private Vector2 m_lastSpeed;
    private Vector2 m_textureScale;
    
    public override void SetCurves()
    {
        m_textureScale = m_material.mainTextureScale;
        m_curveCount = 2;
        ArrayHelper.EnsureCapacity(ref m_curves, 2);
        ArrayHelper.EnsureCapacity(ref m_curveResults, 2);
        m_curves[0] = m_scrollX != null ? m_scrollX.Curve : AnimationCurves.Constant;
        m_curves[1] = m_scrollY != null ? m_scrollY.Curve : AnimationCurves.Constant;
    }

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        float time = Time.time;
        var speed = new Vector2(curveResults[0], curveResults[1]);
        // Subtracting time × (change in speed) keeps offset + time × speed equal to its value just
        // before the change. At time 10, with speed going from 1 to 2, the offset drops by 10:
        // before, 0 + 10 × 1 = 10; after, −10 + 10 × 2 = 10. A scroll computed as offset plus time
        // times speed therefore does not jump.
        m_lastOffset -= time * (speed - m_lastSpeed);
        m_lastSpeed = speed;
        using var _ = new KeepClean(m_material);
        m_material.mainTextureOffset = m_lastOffset * m_textureScale;
        m_material.SetVector(m_uvScrollSpeedPropertyId, new Vector4(speed.x, speed.y));
    }
}
