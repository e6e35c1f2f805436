/*
 * Presses a terrain's heightmap down onto chosen mesh colliders, and can snapshot and restore the
 * heights around that. SaveHeights flattens the current heightmap into savedheights, a plain float
 * array so it is serialised with the component, and ResetHeights writes it back. ConformTerrain
 * casts a ray down through every heightmap sample for each active MeshCollider and sets hit
 * samples to just below the hit point. It can then smooth only those samples before writing the
 * result, so later colliders build on the terrain left by earlier ones. When the terrain field is
 * empty, the terrain is taken from tobj.
 */
using UnityEngine;

public class TerrainCarve : MonoBehaviour
{

    public GameObject[]    m_colliders;
    public Terrain         terrain;
    public GameObject      tobj;
    public int             numpasses = 0;
    public float           startray = 100.0f;
    public float           raydist = 1000.0f;
    public float           offset = 1.0f;
    /// <summary>
    /// When set, ConformTerrain first restores the saved snapshot, so repeated runs start from the
    /// same heights.
    /// </summary>
    public bool            restorebefore = true;
    private TerrainData    tdata;
    [HideInInspector]
    public float[]         savedheights;
    


    [ContextMenu("Save Current Heights")]
    public void SaveHeights()
    {
        if (terrain == null)
        {
            terrain = tobj.GetComponent<Terrain>();
        }

        if (terrain) 
        {
            tdata = terrain.terrainData;

            // GetHeights returns a [row, column] array with rows along the terrain's z axis;
            // Convert flattens it row by row.
            float[,] currentHeights = tdata.GetHeights(0, 0, tdata.heightmapWidth, tdata.heightmapHeight);
            savedheights = new float[tdata.heightmapWidth * tdata.heightmapHeight];
            Convert(currentHeights, savedheights, tdata.heightmapWidth, tdata.heightmapHeight);
        }
    }

    [ContextMenu("Reset Heights")]
    public void ResetHeights()
    {
        if (terrain == null)
        {
            terrain = tobj.GetComponent<Terrain>();
        }

        if (terrain) 
        {
            tdata = terrain.terrainData;

            // Nothing is written when no snapshot exists, for example after ClearMem or before
            // SaveHeights has run.
            if (savedheights != null)
            {
                float[,] SetHeights = new float[tdata.heightmapWidth, tdata.heightmapHeight];
                Convert(savedheights, SetHeights, tdata.heightmapWidth, tdata.heightmapHeight);

                tdata.SetHeights(0, 0, SetHeights);
            }
        }
    }

    public void ClearMem()
    {
        savedheights = null;
    }

    #region Help Functions
    // Convert FloatArray
    public static float[,] Convert(float[] data, float[,] dest, int width, int height) {
        int index = 0;
 
        // Unflattens row-major data with index = y * width + x; for width 4, element 6 lands at
        // [1, 2].
        for (int y = 0; y<height; y++)
           for (int x = 0; x<width; x++) 
               dest[y, x] = data[index++];
 
        return dest;
    }
 
    public static float[] Convert(float[,] data, float[] dest, int width, int height) {
        int index = 0;
 
        // Inverse of the other Convert; both must use the same width and height for a round trip
        // to return the original grid.
        for (int y = 0; y<height; y++)
           for (int x = 0; x<width; x++) 
               dest[index++] = data[y, x];
 
        return dest;
    }
    #endregion

