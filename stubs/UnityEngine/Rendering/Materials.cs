// Stand-in for the Unity engine (Material, Shader, MaterialPropertyBlock): shader properties set and read back by name or
// by Shader.PropertyToID id, keywords kept; nothing is rendered.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock : ISerializationCallbackReceiver
    {
        internal Dictionary<int, object> m_values = new Dictionary<int, object>();
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() => m_values = new Dictionary<int, object>(m_values);

        internal void Set(int id, object value) => m_values[id] = value;
        internal T Get<T>(int id) => m_values.TryGetValue(id, out var v) && v is T t ? t : default;
        public bool HasProperty(int nameID) => m_values.ContainsKey(nameID);

        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => Set(nameID, value);
        public void SetInteger(int nameID, int value) => Set(nameID, value);
        public void SetInteger(string name, int value) => SetInteger(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetVectorArray(int nameID, Vector4[] values) => Set(nameID, (Vector4[])values.Clone());
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => Set(nameID, (Matrix4x4[])values.Clone());

        public float GetFloat(int nameID) => m_values.TryGetValue(nameID, out var v) && v is int i ? i : Get<float>(nameID);
        public int GetInt(int nameID) => m_values.TryGetValue(nameID, out var v) && v is float f ? (int)f : Get<int>(nameID);
        public int GetInteger(int nameID) => GetInt(nameID);
        public Color GetColor(int nameID) => m_values.TryGetValue(nameID, out var v) && v is Vector4 c ? new Color(c.x, c.y, c.z, c.w) : Get<Color>(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => m_values.TryGetValue(nameID, out var v) && v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : Get<Vector4>(nameID);
        public Matrix4x4 GetMatrix(int nameID) => Get<Matrix4x4>(nameID);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public Vector4[] GetVectorArray(int nameID) => Get<Vector4[]>(nameID);
        public bool isEmpty => m_values.Count == 0;
        public void Clear() => m_values.Clear();
        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.m_values.Clear();
            foreach (var kv in m_values) dest.m_values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object, ISerializationCallbackReceiver
    {
        private readonly MaterialPropertyBlock m_properties = new MaterialPropertyBlock();
        private HashSet<string> m_keywords = new HashSet<string>();
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() => m_keywords = new HashSet<string>(m_keywords);
        private static readonly int s_color = Shader.PropertyToID("_Color"), s_mainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source.m_properties.m_values) m_properties.m_values[kv.Key] = kv.Value;
            m_keywords.UnionWith(source.m_keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;
        public Color color { get => GetColor(s_color); set => SetColor(s_color, value); }
        public Vector2 mainTextureScale { get => new Vector2(ST(s_mainTex).x, ST(s_mainTex).y); set => SetTextureScale(s_mainTex, value); }
        public Vector2 mainTextureOffset { get => new Vector2(ST(s_mainTex).z, ST(s_mainTex).w); set => SetTextureOffset(s_mainTex, value); }

        // A texture's scale and offset are kept under the negated id of the texture property.
        private Vector4 ST(int nameID) => m_properties.m_values.TryGetValue(-nameID, out var v) ? (Vector4)v : new Vector4(1f, 1f, 0f, 0f);
        private void SetTextureScale(int nameID, Vector2 value) => m_properties.Set(-nameID, new Vector4(value.x, value.y, ST(nameID).z, ST(nameID).w));
        public void SetTextureOffset(int nameID, Vector2 value) => m_properties.Set(-nameID, new Vector4(ST(nameID).x, ST(nameID).y, value.x, value.y));
        /// <summary>
        /// Always -1 here, as if no pass had that name; Unity returns the pass index when the
        /// shader has such a pass.
        /// </summary>
        public int FindPass(string passName) => -1;

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public bool SetPass(int pass) => true;

        /// <summary>
        /// True only once a value has been set under this id; Unity instead asks whether the
        /// material's shader declares the property.
        /// </summary>
        public bool HasProperty(int nameID) => m_properties.HasProperty(nameID);
        public void SetFloat(int nameID, float value) => m_properties.SetFloat(nameID, value);
        public void SetFloat(string name, float value) => m_properties.SetFloat(name, value);
        public void SetInt(int nameID, int value) => m_properties.SetInt(nameID, value);
        public void SetColor(int nameID, Color value) => m_properties.SetColor(nameID, value);
        public void SetColor(string name, Color value) => m_properties.SetColor(name, value);
        public void SetVector(int nameID, Vector4 value) => m_properties.SetVector(nameID, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_properties.SetMatrix(nameID, value);
        public void SetTexture(int nameID, Texture value) => m_properties.SetTexture(nameID, value);
        public void SetVectorArray(int nameID, Vector4[] values) => m_properties.SetVectorArray(nameID, values);
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_properties.SetMatrixArray(nameID, values);
        public float GetFloat(int nameID) => m_properties.GetFloat(nameID);
        public int GetInt(int nameID) => m_properties.GetInt(nameID);
        public int GetInteger(int nameID) => m_properties.GetInt(nameID);
        public Color GetColor(int nameID) => m_properties.GetColor(nameID);
        public Color GetColor(string name) => m_properties.GetColor(name);
        public Vector4 GetVector(int nameID) => m_properties.GetVector(nameID);
        public Matrix4x4 GetMatrix(int nameID) => m_properties.GetMatrix(nameID);
        public Texture GetTexture(int nameID) => m_properties.GetTexture(nameID);
        public Vector4[] GetVectorArray(int nameID) => m_properties.GetVectorArray(nameID);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        internal static readonly MaterialPropertyBlock s_globals = new MaterialPropertyBlock();
        internal readonly List<(string name, ShaderPropertyType type)> m_properties = new List<(string, ShaderPropertyType)>();

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                // Ids here count up from 1 in first-request order, so they are positive and the
                // negated keys Material uses for texture scale and offset never clash with them.
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }

        public static Shader Find(string name)
        {
            // An unknown name gets a new Shader here, cached by name, so this never gives null;
            // Unity returns null when no shader of that name exists.
            if (!s_shaders.TryGetValue(name, out var shader)) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => s_globals.SetVector(nameID, value);
        public static void SetGlobalColor(int nameID, Color value) => s_globals.SetColor(nameID, value);

        /// <summary>
        /// A shader from Find starts with an empty property list, so it reports no properties,
        /// unlike Unity, which lists those the shader declares.
        /// </summary>
        public int GetPropertyCount() => m_properties.Count;
        public string GetPropertyName(int propertyIndex) => m_properties[propertyIndex].name;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => m_properties[propertyIndex].type;
    }
}
