// Stand-in for the Unity engine: Terrain and TerrainData holding a real heightmap.
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        float[,] m_Heights = new float[33, 33];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public int heightmapResolution
        {
            get { return m_Heights.GetLength(0); }
            // This stub keeps any value from 1 upwards as given, while Unity rounds the resolution
            // to a power of two plus one within a fixed range.
            set { int r = Math.Max(1, value); m_Heights = new float[r, r]; }
        }

        public int heightmapWidth { get { return m_Heights.GetLength(1); } }
        public int heightmapHeight { get { return m_Heights.GetLength(0); } }

        // Heights are 0 to 1, indexed [y, x] as in the engine.
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > heightmapWidth || yBase + height > heightmapHeight)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) result[y, x] = m_Heights[yBase + y, xBase + x];
            return result;
        }

        internal float HeightAt(int x, int y) { return m_Heights[y, x]; }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            int height = heights.GetLength(0), width = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + width > heightmapWidth || yBase + height > heightmapHeight)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + width) + "x" + (yBase + height) + " while map size is " + heightmapWidth + "x" + heightmapHeight);
            var updated = (float[,])m_Heights.Clone();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) updated[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
            m_Heights = updated;
        }
    }

    public sealed class Terrain : Behaviour
    {
        [field: SerializeField] public TerrainData terrainData { get; set; }
    }
}
