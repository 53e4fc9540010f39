// Stand-in for the Unity engine (UnityEngine.Vector2/3/4, Quaternion, Color, Color32): value types as Unity defines them.
// Skeleton; the engine stand-in issue fills in the operators and methods.
namespace UnityEngine
{
    public partial struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
    public partial struct Vector3 { public float x, y, z; public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; } public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; } }
    public partial struct Vector4 { public float x, y, z, w; public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; } }
    public partial struct Vector2Int { private int m_X, m_Y; public int x { get => m_X; set => m_X = value; } public int y { get => m_Y; set => m_Y = value; } public Vector2Int(int x, int y) { m_X = x; m_Y = y; } }
    public partial struct Vector3Int { private int m_X, m_Y, m_Z; public int x { get => m_X; set => m_X = value; } public int y { get => m_Y; set => m_Y = value; } public int z { get => m_Z; set => m_Z = value; } public Vector3Int(int x, int y, int z) { m_X = x; m_Y = y; m_Z = z; } }
    public partial struct Quaternion { public float x, y, z, w; public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; } }
    public partial struct Color { public float r, g, b, a; public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; } public Color(float r, float g, float b) : this(r, g, b, 1f) { } }
    public partial struct Color32 { public byte r, g, b, a; public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; } }
}
