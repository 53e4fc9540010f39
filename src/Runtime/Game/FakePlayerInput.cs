/*
 * Drives a PlayerMovement from inspector fields instead of real input, pushing the stored
 * direction and the jump, sprint and crouch flags into it every frame. The edit-mode buttons set
 * the direction to a unit axis or to zero.
 */
using UnityEngine;

/// <summary>
/// Order -49 makes this Update run before scripts with the default order 0 in the same frame.
/// </summary>
[DefaultExecutionOrder(-49)]
public class FakePlayerInput : MonoBehaviour
{
    [SerializeField, NotNull]
    private PlayerMovement m_movement;
    
    [SerializeField] 
    private Vector2 m_direction;
    
    [SerializeField]
    private bool m_jump;
    
    [SerializeField]
    private bool m_sprint;
    
    [SerializeField]
    private bool m_crouch;

    private void Reset()
    {
        TryGetComponent(out m_movement);
    }

    private void Awake()
    {
        // Fills the reference at runtime if it was left empty, since Reset only runs in the
        // editor.
        if (m_movement == null)
        {
            TryGetComponent(out m_movement);
        }
    }

    private void OnDisable()
    {
        // Sends neutral input so movement does not keep the last values after disabling.
        m_movement.SetInput(default, false, false, false);
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        if (m_movement != null)
        {
            m_movement.SetInput(m_direction, m_jump, m_sprint, m_crouch);
        }
    }

    [Button(ButtonFlags.EditMode)]
    private void Forward()
    {
        m_direction = new Vector2(0f, 1.0f);
    }
    
    [Button(ButtonFlags.EditMode)]
    private void Backward()
    {
        m_direction = new Vector2(0f, -1f);
    }
    
    [Button(ButtonFlags.EditMode)]
    private void Left()
    {
        m_direction = new Vector2(-1f, 0f);
    }
    
    [Button(ButtonFlags.EditMode)]
    private void Right()
    {
        m_direction = new Vector2(1f, 0f);
    }
    
    [Button(ButtonFlags.EditMode)]
    private void Stop()
    {
        m_direction = default;
    }
}
