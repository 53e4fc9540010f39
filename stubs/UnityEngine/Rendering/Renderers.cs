// Stand-in for the Unity engine (Renderer and its kinds, Mesh, MeshFilter): renderers hold their materials, property block
// and settings; reading .material/.materials gives the renderer its own copies as Unity does; nothing is drawn.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        [NonSerialized] private bool m_instanced;
        private MaterialPropertyBlock m_block;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }

        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set { m_materials = (Material[])value.Clone(); m_instanced = false; } }

        public Material material { get => materials.Length > 0 ? m_materials[0] : null; set => sharedMaterial = value; }

        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    for (int i = 0; i < m_materials.Length; i++)
                        if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
                    m_instanced = true;
                }
                return (Material[])m_materials.Clone();
            }
            set => sharedMaterials = value;
        }

        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public bool HasPropertyBlock() => m_block != null && !m_block.isEmpty;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_block = null; return; }
            properties.CopyTo(m_block ??= new MaterialPropertyBlock());
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_block != null) m_block.CopyTo(dest);
            else dest.Clear();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public enum SpriteDrawMode { Simple }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_sprite;
        [NonSerialized] private UnityAction<SpriteRenderer> m_changed;

        public Sprite sprite
        {
            get => m_sprite;
            set { if (m_sprite == value) return; m_sprite = value; m_changed?.Invoke(this); }
        }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public void RegisterSpriteChangeCallback(UnityAction<SpriteRenderer> callback) => m_changed += callback;
        public void UnregisterSpriteChangeCallback(UnityAction<SpriteRenderer> callback) => m_changed -= callback;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, value); }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
        public void SetPositions(NativeArray<Vector3> positions) => SetPositions(positions.ToArray());
    }

    public sealed class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        public float time { get; set; } = 5f;
        /// <summary>
        /// Always 0, as no trail points are recorded here; Unity counts the points the trail
        /// currently holds.
        /// </summary>
        public int positionCount => 0;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the shared mesh itself; Unity's MeshFilter.mesh instead gives the filter its own
        /// copy on first read.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
