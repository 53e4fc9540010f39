using UnityEngine;

/// <summary> The script is used to randomly activate child objects. </summary>
public class RandomActivation : MonoBehaviour
{
    [SerializeField, Tooltip("The probability of object activation")]
    private float m_probability = 0.5f;
    [NotNull, SerializeField] private Object[] m_objects = EmptyArray<Object>.Value;

    private void OnEnable()
    {
        SetEnabled(Random.value < m_probability);
    }

    private void OnDisable()
    {
        SetEnabled(false);
    }

    private void SetEnabled(bool enabled)
    {
        Extensions.SetActive(m_objects, enabled);
    }
}
