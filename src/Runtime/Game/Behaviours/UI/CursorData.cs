using UnityEngine;

/// <summary>Look of the mouse cursor (texture, hotspot, visibility, lock); <see cref="Apply"/> makes one current, null
/// going back to the default cursor. Changes to the current one apply at once.</summary>
[CreateAssetMenu(menuName = "UI/Cursor data")]
public class CursorData : ScriptableObject
{
    [SerializeField] private Texture2D m_texture;
    [SerializeField] private Vector2 m_hotspot;
    [SerializeField] private bool m_visible = true;
    [SerializeField] private CursorLockMode m_lock = CursorLockMode.None;

    private static CursorData s_current;

    public Texture2D Texture { get => m_texture; set => Set(ref m_texture, value); }
    public Vector2 Hotspot { get => m_hotspot; set => Set(ref m_hotspot, value); }
    public bool Visible { get => m_visible; set => Set(ref m_visible, value); }
    public CursorLockMode Lock { get => m_lock; set => Set(ref m_lock, value); }

    private void Set<T>(ref T field, T value)
    {
        field = value;
        if (s_current == this)
            Apply(this);
    }

    public static void Apply(CursorData cursor)
    {
        s_current = cursor;
        Cursor.visible = cursor == null || cursor.m_visible;
        Cursor.lockState = cursor != null ? cursor.m_lock : CursorLockMode.None;
        Cursor.SetCursor(cursor != null ? cursor.m_texture : null, cursor != null ? cursor.m_hotspot : Vector2.zero, CursorMode.Auto);
    }
}
