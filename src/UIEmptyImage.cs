/*
 * Clears the mesh on every rebuild, so this Graphic renders nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEmptyImage : Graphic
{
    protected override void OnPopulateMesh( VertexHelper vh )
    {
        vh.Clear();
    }
}
