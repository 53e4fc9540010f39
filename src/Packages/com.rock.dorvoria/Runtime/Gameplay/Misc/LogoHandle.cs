/*
 * Holds the local player's logo as one RuntimeSprite shared by all callers and created on first
 * access to Instance. That first access loads Logo.png from the persistent data path and passes
 * the configured default logo to the sprite. Path is set only by that first access, so it stays
 * null until Instance has been read. The remaining members forward to the shared sprite. Replace
 * loads new bytes, Reload reads the file again, and SetDefault resets the sprite.
 */
using UnityEngine.Networking;
using UnityEngine;

public class LocalPlayerLogo
{
    public static readonly string FileName = "Logo.png";
    private static string m_path;
    private static RuntimeSprite m_instance;

    public static RuntimeSprite Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_path = System.IO.Path.Combine(Application.persistentDataPath, FileName);
                m_instance = new RuntimeSprite(GlobalConfig<LogoConfig>.ValueWithEditorFallback.DefaultLogo, "UserLogo");
                m_instance.Load(m_path);
            }

            return m_instance;
        }
    }

    public static string Path => m_path;
    public static byte[] Bytes => Instance.Bytes;
    /// <summary>
    /// Reports the default logo as in use whenever the sprite holds no bytes.
    /// </summary>
    public static bool IsDefault => Instance.Bytes == null;
    public static Hash128 ContentHash => Instance.ContentHash;
    public static NetworkHash128 ContentHashNet => Utils.Cast<Hash128, NetworkHash128>(ContentHash);
    public static Texture2D Texture => Instance.Texture;
    public static Sprite Sprite => Instance.Sprite;

    public static void Replace(byte[] logoBytes) => Instance.Load(logoBytes);
    public static void Reload() => Instance.Load(m_path);
    public static void SetDefault() => Instance.Reset();
}
