/// <summary>Lazily created cache of lookups over the game assets, one instance per type, made again after the database changes.</summary>
public abstract class RuntimeAssetCache<T> where T : RuntimeAssetCache<T>, new()
{
    private static T m_instance;
    private static int m_version;
    private static int m_databaseVersion;

    public static T Instance
    {
        get
        {
            if (m_instance == null || m_databaseVersion != RuntimeAssetDatabase.Version)
            {
                m_databaseVersion = RuntimeAssetDatabase.Version;
                m_instance = new T();
                m_version++;
            }
            return m_instance;
        }
    }

    /// <summary>Version of the cached instance (creates it when there is none).</summary>
    public static int Version => Instance != null ? m_version : 0;
}
