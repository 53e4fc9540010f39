/*
 * Sizes a crosshair rectangle to match the active weapon's spread relative to the camera's field
 * of view. It also passes the scale to the graphics' materials through a shader vector. Awake
 * gives each graphic its own material copy and finds an optional source provider. Update resolves
 * the tool user through that provider or the local player. Anchors and material parameters are
 * rewritten only when the computed scale changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairScaling : MonoBehaviour
{
    [NotNull, SerializeField] RectTransform m_target = null;
    [SerializeField, Tooltip("Limits the minimum size of the crosshair")]
    float m_minScale = 0f;
    [SerializeField] float m_strokeWidthScale = 10f;
    [SerializeField, Tooltip("Adjusts the padding for stroke with to prevent clipping")]
    float m_strokeWidthPadding = 1f;
    [SerializeField, Tooltip("Adjusts the global scale, use when crosshair sprite has padding and needs to be a bit larger")]
    float m_globalScaleAdjust = 1f;
    [NotNull, SerializeField, Tooltip("Graphics which will receive _Scale material property for crosshair")]
    MaskableGraphic[] m_graphics = EmptyArray<MaskableGraphic>.Value;

    float m_scale;
    ToolUser m_toolUser;

    private static int m_params = Shader.PropertyToID("_CrosshairParams");
    ICrosshairSourceProvider m_source;

    void Awake()
    {
        foreach (var graphic in m_graphics) {
            // Each graphic gets its own material instance, so SetVector in Update changes only
            // this crosshair and not the shared material asset.
            graphic.material = new Material(graphic.material);
        }

        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    void OnValidate()
    {
        // Clearing the cached scale makes the next Update reapply anchors and material values
        // after inspector edits.
        m_scale = 0f;
    }

    protected virtual void Update()
    {
        if (m_source.TryCacheUser(ref m_toolUser)
            && m_toolUser.ActiveTool.TryCast(out Weapon weapon)
            && weapon.Receiver.Recoil != null
            && weapon.User.Camera != null) {
            var weaponSpread = weapon.Receiver.Recoil.Spread;
            var cameraFov = weapon.User.Camera.Camera.fieldOfView;

            // The ratio of half-angle tangents is the fraction of the view that the spread cone
            // covers. For example, spread 10° and FOV 60° give tan 5° / tan 30° ≈ 0.0875 / 0.577 ≈
            // 0.15. The result is capped at 1, so the crosshair never exceeds its parent.
            var scale = Mathf.Min(1f, Mathf.Tan(weaponSpread * 0.5f * Mathf.Deg2Rad) / Mathf.Tan(cameraFov * 0.5f * Mathf.Deg2Rad));
            scale = Mathf.Max(scale, m_minScale);

            // Layout and materials are written only on change, not every frame.
            if (scale != m_scale) {
                m_scale = scale;
                // Padding is half the unused fraction on each side. For example, scale 0.5, stroke
                // padding 1 and adjust 1 give (1 - 0.5) * 0.5 = 0.25, so the anchors span 0.25 to
                // 0.75. The offsets are zeroed so the anchors alone set the size.
                var padding = (1f - scale * Mathf.Sqrt(m_strokeWidthPadding) * m_globalScaleAdjust) * 0.5f;
                m_target.anchorMin = new Vector2(padding, padding);
                m_target.anchorMax = new Vector2(1f - padding, 1f - padding);
                m_target.offsetMin = default;
                m_target.offsetMax = default;

                foreach (var graphic in m_graphics) {
                    graphic.material.SetVector(m_params, new Vector4(scale * m_strokeWidthScale, m_strokeWidthPadding, 1f, 1f));
                }
            }
        }
    }
}
