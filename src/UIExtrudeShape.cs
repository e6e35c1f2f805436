/*
 * Builds a 2D cross-section profile for extrusion: vertices, line segments as index pairs,
 * per-vertex 2D normals and one u texture coordinate per vertex. _CreateShape first links the
 * points into segments, closing the loop unless the shape is a line. It then rebuilds the vertices
 * so each segment owns its own indices, duplicating the vertex at any corner as sharp as
 * HardEdgeAngleTolerance or sharper. Normals and us are computed against that rebuilt list.
 * CreateNormals and CreateUs read verts through lines, so they must run after the rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UIExtrudeShape
{
	public Vector2[]		verts;
	public Vector2[]		normals;
	public float[]			us;
	public int[]			lines;
	public bool 			islooping;
	public bool				uvseamneedscorrecting;
	public float			HardEdgeAngleTolerance;
	
	public static UIExtrudeShape CreateShapeFromLine(Vector2[] NGonVerts, float HardEdgeAngleTolerance, float UOffset, float UTiling, bool CustomTexturing)
	{
		return _CreateShape(NGonVerts, HardEdgeAngleTolerance, UOffset, UTiling, CustomTexturing, true);
	}
	
	public static UIExtrudeShape CreateShapeFromNGon(Vector2[] NGonVerts, float HardEdgeAngleTolerance, float UOffset, float UTiling, bool CustomTexturing)
	{
		return _CreateShape(NGonVerts, HardEdgeAngleTolerance, UOffset, UTiling, CustomTexturing, false);
	}

    /// -----
	public static UIExtrudeShape _CreateShape(Vector2[] NGonVerts, float HardEdgeAngleTolerance, float UOffset, float UTiling, bool CustomTexturing, bool bLine)
	{
		UIExtrudeShape m_shape = new UIExtrudeShape();

		m_shape.verts		= NGonVerts;
		int numverts 		= m_shape.verts.Length;
		// A closed shape has one segment per vertex, the last joining back to vertex 0; a line
		// drops that closing segment.
		int numlines 		= numverts;
		m_shape.islooping 	= true;
		m_shape.HardEdgeAngleTolerance	= HardEdgeAngleTolerance;
		m_shape.uvseamneedscorrecting 	= false;

		if (bLine)
		{
			numlines--;
			m_shape.islooping = false;
		}
		

		m_shape.lines 		= new int[numlines*2]; // lines = 2 vert indexes

		CreateLines(ref m_shape, numverts, numlines);
		CreateLines2(ref m_shape, HardEdgeAngleTolerance);

		// The vertex count is read again because the rebuild can add vertices.
		numverts 	= m_shape.verts.Length;
		m_shape.normals 	= new Vector2[numverts];
		m_shape.us  		= new float[numverts];

		CreateNormals	(ref m_shape, numverts, HardEdgeAngleTolerance);
		CreateUs		(ref m_shape, numlines, UOffset, UTiling, CustomTexturing);

		return m_shape;
	}

    // -----
    private static void CreateLines(ref UIExtrudeShape m_shape, int numverts, int numlines)
	{
		int lcnt = 0;
		for (int i = 0; i < numlines; i++)
		{
			m_shape.lines[lcnt] 		= i;
			int next_point 				= i + 1;

			if (next_point >= numverts)
				next_point = 0;

			m_shape.lines[lcnt+1] 		= next_point;
			lcnt						+= 2;
		}
	}

    // -----
    private static void CreateLines2(ref UIExtrudeShape m_shape, float HardEdgeAngleTolerance)
	{
		 int numlines = m_shape.lines.Length/2;
		Vector2[] temp_normals = new Vector2[numlines];

		for (int i = 0 ; i < m_shape.lines.Length; i+=2)
		{
			Vector3 a = m_shape.verts[m_shape.lines[i]];
			Vector3 b = m_shape.verts[m_shape.lines[i+1]];
			float x = b.x - a.x;
			float y = b.y - a.y;
			// The normal is the segment direction turned a quarter turn, (dy, -dx), so a segment
			// running along +x gets a normal along -y.
			temp_normals[i>>1] = new Vector2(y,-x).normalized;
		}

		List<int> 	final_lines = new List<int>();
		List<Vector2>	final_verts = new List<Vector2>();

		int 	total_new_verts = 0;
		int 	cline 			= 0;

		for (int i = 0; i < m_shape.lines.Length; i+=2)
		{ 
			Vector3 a = m_shape.verts[m_shape.lines[i]];
			Vector3 b = m_shape.verts[m_shape.lines[i+1]];

			int line_index 		= i>>1;
			int next_line_index = line_index+1;

			if (next_line_index >= temp_normals.Length)
				next_line_index = 0;

			float angle 		= Vector3.Angle(temp_normals[line_index],temp_normals[next_line_index]);
			bool split_edge 	= false;

			if (angle >= HardEdgeAngleTolerance)
			{
				split_edge = true;
			}

			// The final segment is never split; for a closed shape the corner at the seam is
			// handled later in CreateNormals.
			if (i == m_shape.lines.Length - 2)
			{
				split_edge = false;
			}
			if (i == 0)
			{
				final_verts.Add(a);
			}
			
			int w1 = cline;
			int w2 = cline + 1;
			
			// Each segment's end point is appended as a new vertex, so even the seam of a closed
			// shape gets a separate copy of vertex 0. Example: a square with tolerance 45 splits
			// at three corners and ends with 8 vertices and lines (0,1), (2,3), (4,5), (6,7).
			final_verts.Add(b);
			
			final_lines.Add(w1);
			final_lines.Add(w2);

			cline += 1;

			if (split_edge)
			{
				total_new_verts ++;
				cline ++;
				// The duplicate becomes the start of the next segment, giving the corner two
				// vertices that each take one segment's normal.
				final_verts.Add(b);
			}
		}
		m_shape.verts = final_verts.ToArray();
		m_shape.lines = final_lines.ToArray();
	}

    // -----
	public static void CreateNormals(ref UIExtrudeShape m_shape, int numverts, float HardEdgeAngleTolerance)
	{
		int numlines = m_shape.lines.Length/2;
		Vector2[] temp_normals = new Vector2[numlines];

		for (int i = 0 ; i < m_shape.lines.Length; i+=2)
		{
			Vector3 a = m_shape.verts[m_shape.lines[i]];
			Vector3 b = m_shape.verts[m_shape.lines[i+1]];
			float x = b.x - a.x;
			float y = b.y - a.y;
			temp_normals[i>>1] = new Vector2(y,-x).normalized;
		}

		for (int v = 0; v < numverts; v++)
		{
			Vector2 total_n = Vector2.zero;
			int num_n = 0;

			for (int l = 0; l < m_shape.lines.Length; l++)
			{
				if (m_shape.lines[l] == v)
				{
					// A vertex's normal is the normalised mean of the normals of the segments
					// touching it, so a shared smooth corner gets the bisecting direction.
					total_n += temp_normals[l>>1];
					num_n ++;
				}
			}
			total_n /= (float)num_n;
			m_shape.normals[v] = total_n.normalized;
		}

		bool islooping = m_shape.islooping;
		if (islooping)
		{
			float angle 		= Vector3.Angle(temp_normals[0],temp_normals[temp_normals.Length-1]);
			bool split_edge 	= false;

			if (angle >= HardEdgeAngleTolerance)
			{
				split_edge = true;
			}
			// For a closed shape whose seam angle is below the tolerance, the first and last
			// vertices (the two copies of the seam) get the same averaged normal, and the shape is
			// flagged for seam correction.
			if (split_edge == false)
			{
				m_shape.uvseamneedscorrecting = true;
				Vector2 n0 = m_shape.normals[0];
				Vector2 n1 = m_shape.normals[numverts-1];
				Vector2 nav = (n0+n1)*0.5f;
				nav = nav.normalized;
				m_shape.normals[0] =  m_shape.normals[numverts-1] = nav;
			}
		}
	}

    // -----
    public static void CreateUs(ref UIExtrudeShape m_shape, int numlines, float UOffset, float UTiling, bool CustomTexturing)
	{
		if (CustomTexturing == false)
		{
			float total_length = 0;
			for (int l = 0; l < numlines*2; l+=2)
			{
				total_length += GetLineLength(ref m_shape, l);
			}
			// Dividing by -UTiling makes u run downward from UOffset by UTiling over the whole
			// outline. Example: UOffset 0, UTiling 1 and segments of length 1 and 3 make the total
			// -4, so u goes 0, -0.25, -1.
			total_length *= 1.0f/-UTiling;

			float lstart = UOffset;

			for (int l = 0; l < numlines*2; l+=2)
			{
				float line_length 		= GetLineLength(ref m_shape, l);
				int vindex				= m_shape.lines[l];
				int vindex2				= m_shape.lines[l+1];

				float l_end 			= lstart + line_length/total_length;

				m_shape.us[vindex]		= lstart;
				m_shape.us[vindex2]		= l_end;

				// Each segment starts where the previous one ended, so u is continuous across
				// shared vertices.
				lstart					= l_end;
			}
		}

		if (CustomTexturing == true)
		{
			float ucnt = 0;
			for (int l = 0; l < numlines*2; l+=2)
			{
				int vindex				= m_shape.lines[l];
				int vindex2				= m_shape.lines[l+1];

				// With custom texturing each segment spans u 0 to 1 on its own; a vertex shared by
				// two segments keeps the later write, which is the 0 from the following segment.
				m_shape.us[vindex]		= 0.0f;
				ucnt ++;
				m_shape.us[vindex2]		= 1.0f;
			}
		}
	}
	
	private static float GetLineLength(ref UIExtrudeShape m_shape, int index)
	{
		Vector2 a = m_shape.verts[m_shape.lines[index]];
		Vector2 b = m_shape.verts[m_shape.lines[index+1]];
		return (a-b).magnitude;
	}
}
