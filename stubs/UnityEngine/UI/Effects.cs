// Stand-in for the Unity engine: the mesh effects (BaseMeshEffect, Shadow, Outline, PositionAsUV1) that rework a graphic's vertices.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null) m_Graphic = GetComponent<Graphic>();
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        /// <summary>
        /// Stored as given; Unity's Shadow limits each axis to plus or minus 600 and skips
        /// unchanged values.
        /// </summary>
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get { return m_UseGraphicAlpha; } set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); } }

        // Puts a tinted, offset copy of verts[start..end) in front of that range, so the copy is drawn first.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            var copies = new List<UIVertex>(end - start);
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                v.position = v.position + new Vector3(x, y, 0f);
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                copies.Add(v);
            }
            verts.InsertRange(start, copies);
        }

        protected void ModifyStream(VertexHelper vh, Vector2[] offsets)
        {
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int count = verts.Count;
            foreach (var offset in offsets) ApplyShadow(verts, m_EffectColor, verts.Count - count, verts.Count, offset.x, offset.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            ModifyStream(vh, new[] { m_EffectDistance });
        }
    }

    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            float x = effectDistance.x, y = effectDistance.y;
            ModifyStream(vh, new[] { new Vector2(x, y), new Vector2(x, -y), new Vector2(-x, y), new Vector2(-x, -y) });
        }
    }

    public class PositionAsUV1 : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                v.uv1 = new Vector4(v.position.x, v.position.y, 0f, 0f);
                vh.SetUIVertex(v, i);
            }
        }
    }
}
