/*
 * Text subclass that highlights spans written as "[...]". SetText records each bracket's character
 * index. Each mesh rebuild then hides the bracket glyphs, makes the enclosed glyphs opaque white
 * and works out a box per span, and the next Update moves one m_rects object onto each box. The
 * i-th "[" pairs with the i-th "]", and a character index times 4 is taken as its glyph's first
 * vertex.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Framework;

public class UICardText : UnityEngine.UI.Text
{
    [SerializeField]
    public GameObject[] m_rects;
    /// <summary>
    /// Character indices of each "[" and "]" in the last SetText string.
    /// </summary>
    private List<int> m_starts;
    private List<int> m_ends;

    public class boxdata
    {
        public Vector3 pos;
        public Vector2 size;
    }

    private boxdata[] m_boxdata;

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Set by the mesh rebuild; the rect move is put off to the next Update.
    /// </summary>
    bool updaterects = false;
    public void Update()
    {
        if (updaterects)
        {
            UpdateMyRects();
            updaterects = false;
        }
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        base.OnPopulateMesh(toFill);
        List<Vector3> verts = toFill.Verts();

        CalcBoxData(verts);

        if (m_starts != null && m_starts.Count > 0 && m_ends != null && m_starts.Count == m_ends.Count)
        {
            FudgeColours(toFill.Colours());
        }

        updaterects = true;
    }


    public void FudgeColours(List<Color32> cols)
    {
        for (int i = 0; i < m_starts.Count; i++)
        {
            // Example: a "[" at character 3 owns vertices 12..15.
            int st = m_starts[i] * 4;
            int en = m_ends[i] * 4;
            // Skips a pair if either bracket quad lies beyond the generated vertices.
            if (st + 4 > cols.Count || en + 4 > cols.Count)
                continue;

            // fully transparent for all four vertices of the bracket
            for (int j = 0; j < 4; j++)
            {
                Color32 col = cols[st + j];
                col.a = 0;
                cols[st + j] = col;
            }

            // Every glyph between the brackets becomes opaque white.
            for (int j = st+4; j < en; j++)
            {
                Color32 col = cols[j];
                col.r = 255;
                col.g = 255;
                col.b = 255;
                col.a = 255;
                cols[j] = col;
            }

            for (int j = 0; j < 4; j++)
            {
                Color32 col = cols[en + j];
                col.a = 0;
                cols[en + j] = col;
            }
        }
    }

    public void CalcBoxData(List<Vector3> verts)
    {
        if ( m_boxdata != null && m_starts != null && m_ends!=null && m_starts.Count == m_ends.Count)
        {
            int num = m_starts.Count;
            for (int i = 0; i < num; i++)
            {
                int st = m_starts[i] * 4;
                // Vertex 0 of the "[" quad is taken as top-left and vertex 2 of the "]" quad as
                // bottom-right.
                int en = m_ends[i] * 4 + 2;
                if (st < verts.Count && en < verts.Count)
                {
                    Vector3 topleft = verts[st];
                    Vector3 bottomright = verts[en];

                    topleft.x += 1;
                    bottomright.x -= 1;
                    topleft.y -= 1;
                    // Insets 1 unit per side: (10,20) to (50,4) becomes (11,19) to (49,5), size
                    // 38×14.
                    bottomright.y += 1;

                    Vector2 size = Vector2.zero;
                    size.x = bottomright.x - topleft.x;
                    size.y = topleft.y - bottomright.y;

                    m_boxdata[i].pos = topleft;
                    m_boxdata[i].size = size;
                }
                else
                {
                    // A span outside the mesh gets a zero box.
                    m_boxdata[i].pos = Vector2.zero;
                    m_boxdata[i].size = Vector2.zero;
                }
            }
        }
    }

    public void UpdateMyRects()
    {
        int visflags = 0;
        if (m_starts != null && m_ends != null && m_starts.Count == m_ends.Count)
        {
            int num = m_starts.Count;
            for (int i = 0; i < num; i++)
            {
                // One bit per span, so ShowObjects shows the first num rects; m_rects needs at
                // least one entry per span.
                visflags |= (1 << i);
                RectTransform rtrans = m_rects[i].GetComponent<RectTransform>();
                rtrans.localPosition = m_boxdata[i].pos;
                rtrans.sizeDelta = m_boxdata[i].size;
            }
        }
        UIHelpers.ShowObjects(m_rects, visflags);
    }

    public void SetText(string _originaltext)
    {
        // Boxes stay hidden until the next mesh rebuild places them.
        UIHelpers.ShowObjects(m_rects, 0);

        m_starts = UICardText.AllIndexesOf( _originaltext, "[" );
        m_ends = UICardText.AllIndexesOf( _originaltext, "]" );

        if (m_starts != null && m_ends != null && m_starts.Count == m_ends.Count)
        {
            int num = m_starts.Count;
            // Box data is resized only when the bracket counts match.
            m_boxdata = new boxdata[num];

            for (int i = 0; i < num; i++)
            {
                m_boxdata[i] = new boxdata();
            }
        }

        text = _originaltext;
        this.SetVerticesDirty();
    }

    /// <summary>
    /// Finds non-overlapping occurrences by jumping past each match; returns null for an empty
    /// search value.
    /// </summary>
    public static List<int> AllIndexesOf(string str, string value)
    {
        if (string.IsNullOrEmpty(value))
            return null;
        List<int> indexes = new List<int>();
        int index = 0;
        while (true)
        {
            index = str.IndexOf(value, index);
            if (index == -1)
                return indexes;
            indexes.Add(index);
            index += value.Length;
        }
    }
}
