// Stand-in for the Unity engine: Text, a string graphic with font settings and estimated preferred sizes.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        static readonly Regex s_RichTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        /// <summary>
        /// Best fit, font style and the font itself only mark the graphic dirty here, and the
        /// layout below never changes size for them. Unity's text generator measures glyphs from
        /// the font and style, and with best fit shrinks the font so the text fits.
        /// </summary>
        [SerializeField] bool m_BestFit;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { if (m_FontStyle == value) return; m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { if (m_Alignment == value) return; m_Alignment = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool supportRichText { get { return m_RichText; } set { if (m_RichText == value) return; m_RichText = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { if (m_BestFit == value) return; m_BestFit = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public float lineSpacing { get { return m_LineSpacing; } set { if (m_LineSpacing == value) return; m_LineSpacing = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { if (m_HorizontalOverflow == value) return; m_HorizontalOverflow = value; SetVerticesDirty(); SetLayoutDirty(); } }

        public override Texture mainTexture
        {
            get
            {
                if (m_Font != null && m_Font.material != null && m_Font.material.mainTexture != null) return m_Font.material.mainTexture;
                return m_Material != null ? m_Material.mainTexture : s_WhiteTexture;
            }
        }

        // Without a font rasteriser, every character is taken as a box half the font size wide and one line high.
        float CharWidth { get { return m_FontSize * 0.5f; } }
        float LineHeight { get { return m_FontSize * m_LineSpacing; } }

        string VisibleText { get { return m_RichText ? s_RichTextTag.Replace(m_Text, "") : m_Text; } }

        string[] LayoutLines(float width)
        {
            var paragraphs = VisibleText.Replace("\r", "").Split('\n');
            if (m_HorizontalOverflow == HorizontalWrapMode.Overflow || width <= 0f) return paragraphs;
            int perLine = Mathf.Max(1, Mathf.FloorToInt(width / CharWidth));
            var lines = new System.Collections.Generic.List<string>();
            foreach (var paragraph in paragraphs)
            {
                var rest = paragraph;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines.ToArray();
        }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in LayoutLines(0f)) longest = Mathf.Max(longest, line.Length);
                return longest * CharWidth;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                return LayoutLines(rt != null ? rt.rect.width : 0f).Length * LineHeight;
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (m_Font == null || string.IsNullOrEmpty(m_Text)) return;
            var r = GetPixelAdjustedRect();
            var lines = LayoutLines(r.width);
            int column = (int)m_Alignment % 3, row = (int)m_Alignment / 3;
            float blockHeight = lines.Length * LineHeight;
            float top = row == 0 ? r.yMax : (row == 1 ? r.center.y + blockHeight * 0.5f : r.yMin + blockHeight);
            for (int l = 0; l < lines.Length; l++)
            {
                float lineWidth = lines[l].Length * CharWidth;
                float x = column == 0 ? r.xMin : (column == 1 ? r.center.x - lineWidth * 0.5f : r.xMax - lineWidth);
                float yMax = top - l * LineHeight, yMin = yMax - m_FontSize;
                for (int c = 0; c < lines[l].Length; c++, x += CharWidth)
                    if (!char.IsWhiteSpace(lines[l][c])) AddGlyph(vh, x, yMin, x + CharWidth, yMax);
            }
        }

        // Glyph quads go top-left, top-right, bottom-right, bottom-left, the corner order of Unity's text meshes.
        void AddGlyph(VertexHelper vh, float xMin, float yMin, float xMax, float yMax)
        {
            int start = vh.currentVertCount;
            Color32 c = color;
            // Each quad here maps the whole 0 to 1 texture range. Unity takes each glyph's UV
            // rectangle from the font atlas.
            vh.AddVert(new Vector3(xMin, yMax), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(xMax, yMax), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(xMax, yMin), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(xMin, yMin), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }
    }
}
