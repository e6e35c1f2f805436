/*
 * Drives a slot-machine reel. It builds a textured ring mesh when enabled and rotates the object
 * each frame from a fractional slot position, m_wheelpos. CreateWheel extrudes a circular profile,
 * bakes in the m_rot rotation, then tiles one icon per segment from a 4 x 4 sheet chosen by
 * m_fruits. SpinWheel picks a target slot showing the requested icon, and SpinToWin loads a
 * three-key curve from the current position to that slot. UpdateSpin plays that curve over
 * spintime while busy blocks new spins, and Start must have filled keys before any spin is
 * requested.
 */
using System;
using UnityEngine;



public class BanditWheelMesh : MonoBehaviour
{
    private Mesh m_mesh = null;



    //rotation!
    public float m_wheelpos = 0.0f;
    /// <summary>
    /// m_startpos and m_targetpos are slot positions written by SpinToWin; the nudge branch of
    /// UpdateSpin lerps between them.
    /// </summary>
    public float m_startpos = 0.0f;
    public float m_targetpos = 0.0f;

    /// <summary>
    /// Elapsed time of the current spin; UpdateSpin compares it with spintime to decide when the
    /// spin ends.
    /// </summary>
    public float curspintime = 0.0f;   //seconds
    /// <summary>
    /// Set by SpinToWin and cleared by UpdateSpin when the spin ends; while it is set, SpinWheel
    /// and SpinToWin ignore calls.
    /// </summary>
    public bool busy = false;
    /// <summary>
    /// Makes UpdateSpin use smoothstep interpolation instead of the curve; SpinToWin and the end of
    /// a spin both clear it.
    /// </summary>
    public bool isnudge = false;

    /// <summary>
    /// Filled in Start from key1..key3; SpinToWin only rewrites the values, so the key times stay
    /// as configured in those fields.
    /// </summary>
    Keyframe[] keys;

    private float m_Angle = 360;
    private float m_AngleOffset = 45.0f;
    public float m_ysize = 128;
    public float m_diameter = 256;
    /// <summary>
    /// Number of icon segments around the reel; the ring is built from m_Divisions * ydiv profile
    /// points, so each segment spans ydiv quads.
    /// </summary>
    public int m_Divisions = 16;
    /// <summary>
    /// xdiv is passed as the first argument of CreateBentExtrudePath and is also the number of
    /// columns MapUV splits each icon into.
    /// </summary>
    [Range(1, 8)]
    public int xdiv = 1;
    [Range(1, 8)]
    public int ydiv = 8;
    private float m_ScaleX = 1.0f;
    private float m_ScaleY = 1.0f;

    private float m_HardEdgeAngleTolerance = 45.0f;
    private bool m_RecalcNormals = true;

    /// <summary>
    /// Euler rotation that CombineMeshes bakes into the mesh vertices in _ExtrudeTube.
    /// </summary>
    public Vector3 m_rot = new Vector3(0, 0, 90);

    public enum BanditIcons
    {
        Lemon= 0, Melon, Orange, Cherry, Apple, Bar, Grape, Banana, Symbol
    };

    /// <summary>
    /// Icon for each reel slot; GetFruitAtIndex wraps indices by numslots, so this array needs at
    /// least numslots entries.
    /// </summary>
    public BanditIcons[] m_fruits =
        new BanditIcons[]
    { BanditIcons.Lemon, BanditIcons.Melon, BanditIcons.Orange, BanditIcons.Cherry, BanditIcons.Apple, BanditIcons.Bar, BanditIcons.Grape, BanditIcons.Banana,
      BanditIcons.Lemon, BanditIcons.Melon, BanditIcons.Orange, BanditIcons.Cherry, BanditIcons.Apple, BanditIcons.Bar, BanditIcons.Grape, BanditIcons.Banana
    };

    public int numslots = 16;
    public float spintime = 3.5f;
    public AnimationCurve m_wheelcurve = new AnimationCurve();

