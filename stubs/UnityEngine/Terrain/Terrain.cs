// Stand-in for the Unity engine (Terrain, TerrainData, TreeInstance, TreePrototype, DetailPrototype, DetailRenderMode):
// terrain data holds its size, trees, detail layers and holes; the heightmap is flat (every height 0); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DetailRenderMode { GrassBillboard, VertexLit, Grass }

    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale, heightScale, rotation;
        public Color32 color, lightmapColor;
        public int prototypeIndex;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
        public float bendFactor { get; set; }
    }

    public sealed class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
        public float noiseSpread { get; set; } = 0.1f;
        public Color healthyColor { get; set; } = new Color(67 / 255f, 249 / 255f, 42 / 255f, 1f);
        public Color dryColor { get; set; } = new Color(205 / 255f, 188 / 255f, 26 / 255f, 1f);
        public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
        public bool usePrototypeMesh { get; set; }
    }

    public sealed class TerrainData : Object, ISerializationCallbackReceiver
    {
        private Dictionary<int, int[,]> m_details = new Dictionary<int, int[,]>();
        private bool[,] m_holes;
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            m_details = new Dictionary<int, int[,]>(m_details);
            foreach (var key in new List<int>(m_details.Keys)) m_details[key] = (int[,])m_details[key].Clone();
            m_holes = (bool[,])m_holes?.Clone();
        }
        private TreeInstance[] m_trees = new TreeInstance[0];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public int holesResolution => 512;
        /// <summary>
        /// Fixed at 1024 in this stub, with no way to change it; Unity's detailWidth and
        /// detailHeight follow the resolution given to SetDetailResolution.
        /// </summary>
        public int detailWidth => 1024;
        public int detailHeight => 1024;
        public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
        public TreeInstance[] treeInstances { get => (TreeInstance[])m_trees.Clone(); set => m_trees = (TreeInstance[])value.Clone(); }

        internal void AddTree(TreeInstance instance)
        {
            Array.Resize(ref m_trees, m_trees.Length + 1);
            m_trees[m_trees.Length - 1] = instance;
        }

        public float GetInterpolatedHeight(float x, float y) => 0f;

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (!m_details.TryGetValue(layer, out var map)) m_details[layer] = map = new int[detailHeight, detailWidth];
            for (int y = 0; y < details.GetLength(0) && yBase + y < detailHeight; y++)
                for (int x = 0; x < details.GetLength(1) && xBase + x < detailWidth; x++)
                    map[yBase + y, xBase + x] = details[y, x];
        }

        public bool[,] GetHoles(int xBase, int yBase, int width, int height)
        {
            var result = new bool[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = m_holes == null || !InGrid(xBase + x, yBase + y) || m_holes[yBase + y, xBase + x];
            return result;
        }

        public void SetHoles(int xBase, int yBase, bool[,] holes)
        {
            if (m_holes == null)
            {
                m_holes = new bool[holesResolution, holesResolution];
                for (int y = 0; y < holesResolution; y++)
                    for (int x = 0; x < holesResolution; x++) m_holes[y, x] = true;
            }
            for (int y = 0; y < holes.GetLength(0); y++)
                for (int x = 0; x < holes.GetLength(1); x++)
                    if (InGrid(xBase + x, yBase + y)) m_holes[yBase + y, xBase + x] = holes[y, x];
        }

        private bool InGrid(int x, int y) => x >= 0 && y >= 0 && x < holesResolution && y < holesResolution;
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public bool collectDetailPatches { get; set; } = true;
        public void AddTreeInstance(TreeInstance instance) => terrainData.AddTree(instance);
        /// <summary>
        /// Always gives 0 here, since the scaled position goes to GetInterpolatedHeight, which
        /// returns 0; Unity's SampleHeight reads the heightmap at that point.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position, size = terrainData.size;
            return terrainData.GetInterpolatedHeight(size.x > 0f ? local.x / size.x : 0f, size.z > 0f ? local.z / size.z : 0f);
        }
    }
}
