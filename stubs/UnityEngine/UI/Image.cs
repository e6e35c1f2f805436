// Stand-in for the Unity engine: Image (a sprite graphic with fill settings) and RawImage (a texture graphic).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;
        Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { if (m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); }
        }

        public Type type { get { return m_Type; } set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { if (m_FillMethod == value) return; m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { value = Mathf.Clamp01(value); if (m_FillAmount == value) return; m_FillAmount = value; SetVerticesDirty(); } }
        public bool fillClockwise { get { return m_FillClockwise; } set { if (m_FillClockwise == value) return; m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get { return m_FillOrigin; } set { if (m_FillOrigin == value) return; m_FillOrigin = value; SetVerticesDirty(); } }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                var c = canvas;
                return spritePixelsPerUnit / (c != null ? c.referencePixelsPerUnit : 100f);
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if (overrideSprite != null) return overrideSprite.texture;
                if (material != null && material.mainTexture != null) return material.mainTexture;
                return s_WhiteTexture;
            }
        }

        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0f; } }
        public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0f; } }

        public override void SetNativeSize()
        {
            if (overrideSprite == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
            SetAllDirty();
        }

        /// <summary>
        /// This stub always draws a single quad from the sprite's outer UV. Sliced and Tiled types
        /// are drawn as Simple, and only Horizontal and Vertical fills are cut, so a radial fill
        /// shows the whole image at any amount above zero and fillClockwise has no effect. Unity
        /// builds nine-slice, tiled and radial-wedge meshes for these cases.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            var outer = Sprites.DataUtility.GetOuterUV(overrideSprite);
            Vector2 min = new Vector2(r.xMin, r.yMin), max = new Vector2(r.xMax, r.yMax);
            Vector2 uvMin = new Vector2(outer.x, outer.y), uvMax = new Vector2(outer.z, outer.w);
            if (m_PreserveAspect && overrideSprite != null && overrideSprite.rect.height > 0f && r.height > 0f)
            {
                float spriteRatio = overrideSprite.rect.width / overrideSprite.rect.height;
                if (spriteRatio > r.width / r.height) { float h = r.width / spriteRatio; min.y = r.center.y - h * 0.5f; max.y = min.y + h; }
                else { float w = r.height * spriteRatio; min.x = r.center.x - w * 0.5f; max.x = min.x + w; }
            }
            if (m_Type == Type.Filled && (m_FillMethod == FillMethod.Horizontal || m_FillMethod == FillMethod.Vertical))
            {
                int axis = m_FillMethod == FillMethod.Horizontal ? 0 : 1;
                bool fromEnd = m_FillOrigin == 1;
                float size = (max[axis] - min[axis]) * m_FillAmount, uvSize = (uvMax[axis] - uvMin[axis]) * m_FillAmount;
                if (fromEnd) { min[axis] = max[axis] - size; uvMin[axis] = uvMax[axis] - uvSize; }
                else { max[axis] = min[axis] + size; uvMax[axis] = uvMin[axis] + uvSize; }
            }
            if (m_Type == Type.Filled && m_FillAmount <= 0f) return;
            AddQuad(vh, min, max, color, uvMin, uvMax);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); }
        }

        public Rect uvRect { get { return m_UVRect; } set { if (m_UVRect.Equals(value)) return; m_UVRect = value; SetVerticesDirty(); } }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                if (material != null && material.mainTexture != null) return material.mainTexture;
                return s_WhiteTexture;
            }
        }

        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // Unity rounds each size to a whole number with Mathf.RoundToInt; this stub keeps the
            // fraction, so a 256-wide texture with a uvRect width of 0.3 gives 76.8 rather than
            // 77.
            rt.sizeDelta = new Vector2(tex.width * m_UVRect.width, tex.height * m_UVRect.height);
            SetAllDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            AddQuad(vh, new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax), color, new Vector2(m_UVRect.xMin, m_UVRect.yMin), new Vector2(m_UVRect.xMax, m_UVRect.yMax));
        }
    }
}