    public void ConformTerrain()
    {
        if (tobj)
        {
            if (restorebefore)
            {
                ResetHeights();
            }

            if (terrain == null)
            {
                terrain = tobj.GetComponent<Terrain>();
            }

            for (int i = 0; i < m_colliders.Length; ++i)
            {
                // Only MeshCollider components count; an object without one, or one that is
                // inactive, is skipped.
                Collider co = m_colliders[i].GetComponent<MeshCollider>();

                if (co && co.gameObject.activeSelf && terrain) 
                {
                   // Heights are read again for each collider, so each collider conforms the
                   // terrain left by the previous one.
                   tdata = terrain.terrainData;

                    float[,] CurrentHeights = tdata.GetHeights(0, 0, tdata.heightmapWidth, tdata.heightmapHeight);
                    float[,] SetHeights     = new float[tdata.heightmapWidth, tdata.heightmapHeight];
                    bool[,] hit             = new bool[tdata.heightmapWidth, tdata.heightmapHeight];

                    Vector3 tpos = Vector3.zero;
                    Ray r;
                    r = new Ray();
                    r.direction  = Vector3.down;

                    for (int y = 0; y < tdata.heightmapHeight; y++)
                    {
                        // Sample position is y / (resolution - 1) times size, so the last row lands
                        // on the far edge.
                        tpos.z = (y / (float)(tdata.heightmapHeight - 1)) * tdata.size.z;

                        for (int x = 0; x < tdata.heightmapWidth; x++)
                        {
                            // Samples start at their current height, so cells the rays miss are
                            // written back unchanged.
                            tpos.y = CurrentHeights[y,x];
                            SetHeights[y, x] = tpos.y;
                            // Heights are stored normalised 0..1; multiplying by size.y gives the
                            // local height in metres before the conversion to world space.
                            tpos.y *= tdata.size.y;
                            tpos.x = (x / (float)(tdata.heightmapWidth - 1)) * tdata.size.x;

                            Vector3 worldSurfacePointOfTerrain = terrain.transform.localToWorldMatrix.MultiplyPoint3x4(tpos);
                            // The ray starts startray metres above the terrain surface and only
                            // finds this collider within raydist of that start, so collider
                            // geometry above the start point is missed.
                            worldSurfacePointOfTerrain.y += startray;

                            r.origin = worldSurfacePointOfTerrain;

                            RaycastHit hitInfo;
                            if (co.Raycast(r, out hitInfo, raydist))
                            {
                                Vector3 skiroadhit = terrain.transform.worldToLocalMatrix.MultiplyPoint3x4(hitInfo.point);
                                // The hit is converted to terrain-local space and lowered by
                                // offset before normalising. Example: size.y 600, a local hit
                                // height of 150 and offset 1 give (150 - 1) / 600 ≈ 0.248.
                                float delta = (skiroadhit.y-offset)/tdata.size.y;
                                SetHeights[y, x] = delta;
                                // Marks the cells SmoothTerrain may change; cells outside the
                                // collider keep their heights.
                                hit[y,x] = true;
                            }
                        }
                    }

                    if (numpasses > 0)
                    {
                        float[,] SetHeightSmooth = SmoothTerrain(SetHeights, numpasses, tdata.heightmapWidth, tdata.heightmapHeight, hit);
                        tdata.SetHeights(0, 0, SetHeightSmooth);
                    }
                    else
                    {
                        tdata.SetHeights(0, 0, SetHeights);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a world position to 0..1 across the terrain's size using the cached tdata, which one of
    /// the other methods must already have set.
    /// </summary>
    Vector3 GetNormalizedPositionRelativeToTerrain(Vector3 pos, Terrain terrain)
    {
        Vector3 terrainPos = pos - terrain.gameObject.transform.position;

        Vector3 normalizedPos = new Vector3();
        normalizedPos.x = terrainPos.x / tdata.size.x;
        normalizedPos.y = terrainPos.y / tdata.size.y;
        normalizedPos.z = terrainPos.z / tdata.size.z;

        return normalizedPos;
    }

    Vector3 GetRelativeTerrainPositionFromPos(Vector3 pos, Terrain terrain, int mapWidth, int mapHeight)
    {
        Vector3 normalizedPos = GetNormalizedPositionRelativeToTerrain(pos, terrain);
        // Scales the normalised position to heightmap cells and drops y; for example x 0.5 on a
        // 513-wide map gives 256.5.
        return new Vector3(normalizedPos.x * mapWidth, 0, normalizedPos.z * mapHeight);
    }

    /// <summary>
    /// Each pass replaces every hit cell with the mean of its own height and the average of the
    /// neighbours it samples, and copies other cells through. Example: 0.2 with neighbours
    /// averaging 0.4 becomes 0.3.
    /// </summary>
    private  float[,] SmoothTerrain(float[,] data, int Passes, int w, int h, bool[,] hit)
    {
        float[,] NewTerrainHeight = new float[h, w];
        float   maxheight         = 0.0f;

        while (Passes > 0)
        {
            Passes--;

            maxheight   = 0.0f;

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
	            {
                    if (hit[y,x])
                    {
                        int pixel       = 0;
                        float pixelvals = 0.0f;

                        if (x -1 > 0)
                        {
                            pixelvals += data[y,x-1];
                            pixel++;

                            if (y-1>0)
                            {
                                pixelvals += data[y-1,x-1];
                                pixel++;
                            }

                            if (y+1<h)
                            {
                                pixelvals += data[y+1,x-1];
                                pixel++;
                            }
                        }


                        if ((x+1)<w)
                        {
                            pixelvals += data[y,x+1];
                            pixel++;

                            if (y-1>0)
                            {
                                pixelvals += data[y-1,x+1];
                                pixel++;
                            }

                            if (y+1<h)
                            {
                                pixelvals += data[y+1,x+1];
                                pixel++;
                            }
                        }

                        if (y-1>0)
                        {
                            pixelvals += data[y-1,x];
                            pixel++;
                        }

                        if (y+1<h)
                        {
                            pixelvals += data[y+1,x];
                            pixel++;
                        }

                        NewTerrainHeight[y, x] = (data[y, x] + (pixelvals / (float)pixel)) * 0.5f;

                        if (NewTerrainHeight[y, x] > maxheight)
                        {
                            maxheight = NewTerrainHeight[y, x];
                        }
                    }
                    else
                    {
                        NewTerrainHeight[y, x] = data[y,x];
                    }
	            }
            }

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
	            {
                    // Results are copied back into data, the caller's array, so the next pass
                    // smooths the already smoothed grid.
                    data[y,x] = NewTerrainHeight[y,x];
                }
            }
        }

        // ConformTerrain only calls this when numpasses is positive; with zero passes the returned
        // array would stay all zeros.
        return NewTerrainHeight;
    }
}
