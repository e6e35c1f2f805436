/*
 * Splits a simple 2D polygon into triangles by ear clipping. Triangulate first orders the vertex
 * indices counter-clockwise using the signed area from Area. It then repeatedly cuts off a convex
 * corner whose triangle contains no other remaining vertex (Snip with InsideTriangle), adding
 * three indices per cut until two vertices remain. A simple polygon of n points yields n - 2
 * triangles.
 */
using System.Collections.Generic;
using UnityEngine;

/// Class defines a simple triangulator.
public class Triangulator
{
	private List<Vector2> m_points;

    /// -----
    public Triangulator(Vector2[] points) 
	{
		m_points            = new List<Vector2>(points);
	}

    /// -----
	public int[] Triangulate()
	{
		List<int> indices = new List<int>();

		int n = m_points.Count;
		if (n < 3) 
		{
			return indices.ToArray();
		}

		int[] V = new int[n];
		// A positive shoelace area means the points are counter-clockwise, so indices are kept;
		// otherwise they are reversed, so Snip's convexity test always means the same thing.
		if (Area() > 0) 
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = v;
			}
		} 
		else 
		{
			for (int v = 0; v < n; v++)
			{
				V[v] = (n - 1) - v;
			}
		}

		int nv = n;
		// Limits attempts: if 2 × nv corners in a row fail to clip, as with a self-intersecting
		// outline, the triangles found so far are returned.
		int count = 2 * nv;

		int ii = 0;
		for (int v = nv - 1; nv > 2; ) 
		{
			if (count-- <= 0)
			{
				return indices.ToArray();
			}

			int u = v;
			if (nv <= u)
			{
				u = 0;     /* previous */
			}

			v = u + 1;
			if (nv <= v)
			{
				v = 0;     /* new v    */
			}

			int w = v + 1;
			if (nv <= w)
			{
				w = 0;     /* next     */
			}

			if (Snip(u, v, w, nv, V)) 
			{
				int a = V[u];
				int b = V[v];
				int c = V[w];
				indices.Add(a);
				indices.Add(b);
				indices.Add(c);
				ii++;
				int s = v;
				// The clipped corner is removed by shifting the later indices down one place.
				for (int t = v + 1; t < nv; t++) 
				{
					V[s] = V[t];
					s++;
				}
				nv--;
				count = 2 * nv;
			}
		}

		// Reversing the whole list flips every triangle to clockwise order.
		indices.Reverse();
		return indices.ToArray();
	}

    /// -----
	private float Area ()
	{
		int n = m_points.Count;
		float A = 0.0f;
		for (int p = n - 1, q = 0; q < n; p = q++) 
		{
			Vector2 pval = m_points[p];
			Vector2 qval = m_points[q];
			A += pval.x * qval.y - qval.x * pval.y;
		}
		return (A * 0.5f);
	}

    /// -----
	private bool Snip (int u, int v, int w, int n, int[] V)
	{
		int p;
		Vector2 A = m_points[V[u]];
		Vector2 B = m_points[V[v]];
		Vector2 C = m_points[V[w]];

		// A cross product below Mathf.Epsilon means the corner is reflex or the three points are
		// collinear, so it cannot be clipped.
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x)))) 
		{
            return false;
        }
			
		for (p = 0; p < n; p++) 
		{
			if ((p == u) || (p == v) || (p == w))
			{
				continue;
			}
			Vector2 P = m_points[V[p]];
			if (InsideTriangle(A, B, C, P))
			{
				return false;
			}
		}

		return true;
	}

    /// -----
	private bool InsideTriangle (Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		float cCROSSap, bCROSScp, aCROSSbp;

		ax = C.x - B.x;  ay = C.y - B.y;
		bx = A.x - C.x;  by = A.y - C.y;
		cx = B.x - A.x;  cy = B.y - A.y;
		apx= P.x - A.x;  apy= P.y - A.y;
		bpx= P.x - B.x;  bpy= P.y - B.y;
		cpx= P.x - C.x;  cpy= P.y - C.y;

		aCROSSbp = ax*bpy - ay*bpx;
		cCROSSap = cx*apy - cy*apx;
		bCROSScp = bx*cpy - by*cpx;

		// Edges count as inside, so a remaining vertex lying on the candidate triangle's border
		// also blocks the clip.
		return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
}
