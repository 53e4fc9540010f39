using UnityEngine;

public class SpriteFader : MonoBehaviour
{
    public SpriteRenderer Sprite;
    public float FadeStartTime;
    public float FadeLength;
    public Vector3 Velocity;
    
    private float m_time;

    private void OnEnable()
    {
        m_time = 0;
    }

    private void Update()
    {
        m_time += Time.deltaTime;
        Color color = Sprite.color;
        color.a = 1.0f - Mathf.InverseLerp(FadeStartTime, FadeStartTime + FadeLength, m_time);
        Sprite.color = color;
        transform.position += Velocity * Time.deltaTime;
    }
}