    /// <summary>
    /// Only the times and tangents of these keys reach the curve; SpinToWin overwrites each value
    /// before use.
    /// </summary>
    public Keyframe key1 = new Keyframe(0.0f, 16.0f * 2.5f, 0.0f, 0.0f);
    public Keyframe key2 = new Keyframe(0.9f, 1.75f, 17.1545f, 17.1545f);
    public Keyframe key3 = new Keyframe(1.0f, 2.0f, 0.0f, 0.0f);


    // Use this for initialization
    void Start()
    {
        keys = new Keyframe[3];
        keys[0] = key1;
        keys[1] = key2;
        keys[2] = key3;
    }

    public void OnEnable()
    {
        CreateWheel();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateSpin();

        // The position wraps into [0,16) and is remapped from slot units to degrees around X; this
        // 16 is fixed and does not follow numslots.
        float wheelpos = Mathf.Repeat(m_wheelpos, 16.0f);
        wheelpos = UIHelpers.Remap(wheelpos, 0, 16, 0, 360);

        Quaternion qt = Quaternion.Euler(wheelpos, 0, 0);
        transform.rotation = qt;
    }

    public BanditIcons GetFruitAtPosition(float wheelpos)
    {
        // Floors toward negative infinity, so 3.9 reads slot 3 and -0.5 reads slot -1, which
        // GetFruitAtIndex wraps to 15.
        int itemindex = Mathf.FloorToInt(wheelpos);
        return GetFruitAtIndex(itemindex);
    }

    public BanditIcons GetFruitAtIndex(int index)
    {
        // C# % keeps the sign of the dividend, so -3 % 16 is -3; adding numslots then gives 13.
        index = index % numslots;
        if (index <0)
        {
            index = index + numslots;
        }
        return m_fruits[index];
    }

    public void SpinWheel(BanditIcons desiredfruit, int direction, float desiredspintime, int minspinval)
    {
        if(busy == false)
        {
            // The search starts minspinval slots away in the spin direction, so the reel passes at
            // least that many slots before it stops.
            int dirmodifier = minspinval;
            if (direction < 0)
            {
                dirmodifier = -dirmodifier;
            }
            int itemindex = Mathf.FloorToInt(m_wheelpos);
            itemindex = itemindex + dirmodifier;
            int count = 0;
            // Example: at m_wheelpos 2.4, direction 1 and minspinval 32, the search starts at 34
            // (Orange, slot 2) and steps to 37 for Bar.
            while (GetFruitAtIndex(itemindex) != desiredfruit)
            {
                if (direction < 0)
                {
                    itemindex--;
                }
                else
                {
                    itemindex++;
                }

                count++;
                // After more than numslots steps the icon cannot be in m_fruits, so the spin falls
                // back to the unadjusted start index.
                if (count > numslots)
                {
                    itemindex = Mathf.FloorToInt(m_wheelpos) + dirmodifier;
                    break;
                }
            }

            SpinToWin(itemindex, desiredspintime, direction);
        }
    }

    public void SpinToWin(int itemindex, float desiredspintime , int direction)
    {
        if(busy == false)
        {
            busy = true;
            isnudge = false;

            m_startpos = m_wheelpos;
            m_targetpos = (float)itemindex;

            // The first key starts the curve at the current position, so the reel continues
            // without a jump.
            keys[0].value = m_startpos;
            if(direction <0)
            {
                // The middle key passes the target by a quarter slot in the spin direction, and
                // the last key settles back onto it.
                keys[1].value = m_targetpos - 0.25f;
            }
            else
            {
                keys[1].value = m_targetpos + 0.25f;
            }
            keys[2].value = m_targetpos;
            m_wheelcurve.keys = keys;
            curspintime = 0;
            spintime = desiredspintime;
        }
    }

