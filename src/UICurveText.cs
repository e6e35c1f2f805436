/*
 * Bends a Text's mesh by moving each vertex of the list from vh.Verts() up by m_TextCurve
 * evaluated at its horizontal position across the rect, scaled by m_curveScale. The reciprocal of
 * the rect width is recached whenever the rect changes size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework;

[RequireComponent(typeof(Text), typeof(RectTransform))]
public class UICurveText : BaseMeshEffect
{
	public AnimationCurve m_TextCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 0.0f );
	public float m_curveScale = 32;
	RectTransform m_rt;
	float m_xmult = 1;

	protected override void Awake()
	{
		base.Awake();
		m_rt = GetComponent<RectTransform>();
		OnRectTransformDimensionsChange();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		m_rt = GetComponent<RectTransform>();
		OnRectTransformDimensionsChange();
	}

	public override void ModifyMesh( VertexHelper vh )
	{
		int currVerts = vh.currentVertCount;

		if ( !IsActive() || currVerts == 0 )
			return;

		List<Vector3> verts = vh.Verts();

		for ( var i = 0; i < currVerts; ++i )
		{
			Vector3 curr_v = verts[i];
			// Adding pivot.x to x divided by width maps the left edge to 0 and the right edge to
			// 1. For example, pivot 0.5, width 200 and vertex x of -100 give 0.
			float curvePos = m_rt.pivot.x + curr_v.x * m_xmult;

            curr_v.y += m_TextCurve.Evaluate( curvePos ) * m_curveScale;
			verts[i] = curr_v;
		}
	}

	protected override void OnRectTransformDimensionsChange()
	{
		if ( m_rt == null )
		{
			m_rt = GetComponent<RectTransform>();
		}

		if ( m_rt != null )
			m_xmult = 1.0f / m_rt.rect.width;
	}
}
