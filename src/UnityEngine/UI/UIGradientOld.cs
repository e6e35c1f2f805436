/*
 * Tints UI vertices between two fixed colours, vertex1 and vertex2, by multiplying the existing
 * vertex colours. Without normalised, each vertex takes one colour outright, based on its slot in
 * its four-vertex quad. With normalised, its coordinate across the RectTransform's rect drives a
 * linear blend. The class is declared inside UnityEngine.UI, so it reaches the project's UIHelpers
 * through global::.
 */
using Framework;
using UnityEngine;

namespace UnityEngine.UI
{
    public class UIGradientOld : BaseMeshEffect
    {
        public enum GradientDir
        {
            Vertical,
            Horizontal
        }

        public Color vertex1 = Color.white;
        public Color vertex2 = Color.black;
        public GradientDir gradientDir;
        public bool normalised;

        private RectTransform recttransform;
        private bool isText;

        protected override void Start()
        {
            recttransform = GetComponent<RectTransform>();

            if( GetComponent<Text>() != null )
            {
                isText = true;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            // Also fetched here in case Start has not run before the first mesh rebuild.
            if( recttransform == null )
            {
                recttransform = GetComponent<RectTransform>();
            }

            var count = vh.currentVertCount;

            if( !IsActive() || count == 0 || recttransform == null )
            {
                return;
            }

            var colours = vh.Colours();
            var firstColour = vertex1;
            var secondColour = vertex2;

            if( !normalised )
            {
                // Set a vertex gradient if this is a non-normal gradient
                int vertA = 2;
                int vertB = 3;
                int vertC = 0;
                int vertD = 3;

                // Text swaps the slots: horizontal takes vertex2 on slots 1 and 2 and vertical on
                // slots 2 and 3, against 2, 3 and 0, 3 otherwise.
                if( isText == true )
                {
                    vertA = 2;
                    vertB = 1;
                    vertC = 2;
                    vertD = 3;
                }

                for( var i = 0; i < count; ++i )
                {
                    if( gradientDir == GradientDir.Horizontal )
                    {
                        if( (i & 3) == vertA || (i & 3) == vertB )
                            colours[i] *= secondColour;
                        else
                            colours[i] *= firstColour;
                    }
                    else if( gradientDir == GradientDir.Vertical )
                    {
                        // Vertex 4 sits in slot 0, so the default vertical rule gives it vertex2,
                        // while for Text it gets vertex1.
                        if( (i & 3) == vertC || (i & 3) == vertD )
                            colours[i] *= secondColour;
                        else
                            colours[i] *= firstColour;
                    }
                }
            }
            else
            {
                // We have to lerp in a normalised gradient
                var min = (gradientDir == GradientDir.Vertical) ? recttransform.rect.y : recttransform.rect.x;
                var max = (gradientDir == GradientDir.Vertical) ? recttransform.rect.y + recttransform.rect.height : recttransform.rect.x + recttransform.rect.width;

                var verts = vh.Verts();

                for( var i = 0; i < count; i++ )
                {
                    if( gradientDir == GradientDir.Horizontal )
                    {
                        float t = global::UIHelpers.Remap(verts[i].x, min, max, 0.0f, 1.0f);
                        // Horizontal blends from vertex1 at the rect's left edge to vertex2 at the
                        // right.
                        Color lerpcol = Color.Lerp(firstColour, secondColour, t);

                        colours[i] *= lerpcol;
                    }
                    else if( gradientDir == GradientDir.Vertical )
                    {
                        float t = global::UIHelpers.Remap(verts[i].y, min, max, 0.0f, 1.0f);
                        // Vertical blends the other way: t 0 at rect.y gives vertex2, the top edge
                        // (t 1) gives vertex1, and halfway gives their midpoint, grey with the
                        // defaults.
                        Color lerpcol = Color.Lerp(secondColour, firstColour, t);

                        colours[i] *= lerpcol;
                    }
                }
            }
        }
    }
}
