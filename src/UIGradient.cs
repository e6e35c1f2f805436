/*
 * Multiplies each UI vertex colour by a gradient, so existing tint and alpha are kept. Without
 * normalised it uses only the gradient's two ends, chosen per vertex by its slot within its
 * four-vertex quad. With normalised, each vertex samples the gradient at its position across the
 * RectTransform's rect. ForceUpdate dirties the graphic's vertices so that ModifyMesh runs again.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class UIGradient : BaseMeshEffect
{
    public enum GradientDir
    {
        Vertical,
        Horizontal
    }

    public Gradient m_ColourGradient = new Gradient();
    public GradientDir gradientDir;
    public bool normalised;

    private RectTransform recttransform;
    private bool isText;

    protected override void Start()
    {
        recttransform = GetComponent<RectTransform>();

        if (GetComponent<Text>() != null)
        {
            isText = true;
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        // Also fetched here in case Start has not run yet.
        if (recttransform == null)
        {
            recttransform = GetComponent<RectTransform>();
        }

        var count = vh.currentVertCount;

        if (!IsActive() || count == 0 || recttransform == null)
        {
            return;
        }

        if (!normalised)
        {
            var colours = vh.Colours();

            var firstColour = m_ColourGradient.Evaluate( 0.0f );
            var secondColour = m_ColourGradient.Evaluate( 1.0f );

            // Set a vertex gradient if this is a non-normal gradient
            int vertA = 2;
            int vertB = 3;
            int vertC = 0;
            int vertD = 3;

            // Text uses a different pair of slots; horizontal, for example, colours slots 1 and 2
            // instead of 2 and 3.
            if (isText == true)
            {
                vertA = 2;
                vertB = 1;
                vertC = 0;
                vertD = 1;
            }

            for (int i = 0; i < count; ++i)
            {
                if (gradientDir == GradientDir.Horizontal)
                {
                    // i & 3 is the vertex's slot in its quad: vertex 6 is slot 2, so with the
                    // default slots it takes secondColour horizontally.
                    if ((i & 3) == vertA || (i & 3) == vertB)
                        colours[i] *= secondColour;
                    else
                        colours[i] *= firstColour;
                }
                else if (gradientDir == GradientDir.Vertical)
                {
                    if ((i & 3) == vertC || (i & 3) == vertD)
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

            var colours = vh.Colours();
            var verts = vh.Verts();

            for (int i = 0; i < count; i++)
            {
                if (gradientDir == GradientDir.Horizontal)
                {
                    // Remap turns a coordinate into 0..1 across the rect: with rect x of -50 and
                    // width 100, a vertex at x 0 gives t 0.5, the gradient's middle colour.
                    float t = UIHelpers.Remap( verts[i].x, min, max, 0.0f, 1.0f );
                    Color lerpcol = m_ColourGradient.Evaluate(t);

                    colours[i] *= lerpcol;
                }
                else if (gradientDir == GradientDir.Vertical)
                {
                    float t = UIHelpers.Remap( verts[i].y, min, max, 0.0f, 1.0f );
                    Color lerpcol = m_ColourGradient.Evaluate(t);

                    colours[i] *= lerpcol;
                }
            }
        }
    }

    public void ForceUpdate()
    {
        graphic.SetVerticesDirty();
    }
}
