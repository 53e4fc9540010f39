using UnityEngine;

public class DrillshipHorizonIndicator : MonoBehaviour
{
    [NotNull, SerializeField]
    private string[] m_texturePropertyNames = new string[] { "_MainTex" };
    [SerializeField, Tooltip("Horizon texture Y-offset when drillship is going up")]
    private float m_horizonUpOffset = -0.5f;
    [SerializeField, Tooltip("Horizon texture Y-offset when drillship is going down")]
    private float m_horizonDownOffet = -0.5f;
    [SerializeField, Tooltip("Y-Axis offset for drillship icon, when on the surface")]
    private float m_drillshipSurfacePosition = 0.5f;
    [SerializeField, Tooltip("Y-Axis offset for drillship icon, when underground")]
    private float m_drillshipUndergroundPosition = -0.5f;
    [NotNull, SerializeField, Tooltip("Artificial horizon renderer")]
    private Renderer m_horizon;
    [NotNull, SerializeField]
    private Transform m_drillshipIcon;

    // cached data sources
    private Train m_train;
    private int[] m_texturePropertyIds;


    [DisplayPlay]
    protected float PitchInterpolator => TryGetPathData(out float pitchInterpolator, out _) ? pitchInterpolator : float.NaN;

    [DisplayPlay]
    protected float HeightInterpolator => TryGetPathData(out _, out float heightInterpolator) ? heightInterpolator : float.NaN;

    // initialize necessary stuff
    private void Awake()
    {
        m_train = GetComponentInParent<Train>();
        m_texturePropertyIds = ArrayHelper.Select(m_texturePropertyNames, (string s) => Shader.PropertyToID(s));
    }

    private void Update()
    {
        if (TryGetPathData(out float pitch, out float depth))
        {
            // offset is from [-1, 0) because positive offset moves the texture up, which is opposite of what we want
            // multiplied by two because at full offset we want to skip one of the two horizon repeats in the texture
            // this will only work correctly with certain texture wrap settings! clamp mode should work for all cases
            // offset is interpolated independently for going up and down to match what you would see through a real instrument
            float yOffset = Mathf.Lerp(m_horizonDownOffet, m_horizonUpOffset, pitch);
            foreach (int texturePropertyId in m_texturePropertyIds)
            {
                m_horizon.material.SetTextureOffset(texturePropertyId, new Vector2(0f, yOffset));
            }

            // height indicator icon position is also interpolated based on depth of the drillship and predetermined depth offset
            Vector3 position = m_drillshipIcon.localPosition;
            position.y = Mathf.Lerp(m_drillshipUndergroundPosition, m_drillshipSurfacePosition, depth);
            m_drillshipIcon.localPosition = position;
        }
    }

    /// <summary>
    /// Returns pitch and depth interpolators for the current train.
    /// </summary>
    private bool TryGetPathData(out float pitchInterpolator, out float heightInterpolator)
    {
        if (m_train != null && m_train.Wagons.WagonCount > 0)
        {
            Wagon front = m_train.Wagons[0].Wagon;
            float currentPitch = Vector3.SignedAngle(Vector3.up, front.transform.up, -front.transform.right);
            float maxAngle = m_train.Path.Parameters.DigAngle;
            pitchInterpolator = Mathf.InverseLerp(-maxAngle, maxAngle, currentPitch);

            float currentDepth = front.RearTracks.transform.position.y - m_train.transform.position.y;
            float maxDepth = m_train.Path.Parameters.Depth;
            heightInterpolator = Mathf.InverseLerp(-maxDepth, 0f, currentDepth);

            return true;
        }

        // this method is called before all these things are initialized, we return false to make sure the caller waits a frame to use our output
        pitchInterpolator = 0f;
        heightInterpolator = 0f;
        return false;
    }
}