    public void UpdateSpin()
    {
        if (busy)
        {
            // Normalized progress; the curve is sampled before time advances, so the first frame
            // of a spin returns the start position.
            float percentage = curspintime * (1.0f / spintime);
            //if its a nudge use smoothstep otherwise use curve
            if (isnudge)
            {
                percentage = Mathf.SmoothStep(0.0f, 1.0f, percentage);
                m_wheelpos = Mathf.Lerp(m_startpos, m_targetpos, percentage);
            }
            else
            {
                // With the default key times, the reel reaches the overshoot at 90% of spintime
                // and settles on the target at 100%.
                m_wheelpos = m_wheelcurve.Evaluate(percentage);
            }


            curspintime += Time.deltaTime;

            if (curspintime >= spintime)
            {
                // When the spin finishes, the position snaps to the whole target slot and busy
                // clears so the next spin can start.
                m_wheelpos = Mathf.Floor(m_targetpos);
                curspintime = spintime;
                busy = false;
                isnudge = false;
            }
        }
    }

    public void CreateWheel()
    {
        // ExtrudeTube fills m_mesh; the uv array read next comes from the mesh returned by
        // MakeMeshQuadsUnique, whose quad layout MapUV indexes.
        ExtrudeTube(m_diameter);
        m_mesh = MeshHelpers.MakeMeshQuadsUnique(m_mesh);

        Vector2[] uvs = m_mesh.uv;
        // Column stride for MapUV: one column of the ring holds m_Divisions * ydiv quads.
        int key = m_Divisions * ydiv;
        for (int i = 0; i < m_Divisions; i++)
        {

            int centerindex = i * ydiv;
            //the icon sheet is 4 x 4 icons
            int fruittouse = 15;
            // Segments past the end of m_fruits use sheet cell 15, the last of the 16 cells.
            if (i < m_fruits.Length)
            {
                fruittouse = (int)m_fruits[i];
            }

            Vector4 uv = GetFruitUV(fruittouse);
            MapUV(centerindex, uvs, uv, xdiv, ydiv, key);
        }
        // The uv array is edited locally and written back once, after every segment has been
        // mapped.
        m_mesh.uv = uvs;

        MeshFilter mf = GetComponent<MeshFilter>();
        mf.sharedMesh = m_mesh;
    }

    /// <summary>
    /// maps the uv of a whole face across
    /// the quads of one wheel segment
    /// </summary>
    /// <param name="faceindex">index of first uv value of face being mapped</param>
    /// <param name="uvs">array containing all faces</param>
    /// <param name="wholefaceuv">uv of whole face to tile 
    ///  .x = left. (min,)
    ///  .y = top (,min)
    ///  .z = right (,,max)
    ///  .w = bottom
    /// </param>
    /// <param name="numfacex">number of faces across to create in x</param>
    /// <param name="numfacey">number of faces down to create in y</param>
    /// <param name="faceModX">index stride between columns of faces</param>
    public void MapUV(int faceindex, Vector2[] uvs, Vector4 wholefaceuv, int numfacex, int numfacey, int faceModX)
    {
        //for each face across
        //for each face down

        //foreach face
        //calculate uv
        //set uv
        float curleft = wholefaceuv.x;
        float right = wholefaceuv.z;
        float facewidth = (right - curleft) / numfacex;

        Vector4 uv = wholefaceuv;
        for (int i = 0; i < numfacex; i++)
        {
            float top = wholefaceuv.y;
            float bot = wholefaceuv.w;
            // Example: with wholefaceuv y 0.5, w 0.74 and numfacey 8, each row spans 0.03 in v.
            float faceheight = (bot - top) / numfacey;
            //moving left to right
            uv.x = curleft;
            uv.z = curleft + facewidth;
            for (int j = 0; j < numfacey; j++)
            {

                uv.y = top;
                uv.w = top + faceheight;


                //find the index
                int centerindex = ((numfacex - 1) * faceModX) - (i * faceModX);
                int yfaceindex = (numfacey - 1 )- j;
                MeshHelpers.SetQuadUV_UnqiueQuads(faceindex + centerindex + yfaceindex, uvs, uv);

                top += faceheight;
            }
            curleft += facewidth;
        }
    }

