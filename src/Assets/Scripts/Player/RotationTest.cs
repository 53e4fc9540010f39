/*
 * Swings the parent's local Y rotation back and forth around zero at m_velocity degrees per
 * second, staying within roughly ±m_maxAngle.
 */
using UnityEngine;

public class RotationTest : MonoBehaviour {
    [SerializeField]
    private float m_velocity = 20f;

    [SerializeField]
    private float m_maxAngle = 30f;
    
    private float m_direction = 1f;
    
    private void Update() => RunTest(Time.deltaTime);

    private void RunTest(float deltaTime) {
        float angle = transform.parent.localRotation.eulerAngles.y;
        angle += m_direction * m_velocity * deltaTime;
        // DeltaAngle(angle, 0) is the wrapped negation of angle, so 40 gives -40 and turns the
        // direction negative, while 320 gives +40 and turns it positive.
        if (Mathf.DeltaAngle(angle, 0f) > m_maxAngle) m_direction = 1f;
        else if (Mathf.DeltaAngle(angle, 0f) < -m_maxAngle) m_direction = -1f;
        transform.parent.SetLocalRotationY(angle);
    }
}