    public Vector4 GetFruitUV(int fruit)
    {
        // Each cell of the 4 x 4 sheet is 0.25 of the texture; fruit & 3 picks the column and
        // fruit >> 2 the row, with rows counted down from v 0.75.
        float dimension = 128.0f / 512.0f;
        Vector4 uv = Vector4.zero;
        float x = (fruit & 0x3) * dimension;
        float y = 0.75f - (fruit>>2) * dimension;
        // Example: fruit 5 (Bar) gives x 0.25, y 0.5, z 0.49, w 0.74; the 0.01 trims the right and
        // upper edge of the cell.
        float x2 = x + dimension - 0.01f;
        float y2 = y + dimension - 0.01f;
        uv.x = x;
        uv.y = y;
        uv.z = x2;
        uv.w = y2;
        return uv;
    }

    public void ExtrudeTube(float outer)
    {
        Vector3 top = new Vector3(0.0f, m_ysize * 0.5f, 0.0f);
        Vector3 bot = new Vector3(0.0f, -m_ysize * 0.5f, 0.0f);
        // Straight path along Y from +m_ysize/2 to -m_ysize/2, divided by xdiv.
        OrientedPoint[] ypath = PrimitiveMaker.CreateBentExtrudePath(xdiv, top, bot, null, 0.0f);
        _ExtrudeTube(outer, ypath, m_Divisions * ydiv);
    }

    public void _ExtrudeTube(float outer, OrientedPoint[] YPath, int divs)
    {
        int numpts = divs;
        Vector2 controlPt = Vector2.zero;

        // The start angle is rebuilt on every call from the step size plus a fixed offset; for 128
        // points it is 2.8125 + 191.25 = 194.0625 degrees.
        m_AngleOffset = 360.0f / numpts;
        m_AngleOffset += 191.25f;

        float offset = m_AngleOffset;

        float anglestep = m_Angle / divs;
        Vector2[] path2D = new Vector2[numpts];
        for (int i = 0; i < numpts; i++)
        {
            // Each point lies at distance outer from the origin; with m_Angle at 360 the points go
            // once around the full circle.
            float angle = ((float)Mathf.Deg2Rad) * (anglestep * i + offset);

            float sinAngle = Mathf.Sin(angle);
            float cosAngle = Mathf.Cos(angle);

            controlPt.x = m_ScaleX * (outer * sinAngle);
            controlPt.y = m_ScaleY * (outer * cosAngle);

            path2D[i] = controlPt;
        }
        // Reversing the point order reverses the winding of the profile handed to
        // CreateShapeFromNGon.
        Array.Reverse(path2D);

        bool zflip = false;
        float ypos = 0.0f;
        float scale = 1.0f;
        float uvYOffset = 1.0f;
        UIExtrudeShape shape = UIExtrudeShape.CreateShapeFromNGon(path2D,
                    m_HardEdgeAngleTolerance,
                    ypos,
                    scale,
                    zflip);


        //adjusted from spline extruder
        Mesh tube = new Mesh();
        SplineExtruder.Extrude(tube, shape, YPath, true, uvYOffset, m_RecalcNormals);

        CombineInstance[] combineInstances = new CombineInstance[1];

        combineInstances[0].mesh = tube;
        combineInstances[0].transform = Matrix4x4.identity;

        // This rotation replaces the identity set above, and CombineMeshes bakes it into the
        // vertices because useMatrices is true.
        Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(m_rot), Vector3.one);
        combineInstances[0].transform = m;

        // An existing m_mesh is cleared and refilled rather than replaced.
        if (m_mesh == null)
        {
            m_mesh = new Mesh();
        }

        m_mesh.Clear();
        bool mergeSubmeshes = true;
        bool useMatrices = true;
        m_mesh.CombineMeshes(combineInstances, mergeSubmeshes, useMatrices);

    }
}
