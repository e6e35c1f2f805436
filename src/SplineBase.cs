using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Spline class to handle spline algorithms and update
/// </summary>
[ExecuteInEditMode]
public class SplineBase : MonoBehaviour
{
	/// <summary>
	/// Show the spline path line
	/// </summary>
	public bool m_ShowSplinePath = true;

	/// <summary>
	/// Show the spline direction indicator
	/// </summary>
	public bool m_ShowSplineDirection = true;

	/// <summary>
	/// 2D spline, will create 3D points that are on a flat plane
	/// </summary>
	public bool m_Is2D = false;

	/// <summary>
	/// Looping spline, whether to join the end to the start of the spline
	/// </summary>
	public bool m_IsLooping = false;

	/// <summary>
	/// Optimise Tolerance - The bigger the number, the less segments/polygons it will create. Use smaller numbers if the spline has tight bends.
	/// </summary>
	[Range(10, 500), Tooltip("Optimise Tolerance - The bigger the number, the less segments/polygons it will create. Use smaller numbers if the spline has tight bends.")]
	public float m_OptimiseTolerance = 70.0f;

	/// <summary>
	/// Optimised Min Step - The minimum size of segment on the spline.  The bigger the number, the less segments/polys it will create. Use smaller numbers if the spline has tight bends.
	/// </summary>
	[Range(0.1f, 10.0f), Tooltip("Optimised Min Step - The minimum size of segment on the spline. The bigger the number, the less segments/polys it will create. Use smaller numbers if the spline has tight bends.")]
	public float m_OptimisedMinStep = 0.25f;

	/// <summary>
	/// Debug Show the Spline Points.
	/// </summary>
	public bool m_ShowSplinePoints = false;
	/// <summary>
	/// Debug Show the Spline Control Points (curve tangent points).
	/// </summary>
	public bool m_ShowControlPoints = false;

	/// <summary>
	/// The spline is initialised.
	/// </summary>
	private bool m_IsInitialised = false;
	/// <summary>
	/// Has the spline been modified in anyway?
	/// </summary>
	protected bool m_IsDirty = true;
	/// <summary>
	/// Spline Length.
	/// </summary>
	[HideInInspector, SerializeField]
	protected float m_Length = 0.0f;
	/// <summary>
	/// Distance Cache size, 64 should be plenty for most splines.  You should only ever increase this if you are deforming intricate meshes around your
	/// spline so you get greater accuracy on distance lookups.
	/// </summary>
	[Range(64, 2048), Tooltip("Distance Cache size, 64 should be plenty for most splines. You should only ever increase this if you are deforming intricate meshes around your spline so you get greater accuracy on distance lookups.")]
	public int m_CacheSize = 512;
	/// <summary>
	/// Cache Array of floats that map 'distance along spline' to number between 0-1 on the spline.
	/// </summary>
	[HideInInspector, SerializeField]
	protected float[] m_PercentToTPosCache;
	/// <summary>
	/// Cache Array of floats that map a set of numbers between 0-1 on the spline to 'distance along spline'. 
	/// </summary>
	[HideInInspector, SerializeField]
	protected float[] m_TPosToPercentCache;

	/// <summary>
	/// The spline point array container - this is the set of points that make up the spline.
	/// </summary>
	public SplinePointArray m_SplinePointArray = new SplinePointArray();

	/// <summary>
	/// These are the minimum corner and the size of the point bounds in local space, written by
	/// CalcSplineExtents.
	/// </summary>
	[HideInInspector, SerializeField]
	protected Vector3 m_Min;
	[HideInInspector, SerializeField]
	protected Vector3 m_Extents;

	/// <summary>
	/// Array of the splines individual segments. 
	/// </summary>
	[HideInInspector, SerializeField]
	protected SplineSegment[] m_SplineSegments;

	/// <summary>
	/// Generated set of percentages that the spline can be optimised to render.
	/// </summary>
	[HideInInspector, SerializeField]
	protected List<float> m_OptimisedSplinePercentages = new List<float>();

	/// <summary>
	/// Determines whether this instance is baked.
	/// </summary>
	[HideInInspector, SerializeField]
	private bool m_isBaked = false;

	public SplineBase()
	{

	}

	/// <summary>
	/// An interface for spline modifiers.
	/// </summary>
	public interface ISplineModifier
	{
		/// <summary>
		/// Called after each full rebuild.
		/// </summary>
		void OnSplineModified();
	}

	/// <summary>
	/// A single segment of the spline, its start and end points and their tangents.
	/// </summary>
	[Serializable]
	public struct SplineSegment
	{
		/// <summary>
		/// These are the segment start and end in world space.
		/// </summary>
		public Vector3 p0;
		public Vector3 p1;
		/// <summary>
		/// These are the start and end tangents, copied from the points unchanged.
		/// </summary>
		public Vector3 m0;
		public Vector3 m1;
	}

	public virtual SplinePoint[] SplinePoints()
	{
		return m_SplinePointArray.m_Points;
	}

	public virtual void DeleteSplinePoint(int Index)
	{
		m_SplinePointArray.DeletePoint(Index);
	}

	public SplineSegment[] SplineSegments()
	{
		return m_SplineSegments;
	}

	public List<float> OptimisedSplinePercentages()
	{
		return m_OptimisedSplinePercentages;
	}

	public bool isBaked
	{
		set
		{
			m_isBaked = value;
		}
		get
		{
			return m_isBaked;
		}
	}

	/// <summary>
	/// A baked spline is treated as ready and is never rebuilt on enable.
	/// </summary>
	public virtual void OnEnable()
	{
		if (isBaked)
		{
			m_IsInitialised = true;
			return;
		}

		if (m_SplineSegments == null)
		{
			// The list is only created when no segments were serialised. Otherwise the
			// deserialised list is kept.
			m_OptimisedSplinePercentages = new List<float>(2048);
		}

		m_IsInitialised = false;
		// Enabling forces a rebuild on the next InitSpline or Refresh, unless the spline is baked.
		SetDirty();
	}

	public void SetDirty()
	{
		// Baked splines ignore dirtying, so their serialised caches are never replaced.
		if (isBaked)
			return;

		m_IsDirty = true;
	}

	public void Start()
	{
		InitSpline();
	}

	private SplineSegment m_WorkSplineSegment;
	/// <summary>
	/// Calculates the length of a straight line from start to end.
	/// </summary>
	public float CalcStraightLineLength()
	{
		float total = 0;
		SplinePoint[] splinePoints = SplinePoints();
		// This needs at least one point. A loop adds the closing edge from the last point back to
		// point 0.
		Vector3 offset = splinePoints[0].m_Position;
		for (int i = 1; i < splinePoints.Length; ++i)
		{
			Vector3 end = splinePoints[i].m_Position;
			total += (end - offset).magnitude;

			if (i == splinePoints.Length - 1 && m_IsLooping)
			{
				total += (end - splinePoints[0].m_Position).magnitude;
			}
		}

		return total;
	}

	/// <summary>
	/// Initializes the spline.
	/// </summary>
	public virtual void InitSpline()
	{
		SplinePoint[] splinePoints = SplinePoints();
		_InitSpline(splinePoints);
	}

	/// <summary>
	/// Initializes the spline with a given set of points
	/// </summary>
	/// <param name="splinePoints">Spline points.</param>
	public void _InitSpline(SplinePoint[] splinePoints)
	{
		// Baked splines skip all work and keep their serialised length and caches.
		if (isBaked)
		{
			m_IsDirty = false;
			m_IsInitialised = true;
			return;
		}

		// Fewer than two points means there is no segment, so nothing is rebuilt and IsInitialised
		// keeps its previous state.
		if (splinePoints != null && splinePoints.Length > 1)
		{
			// Bail out if the length of the spline is close to zero.
			float straightLineLength = CalcStraightLineLength();
			// When the points barely move (under 0.1 units in total) the caches and length are
			// left as they were, and the spline reports itself as not initialised.
			if (straightLineLength < 0.1f)
			{
				m_IsDirty = false;
				m_IsInitialised = false;
				m_OptimisedSplinePercentages.Clear();
				return;
			}

			// First calculate auto tangents for any that don't have modified tangents set.
			AutoCalcAllUnmodifiedTangents();

			// Calculate spline segments.
			CalcSplineSegments();

			// Calculate the length of the spline.
			m_Length = 0f;
			int numSections = m_SplineSegments.Length;
			// Every segment gets an equal share of T, whatever its real length. With 4 segments
			// each covers 0.25, so T 0.6 is segment 2 at local u 0.4.
			float overallTPerSegment = 1f / numSections;
			for (int section = 0; section < numSections; ++section)
			{
				float tPos = overallTPerSegment * section;
				// A Linear start point measures its segment as the straight distance to the next
				// point, matching the Lerp shortcut in Interpolate.
				if (splinePoints[section].M0Type == SplinePoint.MType.Linear)
				{
					int nextIndex = GetNextIndex(section);
					m_Length += (splinePoints[nextIndex].m_Position - splinePoints[section].m_Position).magnitude;
				}
				else
				{
					Vector3 workPos = Interpolate(tPos);
					// The last segment ends at exactly 1.0, not at overallTPerSegment *
					// numSections, so float rounding cannot leave a gap before the end.
					float endTAmount = section == numSections - 1 ? 1.0f : overallTPerSegment * (section + 1);
					bool loop = false;
					while (!loop)
					{
						// Curved segments are measured as a chord sum in global T steps of
						// 0.00001. With 4 segments that is 25000 samples per segment, so the cost
						// grows with the inverse of the step, not with the number of segments.
						tPos += 0.00001f;
						if (tPos >= endTAmount)
						{
							tPos = endTAmount;
							loop = true;
						}

						Vector3 nextWorkPos = Interpolate(tPos);
						m_Length += (nextWorkPos - workPos).magnitude;
						workPos = nextWorkPos;
					}
				}
			}

			// Calculate length of the spline curve in each of the X,Y,Z axis
			CalcSplineExtents();

			//  Create Cache of 'distance' to T mapping.
			// Logic:
			//   Work out the total distance of the spline.
			//   Based on the cache size we want, work out the distance delta between each cache entry.
			//   For each cache entry, start at the beginning of the spline, and step dist to move along,
			//   taking note of how many steps were taken, store this in the cache.
			m_PercentToTPosCache = new float[m_CacheSize];
			// Each entry of the distance-to-T cache is one equal slice of arc length. For example,
			// a length of 100 with a cache size of 512 gives 100 / 511, about 0.1957 units per
			// entry. Entry 0 is T 0 and the last entry is T 1.
			float distanceDelta = m_Length / (float)(m_CacheSize - 1);
			float currentFrom = 0f;
			for (int dist = 0; dist < m_CacheSize; ++dist)
			{
				// The last entry is forced to exactly 1.0 after stepping, so a lookup at 100%
				// always lands on the spline end and not short of it through accumulated step
				// error.
				if (dist == m_CacheSize - 1)
				{
					currentFrom = _MoveAlongSpline2(currentFrom, distanceDelta, 0.00001f);
					currentFrom = 1.0f;
				}
				else if (dist != 0)
				{
					// Each entry continues from the previous T, so building the cache costs one
					// walk of the whole spline and not one walk per entry.
					currentFrom = _MoveAlongSpline2(currentFrom, distanceDelta, 0.00001f);
				}

				m_PercentToTPosCache[dist] = currentFrom;
			}

			// Create cache of T to percent mappings.
			m_TPosToPercentCache = new float[m_CacheSize];

			// The inverse cache is built by stepping a percentage up in 0.00001 increments until
			// the forward cache gives a T at or past each evenly spaced T target. It depends on
			// m_PercentToTPosCache already being complete, so the two loops must stay in this
			// order.
			distanceDelta = 1.0f / (float)(m_CacheSize - 1);
			float upTo_TPercent = 0.0f;

			for (int cacheIndex = 0; cacheIndex < m_CacheSize; ++cacheIndex)
			{
				if (cacheIndex == 0)
				{
					m_TPosToPercentCache[cacheIndex] = 0.0f;
				}
				else if (cacheIndex == m_CacheSize - 1)
				{
					m_TPosToPercentCache[cacheIndex] = 1.0f;
				}
				else
				{
					float dist = distanceDelta * (float)cacheIndex;
					// upTo_TPercent is never reset between entries, so the search only moves
					// forwards. This relies on the forward cache increasing with percentage.
					while (upTo_TPercent < 1.0f)
					{
						upTo_TPercent += 0.00001f;
						float distance = m_PercentToTPosCache.Sample(upTo_TPercent);
						if (distance >= dist)
						{
							m_TPosToPercentCache[cacheIndex] = upTo_TPercent;
							break;
						}
					}
				}
			}

			// The dirty and initialised flags are set before the optimised percentages are built,
			// because CalcOptimisedSplinePercentages refuses to run unless IsInitialised() is
			// true.
			m_IsDirty = false;
			m_IsInitialised = true;

			CalcOptimisedSplinePercentages(m_OptimiseTolerance, m_OptimisedMinStep);

			OnSplineModified();
		}
	}

	public virtual void OnSplineModified()
	{
	}

	/// <summary>
	/// Gets the spline length.
	/// </summary>
	/// <returns>The spline length.</returns>
	public float GetSplineLength()
	{
		return m_Length;
	}

	/// <summary>
	/// Is the spline initialised?
	/// </summary>
	/// <returns><c>true</c> if this instance is initialised; otherwise, <c>false</c>.</returns>
	public bool IsInitialised()
	{
		if (isBaked)
			return true;

		if (m_IsInitialised == true && m_IsDirty == false)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Gets the previous index.
	/// </summary>
	/// <returns>The previous index.</returns>
	/// <param name="Index">Index.</param>
	public int GetPreviousIndex(int Index)
	{
		Index--;
		if (Index < 0)
		{
			// Wrapping happens only on loops with at least two points. Otherwise -1 marks that
			// there is no neighbour.
			return m_IsLooping && SplinePoints().Length >= 2 ? Index + SplinePoints().Length : -1;
		}
		return Index;
	}

	/// <summary>
	/// Gets the next index.
	/// </summary>
	/// <returns>The next index.</returns>
	/// <param name="Index">Index.</param>
	public int GetNextIndex(int Index)
	{
		Index++;
		if (Index >= SplinePoints().Length)
		{
			return m_IsLooping && SplinePoints().Length >= 2 ? Index % SplinePoints().Length : -1;
		}

		return Index;
	}

	/// <summary>
	/// Calculates the spline extents.
	/// </summary>
	/// <returns>The spline extents.</returns>
	public Vector3 CalcSplineExtents()
	{
		Vector3 MaxMinusMin = Vector3.zero;
		Vector3 Min = Vector3.zero;
		Vector3 Max = Vector3.zero;

		SplinePoint[] splinePoints = SplinePoints();
		// Extents are taken from the point positions in local space, not from the curve itself.
		// The curve can bulge past these bounds.
		int numSplinePoints = splinePoints.GetLength(0);

		if (numSplinePoints > 0)
		{
			Min = splinePoints[0].m_Position;
			Max = splinePoints[0].m_Position;

			for (int i = 1; i < numSplinePoints; ++i)
			{
				if (splinePoints[i].m_Position.x < Min.x)
					Min.x = splinePoints[i].m_Position.x;

				if (splinePoints[i].m_Position.y < Min.y)
					Min.y = splinePoints[i].m_Position.y;

				if (splinePoints[i].m_Position.z < Min.z)
					Min.z = splinePoints[i].m_Position.z;

				if (splinePoints[i].m_Position.x > Max.x)
					Max.x = splinePoints[i].m_Position.x;

				if (splinePoints[i].m_Position.y > Max.y)
					Max.y = splinePoints[i].m_Position.y;

				if (splinePoints[i].m_Position.z > Max.z)
					Max.z = splinePoints[i].m_Position.z;
			}
			MaxMinusMin = Max - Min;
		}

		m_Min = Min;
		m_Extents = MaxMinusMin;

		return MaxMinusMin;
	}

	/// <summary>
	/// Gets the spline extents point.
	/// </summary>
	/// <returns>The spline extents point.</returns>
	public Vector3 GetSplineCentre()
	{
		// This uses the bounds stored by the last CalcSplineExtents call.
		Vector3 SplineCentre = m_Min + (m_Extents * 0.5f);
		return SplineCentre;
	}

	// Calculates the curvature at a point.  This is unused.
	public Vector3 CalcCurvature(Vector3 start, Vector3 end, Vector3 tanPoint1, Vector3 tanPoint2, float t)
	{
		// This is the second derivative of the same Hermite basis.
		Vector3 tanCalc = (12f * t - 6f) * start + (6f * t - 4f) * tanPoint1 + (-12f * t + 6f) * end + (6f * t - 2f) * tanPoint2;
		return tanCalc;
	}

	// Calculates the tangent at a point.
	public Vector3 CalcTangent(Vector3 start, Vector3 end, Vector3 tanPoint1, Vector3 tanPoint2, float t)
	{
		Vector3 tanCalc = Vector3.zero;

		// Shorter Code.
		tanCalc = (6f * t * t - 6f * t) * start + (3f * t * t - 4f * t + 1f) * tanPoint1 + (-6f * t * t + 6f * t) * end + (3f * t * t - 2f * t) * tanPoint2;

		return tanCalc;
	}

	public Vector3 _CalcTangent(float t)
	{
		t = ClampTPos(t);

		int numSections = m_SplineSegments.Length;
		// This is the same segment selection and clamping as Interpolate, so the tangent and the
		// position agree at segment ends.
		int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		float u = t * numSections - currPt;
		t = u;

		Vector3 start = m_SplineSegments[currPt].p0;
		Vector3 end = m_SplineSegments[currPt].p1;
		Vector3 tanPoint1 = m_SplineSegments[currPt].m0;
		Vector3 tanPoint2 = m_SplineSegments[currPt].m1;

		return CalcTangent(start, end, tanPoint1, tanPoint2, t);
	}

	public Quaternion Get3DOrientationForPoint(int currPt)
	{
		Vector3 start = m_SplineSegments[currPt].p0;
		Vector3 end = m_SplineSegments[currPt].p1;
		Vector3 tanPoint1 = m_SplineSegments[currPt].m0;
		Vector3 tanPoint2 = m_SplineSegments[currPt].m1;
		// The forward direction is the tangent at the start of segment currPt. LookRotation needs
		// a non-zero vector here.
		Vector3 forward = CalcTangent(start, end, tanPoint1, tanPoint2, 0f);
		return Quaternion.LookRotation(forward);
	}

	/// <summary>
	/// Interpolate, using 't' from 0-1 along the spline, returns a spline position.
	/// Note:  Don't over use this function as it calculates the full polynomial, if you want greater performance, use interpolators instead.
	/// </summary>
	/// <returns>The position</returns>
	/// <param name="t">The Spline position T, 0-1.</param>
	public Vector3 Interpolate(float t)
	{
		t = ClampTPos(t);

		// Work out which point we're on.
		int numSections = m_SplineSegments.Length;
		// Mathf.Min keeps T 1.0 on the last segment with u = 1, instead of indexing one past the
		// end. With 4 segments, T 1.0 gives FloorToInt(4) = 4, which is clamped to 3 with u = 1.
		int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		float u = t * numSections - currPt;
		t = u;

		Vector3 start = m_SplineSegments[currPt].p0;
		Vector3 end = m_SplineSegments[currPt].p1;

		// Optimised.
		if (SplinePoints()[currPt].M0Type == SplinePoint.MType.Linear)
		{
			return Vector3.Lerp(start, end, t);
		}

		Vector3 tanPoint1 = m_SplineSegments[currPt].m0;
		Vector3 tanPoint2 = m_SplineSegments[currPt].m1;

		float t2 = t * t;
		float t3 = t2 * t;

		// Shorter Code.
		float resultX = ((2f * t3 - 3f * t2 + 1) * start.x + (t3 - 2f * t2 + t) * tanPoint1.x +
			(-2f * t3 + 3f * t2) * end.x + (t3 - t2) * tanPoint2.x);
		float resultY = ((2f * t3 - 3f * t2 + 1) * start.y + (t3 - 2f * t2 + t) * tanPoint1.y +
			(-2f * t3 + 3f * t2) * end.y + (t3 - t2) * tanPoint2.y);
		// In 2D mode the z is dropped to 0 whatever the point z values are.
		if (m_Is2D)
		{
			Vector3 result = new Vector3(resultX, resultY, 0f);
			return result;
		}
		else
		{
			float resultZ = ((2f * t3 - 3f * t2 + 1) * start.z + (t3 - 2f * t2 + t) * tanPoint1.z +
				(-2f * t3 + 3f * t2) * end.z + (t3 - t2) * tanPoint2.z);
			Vector3 result = new Vector3(resultX, resultY, resultZ);
			return result;
		}
	}

	/// <summary>
	/// Interpolate, using 't' from 0-1 along the spline, returns a spline position and tangent.
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="t">The Spline position T, 0-1.</param>
	/// <param name="tangent">Returns the Spline Tangent at position T.</param>
	public Vector3 Interpolate(float t, out Vector3 tangent)
	{
		t = ClampTPos(t);

		// Work out which point we're on.
		int numSections = m_SplineSegments.Length;
		int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		float u = t * numSections - currPt;
		t = u;

		Vector3 start = m_SplineSegments[currPt].p0;
		Vector3 end = m_SplineSegments[currPt].p1;

		// Optimised
		if (SplinePoints()[currPt].M0Type == SplinePoint.MType.Linear)
		{
			// For a Linear segment the stored m0 is returned as the tangent. CalcTangentForPoint
			// sets it to the unit direction towards the next point.
			tangent = m_SplineSegments[currPt].m0;
			return Vector3.Lerp(start, end, t);
		}

		Vector3 tanPoint1 = m_SplineSegments[currPt].m0;
		Vector3 tanPoint2 = m_SplineSegments[currPt].m1;

		float t2 = t * t;
		// t3 temporarily holds 6u² for the derivative terms. It is reassigned to u³ before the
		// position terms below, so the two blocks must not be reordered.
		float t3 = 6f * t2;

		// Calculates the tangent at a point.  The reason we calculate the tangent at this point, is so we don't have
		// to calculate it later on when we rotate the cursor/line/player etc - the tangent will be the forward orientation.

		// Shorter Code.
		tangent.x = (t3 - 6f * t) * start.x + (3f * t2 - 4f * t + 1) * tanPoint1.x +
			(-t3 + 6f * t) * end.x + (3f * t2 - 2f * t) * tanPoint2.x;
		tangent.y = (t3 - 6f * t) * start.y + (3f * t2 - 4f * t + 1) * tanPoint1.y +
			(-t3 + 6f * t) * end.y + (3f * t2 - 2f * t) * tanPoint2.y;
		if (m_Is2D)
		{
			tangent.z = 0f;
		}
		else
		{
			tangent.z = (t3 - 6f * t) * start.z + (3f * t2 - 4f * t + 1) * tanPoint1.z +
				(-t3 + 6f * t) * end.z + (3f * t2 - 2f * t) * tanPoint2.z;
		}
		// Shorter Code.
		t3 = t2 * t;

		float resultX = ((2f * t3 - 3f * t2 + 1) * start.x + (t3 - 2f * t2 + t) * tanPoint1.x +
			(-2f * t3 + 3f * t2) * end.x + (t3 - t2) * tanPoint2.x);
		float resultY = ((2f * t3 - 3f * t2 + 1) * start.y + (t3 - 2f * t2 + t) * tanPoint1.y +
			(-2f * t3 + 3f * t2) * end.y + (t3 - t2) * tanPoint2.y);

		if (m_Is2D)
		{
			Vector3 result = new Vector3(resultX, resultY, 0f);
			return result;
		}
		else
		{
			float resultZ = ((2f * t3 - 3f * t2 + 1) * start.z + (t3 - 2f * t2 + t) * tanPoint1.z +
				(-2f * t3 + 3f * t2) * end.z + (t3 - t2) * tanPoint2.z);
			Vector3 result = new Vector3(resultX, resultY, resultZ);
			return result;
		}
	}

	/// <summary>
	/// Moves along the spline by a given distance.
	/// Side effects: Removed optimisation by looking up from the distance table cache, because the inaccuracies along long distance are to much for this function to be used for multi-racers (where you sort based on how far ahead a player is from another!)
	/// </summary>
	/// <returns>The new percentage along the spline.</returns>
	/// <param name="From">Percentage along the spline in 0-1 form to move from.</param>
	/// <param name="Dist">Distance to move in units.</param>
	private float _MoveAlongSpline(float From, float Dist, float Step)
	{
		// A zero distance or a zero length returns the input unchanged, which also avoids dividing
		// by a zero chord length below.
		if (Dist == 0 || m_Length <= 0)
		{
			return From;
		}

		if (m_IsLooping == false)
		{
			if (From >= 1f)
			{
				return 1f;
			}
		}

		Vector3 start = Interpolate(From);
		if (Dist > 0f)
		{
			float from = From + Step;

			while (true)
			{
				if (from >= 1f)
				{
					if (m_IsLooping)
						from -= 1f;
					else
						from = 1f;
				}
				float splineLength = _CalcSplineSegmentLength(from, ref start);
				if (splineLength >= Dist)
				{
					// The last partial step is scaled by the fraction of the chord still needed.
					// For example, a chord of 0.2 with 0.05 left advances by a quarter of Step.
					From += (Step * (Dist / splineLength));
					Dist = 0;
				}
				else
				{
					Dist -= splineLength;
					From += Step;
					from += Step;
				}

				// Stopping below 0.001 units keeps the walk from chasing float residue forever.
				if (Dist <= 0.001f)
					break;

				// Double check for a non looping spline - we want to stop at the end not re-iterate around the spline.
				if (m_IsLooping == false && from >= 1f)
				{
					break;
				}
			}
		}
		else
		{
			Dist = -Dist;
			float from = From - Step;

			while (true)
			{
				if (from < 0f)
				{
					if (m_IsLooping)
						from += 1f;
					else
						from = 0f;
				}
				float splineLength = _CalcSplineSegmentLength(from, ref start);
				if (splineLength >= Dist)
				{
					From -= (Step * (Dist / splineLength));
					Dist = 0;
				}
				else
				{
					Dist -= splineLength;
					From -= Step;
					from -= Step;
				}

				if (Dist <= 0.001f)
					break;

				// Double check for a non looping spline - we want to stop at the end not re-iterate around the spline.
				if (m_IsLooping == false && from <= 0f)
				{
					break;
				}
			}
		}

		// Clip the 'from' amount
		if (From < 0f)
		{
			// The result is wrapped into 0-1 when looping, for example 1.03 becomes 0.03.
			// Otherwise it is clamped to the ends.
			From = m_IsLooping ? 1f + From : 0f;
		}
		else if (From > 1f)
		{
			From = m_IsLooping ? From - 1f : 1f;
		}
		return From;
	}
	private float _MoveAlongSpline2(float From, float Dist, float Step)
	{
		if (Dist == 0 || m_Length <= 0)
		{
			return From;
		}

		// This walk only moves forwards and is used only for building the cache. A start at or
		// past the end returns 1.
		if (From >= 1f)
		{
			return 1f;
		}

		Vector3 start = Interpolate(From);
		if (Dist > 0f)
		{
			float workStep = Step;
			float from = From + Step;
			while (true)
			{
				int indexA = GetSplineSegmentIndexFromTPos(From);
				int indexB = GetSplineSegmentIndexFromTPos(from);
				// When the step would cross a segment boundary, it is shortened to end exactly on
				// the boundary. That way no chord spans two segments, whose joint may be kinked.
				if (indexA != indexB)
				{
					float overallNrmSegLength = 1f / (float)(m_SplineSegments.Length);
					from = ((float)indexB) * overallNrmSegLength;
					Step = from - From;
 				}
				else
				{
					Step = workStep;
				}

				if (from >= 1f)
				{
					if (m_IsLooping)
						from -= 1f;
					else
						from = 1f;
				}

				float splineLength = _CalcSplineSegmentLength(from, ref start);
				if (splineLength >= Dist)
				{
					From += (Step * (Dist / splineLength));
					Dist = 0;
					// The walk stops after the first partial step instead of testing a distance
					// threshold.
					break;
				}
				else
				{
					Dist -= splineLength;
					From += Step;
					from += Step;
				}

				// Double check for a non looping spline - we want to stop at the end not re-iterate around the spline.
				if (m_IsLooping == false && from >= 1f)
				{
					break;
				}
			}
		}

		// Clip the 'from' amount
		if (From < 0f)
		{
			From = m_IsLooping ? 1f + From : 0f;
		}
		else if (From > 1f)
		{
			From = m_IsLooping ? From - 1f : 1f;
		}
		return From;
	}

	/// <summary>
	/// Used by MoveAlongSpline to work out the length of a spline segment.
	/// </summary>
	/// <returns>The spline segment length.</returns>
	/// <param name="To">To, the target location.</param>
	/// <param name="PrevPos">Previous position, this function sets this for the next iteration of calculating spline segment length.</param>
	private float _CalcSplineSegmentLength(float To, ref Vector3 PrevPos)
	{
		// PrevPos is advanced to the sampled point, so consecutive calls measure consecutive
		// chords.
		Vector3 From = PrevPos;
		Vector3 to = Interpolate(To);
		PrevPos = to;
		return (to - From).magnitude;
	}

	/// <summary>
	/// Used to fixup the position parameter correctly, depending on whether the spline is looping or not.
	/// </summary>
	/// <returns>The T position clamped 0-1 range/looped.</returns>
	/// <param name="TPos">The TPosition.</param>
	protected float ClampTPos(float TPos)
	{
		float tpos = TPos;
		// Values already inside 0-1, including exactly 1.0, are returned untouched. That way T 1.0
		// still means the end of a looping spline and not its start.
		if (TPos < 0.0f || TPos > 1.0f)
		{
			tpos = TPos;
			if (m_IsLooping == true)
			{
				// The cast truncates towards zero. For example, 1.25 becomes 0.25, and -0.25
				// becomes -0.25 and is then lifted to 0.75. A whole value such as 2.0 wraps to 0.
				int AbsPart = (int)tpos;
				tpos -= (float)AbsPart;
				if (tpos < 0.0f)
				{
					tpos += 1.0f;
				}
			}
			else
			{
				tpos = Mathf.Clamp01(tpos);
			}

			return tpos;
		}

		return TPos;
	}

	/// <summary>
	/// Gets the percent value from between 0-1 along the spline from a 0-1 T position along the spline.
	/// </summary>
	/// <returns>The percent from T position.</returns>
	/// <param name="TPos">T Position on the spline.</param>
	public float GetPercentFromTPos(float TPos)
	{
		// This maps a T (equal share per segment) to a fraction of arc length.
		return m_TPosToPercentCache.Sample(TPos);
	}

	/// <summary>
	/// Gets the spline position and tangent at a specified position along the spline.
	/// </summary>
	/// <returns>The spline position and tangent at T.</returns>
	/// <param name="t1">The t1 percent position along the spline to look up. 0-1.</param>
	/// <param name="tangent">Received tangent at position t1.</param>
	private Vector3 _GetSplinePosAndTangent(float t1, ref Vector3 tangent)
	{
		t1 = ClampTPos(t1);
		// The input is a fraction of arc length. It is converted to segment T before evaluating,
		// so equal input steps give equal distances along the curve.
		t1 = m_PercentToTPosCache.Sample(t1);

		Vector3 tangentTemp = Vector3.zero;
		Vector3 PositionResult = Interpolate(t1, out tangentTemp);

		tangent = tangentTemp;

		return PositionResult;
	}

	/// <summary>
	/// Gets the spline position at a specified position along the spline.
	/// </summary>
	/// <returns>The spline position at T.</returns>
	/// <param name="t1">The t1 percent position along the spline to look up. 0-1.</param>
	private Vector3 _GetSplinePos(float t1)
	{
		t1 = ClampTPos(t1);		
		t1 = m_PercentToTPosCache.Sample(t1);
		return Interpolate(t1); 
	}

	private Vector3 _GetSplineTangent(float t1)
	{
		t1 = ClampTPos(t1);
		t1 = m_PercentToTPosCache.Sample(t1);

		return _CalcTangent(t1);
	}

	public Vector3 GetTangent(float t1)
	{
		return _GetSplineTangent(t1);
	}

	/// <summary>
	/// Gets the spline position at a specified position along the spline.
	/// </summary>
	/// <returns>The spline position at t1.</returns>
	/// <param name="t1">The t1 percent position along the spline to look up. 0-1.</param>
	public Vector3 GetPosition(float t1)
	{
		return _GetSplinePos(t1);
	}

	/// <summary>
	/// Gets the spline position and tangent at a specified position along the spline.
	/// </summary>
	/// <returns>The spline position and tangent.</returns>
	/// <param name="t1">The t1 percent position along the spline to look up. 0-1.</param>
	/// <param name="Tangent">Received tangent at position t1.</param>
	public Vector3 GetPositionAndTangent(float t1, ref Vector3 Tangent)
	{
		return _GetSplinePosAndTangent(t1, ref Tangent);
	}

	/// <summary>
	/// Gets a 2D normal for a point along the spline.
	/// NOTE: Will not work in 3D, as it will not take into account the orientation of the spline.
	/// </summary>
	/// <returns>The normal 2D.</returns>
	/// <param name="t1">The location along the spline, normalised between 0 and 1.</param>
	public Vector3 GetNormal2D(float t1)
	{
		Vector3 forward = GetTangent(t1);
		// This rotates the tangent 90 degrees in the XY plane. The result is not normalised and is
		// zero where the tangent is.
		Vector3 axis = new Vector3(-forward.y, forward.x, 0f);
		return axis;
	}

	/// <summary>
	/// Gets a 2D orientation for a point along the spline.
	/// NOTE: Will not work in 3D, as it will not take into account the orientation of the spline.
	/// </summary>
	/// <returns>The orientation 2D.</returns>
	/// <param name="t1">The location along the spline, normalised between 0 and 1.</param>
	private Quaternion GetOrientation2D(float t1)
	{
		Vector3 forward = GetTangent(t1);
		Vector3 axis = new Vector3(-forward.y, forward.x, 0f);
		// The up vector is the XY normal, so the rotation only makes sense for flat XY splines.
		return Quaternion.LookRotation(forward, axis);
	}

	/// <summary>
	/// Centres the spline points, so the their average is in the centre.
	/// Used when the spline is instantiated at a location, so the middle of the spline line is on the spawn point.
	/// </summary>
	public void CentreSplinePoints()
	{
		SplinePoint[] splinePoints = SplinePoints();
		int numSplinePoints = splinePoints.Length;
		if (numSplinePoints > 0)
		{
			// This subtracts the stored bounds centre, so CalcSplineExtents must have run after
			// the points last changed.
			Vector3 SplineCentre = m_Min + (m_Extents * 0.5f);
			for (int i = 0; i < numSplinePoints; ++i)
			{
				splinePoints[i].m_Position -= SplineCentre;
			}
		}
	}

	/// <summary>
	/// Work out where a new spline point should be inserted.
	/// </summary>
	/// <param name="index">The new insert point</param>
	/// <param name="Position">The new spline point position.</param>
	/// <param name="M0">The new spline point M0.</param>
	public void CalcInsertPosition(int index, ref Vector3 Position, ref Vector3 M0)
	{
		SplinePoint[] splinePoints = SplinePoints();

		if (splinePoints == null || splinePoints.Length == 0)
		{
			// The first point goes at the object's own position.
			Position = transform.position;
		}
		else
		{
			int numSplinePoints = splinePoints.Length;
			// Open splines, and a single point, append or prepend along the end tangent.
			if ((m_IsLooping == false || numSplinePoints == 1))
			{
				Vector3 tan = Vector3.zero;
				numSplinePoints--;
				if (numSplinePoints == 0)
				{
					// A second point is placed 5 units above the only point.
					Position = splinePoints[0].m_Position + (Vector3.up * 5f);
					return;
				}
				else if (index == numSplinePoints)
				{
					// An append goes 5 units past the last point, along its Linear direction or
					// the end tangent.
					tan = splinePoints[index].M0Type == SplinePoint.MType.Linear ? splinePoints[index].m_M0 : GetTangent(1f).normalized;
					Position = splinePoints[index].m_Position + (tan * 5f);

					// Copy the previous segment M1 to this segments M0.

					M0 = splinePoints[index - 1].m_M1;
					return;
				}
				else if (index == -1)
				{
					// A prepend (index -1) goes 5 units before the first point, against the start
					// direction.
					tan = splinePoints[0].M0Type == SplinePoint.MType.Linear ? splinePoints[0].m_M0 : GetTangent(0f).normalized;
					Position = splinePoints[0].m_Position - (tan * 5f);

					// Copy the previous segment M0 to this segments M1.

					M0 = splinePoints[1].m_M0;
					return;
				}
			}

			// Middle inserts go at the T midpoint of segment index, converted to local space by
			// subtracting the transform position.
			float segmentPercentage = 1f / numSplinePoints;
			float from = segmentPercentage * index;
			float to = segmentPercentage * (index + 1);
			float tPos = from + ((to - from) * 0.5f);
			Position = Interpolate(tPos) - transform.position;
			M0 = _CalcTangent(tPos);
		}
	}

	/// <summary>
	/// Get the TPos based on the distance along the spline in 0-1 'percent' format.
	/// </summary>
	/// <returns>The T position for the distance.</returns>
	/// <param name="Distance">Distance along the spline to lookup the T position for.</param>
	public float GetTPosForDistance(float Distance)
	{
		if (m_IsLooping)
		{
			// On a looping spline, distances past the end or below zero wrap around. Otherwise
			// they are clamped to the ends.
			Distance = Mathf.Repeat(Distance, m_Length);
		}
		else
		{
			Distance = Mathf.Clamp(Distance, 0.0f, m_Length);
		}

		float t1 = 0f;
		// A distance of 0 returns T 0 directly, which keeps a zero length from being divided.
		if (Distance > 0f)
		{
			t1 = Distance / m_Length;
			t1 = m_PercentToTPosCache.Sample(t1);
		}

		return t1;
	}

	/// <summary>
	/// Moves along the spline by a certain distance from a specified location.
	/// </summary>
	/// <returns>The new spline percentage value, relative to the 'From' input parameter.</returns>
	/// <param name="From">The spline percentage to start moving from.</param>
	/// <param name="Dist">The Distance to move along the spline in world space units.</param>
	public float MoveAlongSpline(float From, float Dist)
	{
		// From is treated as a fraction of arc length, and the result is also a fraction, not a T
		// position. For example, looping with a length of 100, From 0.9 and Dist 20 gives 110,
		// which wraps to 10 and returns 0.1.
		float distance = (m_Length * From) + Dist;
		if (m_IsLooping)
		{
			distance = Mathf.Repeat(distance, m_Length);
		}
		else
		{
			distance = Mathf.Clamp(distance, 0.0f, m_Length);
		}

		float t1 = 0f;
		// A zero length would make the division undefined. Distance is only positive when the
		// length is positive, so this guard also covers that.
		if (distance > 0f)
		{
			t1 = distance / m_Length;
		}
		return t1;
	}

	/// <summary>
	/// Refreshes the spline - Recalculates the complete spline.
	/// </summary>
	/// <param name="ForceRefresh">If set to <c>true</c> force refresh even if the spline doesn't think it's dirty.</param>
	public void Refresh(bool ForceRefresh)
	{
		// Without ForceRefresh, a clean spline is not rebuilt.
		if ((m_IsDirty == false && ForceRefresh == false) || transform == null)
		{
			return;
		}

		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			// Too few points clear the drawing percentages and mark the spline uninitialised, so
			// callers stop evaluating stale segments.
			m_OptimisedSplinePercentages.Clear();
			m_IsInitialised = false;
			return;
		}

		InitSpline();
	}

	/// <summary>
	/// Gets the closest spline point on a ray, returns a waypoint index, position, tangent and value from 0-1 along the spline where the waypoint lies.
	/// </summary>
	/// <returns>The closest waypoint index.</returns>
	/// <param name="_Ray">The ray to check against.</param>
	/// <param name="Tolerance">The maximum distance from the ray to check against.</param>
	/// <param name="NewPosition">The received closest position on the spline to the ray.</param>
	/// <param name="NewTangent">The received tangent at the closest position on the spline.</param>
	/// <param name="uVal">The received closest position on the spline, value between 0-1.</param>
	public int GetClosestWaypointIndexFromRay(Ray _Ray, float Tolerance, ref Vector3 NewPosition, ref Vector3 NewTangent, ref float uVal)
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints != null && splinePoints.Length > 1)
		{
			int num = m_IsLooping ? splinePoints.Length : splinePoints.Length - 1;
			float Percentage = 1.0f / (float)num;
			float currentFrom = 0;
			// The step is about 0.1 world units of arc length, expressed in T. For example, a
			// length of 50 gives 0.002, which is 500 samples.
			float stepAmount = 1.0f / m_Length * 0.1f;
			Vector3 positionOnSpline;
			Vector3 tangentOnSpline = Vector3.zero;
			float closestT = -1;
			// closestDistance starts at 100, so hits further than 100 units from the ray are
			// ignored even when Tolerance is larger.
			float closestDistance = 100f;
			while (currentFrom < 1.0f)
			{
				positionOnSpline = Interpolate(currentFrom, out tangentOnSpline);
				Vector3 onRay = Framework.MathUtil.NearestPointOnRay(_Ray, positionOnSpline);
				float distToRay = (positionOnSpline - onRay).magnitude;
				if (distToRay < Tolerance)
				{
					if (distToRay < closestDistance)
					{
						Vector3 rayDirection = (positionOnSpline - onRay).normalized;

						float dot = Vector3.Dot(tangentOnSpline, rayDirection);
						// Only samples where the spline tangent points away from the ray line, on
						// the side of the offset, are accepted.
						if (dot > 0f)
						{
							closestT = currentFrom;
							closestDistance = distToRay;
							NewPosition = positionOnSpline;
						}
					}
				}

				currentFrom += stepAmount;
			}

			// closestT stays -1 when nothing was accepted, and -1 is then returned. A hit exactly
			// at T 0 also fails this test.
			if (closestT > 0f)
			{
				// The index is the segment holding closestT, and uVal is its 0-1 position within
				// that segment. For example, with 4 segments T 0.6 gives index 2 and uVal 0.4.
				int newIndex = (int)(closestT / Percentage);

				NewTangent = _CalcTangent(closestT);
				uVal = Framework.FloatExt.RemapValueInRange(closestT, Percentage * newIndex, Percentage * (newIndex + 1), 0, 1);
				return newIndex;
			}
		}

		return -1;
	}

	/// <summary>
	/// Snaps the points on the spline to the floor using the Physics RayCast.
	/// NOTE: This function gives odd results, due to the fact that it uses PhysicsRaycast.  This calls your physics engine and nods it to update, when this is done,
	/// I've observed sphere colliders get pushed in by adjacent terrain pieces, I haven't found a way to get around this yet.  Therefore, this function may not work
	/// entirely like you expect it to.
	/// </summary>
	public void SnapPointsToFloor()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null)
		{
			return;
		}

		int numSplinePoints = splinePoints.Length;
		if (numSplinePoints > 0)
		{
			for (int i = 0; i < numSplinePoints; ++i)
			{
				// A ray is cast from 1 unit above each point, against the terrain and water
				// layers, up to 500 units. The height is converted back to local space.
				float yValue = Framework.PhysicsUtil.GetFloorHeight(transform.position + splinePoints[i].m_Position + Vector3.up, Layers.TerrainMask | Layers.WaterMask, 500f, 0.1f) - transform.position.y;

				splinePoints[i].m_Position = Framework.Vector3Ext.WithY(splinePoints[i].m_Position, yValue);
			}
		}
		// The spline is rebuilt so the caches match the moved points.
		InitSpline();
	}

	/// <summary>
	/// Makes the origin of spline the centre of the spline itself.
	/// </summary>
	public void CentreOrigin()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null)
		{
			return;
		}
		int numSplinePoints = splinePoints.Length;
		if (numSplinePoints > 0)
		{
			// The new origin is the bounds centre in world space, lifted 2 units.
			Vector3 SplineCentre = m_Min + (m_Extents * 0.5f) + transform.position + (Vector3.up * 2f);

			// Work out the new spline point offsets.
			Vector3 newOffsets = SplineCentre - transform.position;

			for (int i = 0; i < numSplinePoints; ++i)
			{
				// The points are shifted by the same offset the transform moves, so the world
				// shape stays in place.
				splinePoints[i].m_Position -= newOffsets;
			}
			transform.position = SplineCentre;
		}
	}

	/// <summary>
	/// Calculates the closest location T, on the spline relative to the given position.
	/// </summary>
	/// <returns>The closest T position on the spline.</returns>
	/// <param name="Position">Location to work out the closest T position 0-1 on the line.</param>
	public float GetClosestTPosOnSpline(Vector3 Position)
	{
		float closestTPos = -1f;
		float closestToLineSqr = 10000f;

		SplinePoint[] splinePoints = SplinePoints();
		int numSplinePoints = splinePoints.Length;
		if (numSplinePoints > 1)
		{
			float splineLength = m_Length;
			float lastT = 0;
			// The number of coarse samples grows with the cube root of the length. For example, a
			// length of 100 gives (200)^(1/3), about 5.85, which becomes 5 + 1 = 6.
			int numIterations = (int)Mathf.Pow(((float)m_Length) / 0.5f, 0.33333333f) + 1;
			float deltaDist = 1;
			float straightLineDelta = 1;
			// Three coarse passes each scan the window around the previous best hit, with the
			// window shrinking to two sample steps each time.
			for (int loop = 0; loop < 3; ++loop)
			{
				closestTPos = -1f;
				closestToLineSqr = 100000f;
				deltaDist = splineLength / (float)numIterations;
				// straightLineDelta is the window width as a fraction of the total length, divided
				// into numIterations samples.
				straightLineDelta = (splineLength / m_Length) / (float)numIterations;

				Vector3 PosA = _GetSplinePos(lastT);
				for (float currDelta = 0; currDelta < numIterations; currDelta++)
				{
					float nextLastT = lastT + straightLineDelta;
					Vector3 PosB = _GetSplinePos(nextLastT);
					Vector3 closestPoint = Framework.MathUtil.NearestPointOnLine(PosA, PosB, Position);
					float dist = (closestPoint - Position).sqrMagnitude;
					if (dist < closestToLineSqr)
					{
						float distFromPriorPoint = (PosA - closestPoint).magnitude;
						// This is the position along the chord as a fraction of deltaDist. It is
						// the spacing in arc length, not the chord length, so it is an
						// approximation.
						float Value = (distFromPriorPoint > 0f) ? (distFromPriorPoint / deltaDist) : 0f;
						closestTPos = Mathf.Lerp(lastT, nextLastT, Value);
						closestToLineSqr = dist;
					}
					PosA = PosB;
					lastT += straightLineDelta;
				}
				float valA = Mathf.Clamp01(closestTPos - straightLineDelta);
				float valB = Mathf.Clamp01(closestTPos + straightLineDelta);
				float ValAA = m_Length * valA;
				float ValBB = m_Length * valB;
				splineLength = ValBB - ValAA;
				lastT = valA;
			}
			float minTPos = closestTPos - straightLineDelta;
			float maxTPos = closestTPos + straightLineDelta;
			// Ten halvings keep the nearer of the two window ends, which narrows the window by a
			// factor of 1024.
			for (int loop = 0; loop < 10; ++loop)
			{
				Vector3 closestPointMinTPos = _GetSplinePos(minTPos);
				Vector3 closestPointMaxTPos = _GetSplinePos(maxTPos);
				float closestDist = (closestPointMinTPos - Position).magnitude;
				float closestDistPlus = (closestPointMaxTPos - Position).magnitude;
				if (closestDist < closestDistPlus)
				{
					maxTPos = (minTPos + maxTPos) * 0.5f;
				}
				else
				{
					minTPos = (minTPos + maxTPos) * 0.5f;
				}
			}
			// The result is a fraction of arc length, not a segment T, because _GetSplinePos maps
			// it through the cache. It is -1 when there are fewer than two points.
			closestTPos = ClampTPos((minTPos + maxTPos) * 0.5f);
		}

		return closestTPos;
	}

	/// <summary>
	/// Gets the closest point on a linear spline.
	/// </summary>
	/// <returns>The closest point on the spline.</returns>
	/// <param name="Position">The position to get the closest point on the spline from.</param>
	public Vector3 GetClosestPointOnLinearSpline(Vector3 Position)
	{
		Vector3 closestPoint = Vector3.zero;
		float closestToLineSqr = 10000f;

		// Points are stored relative to the transform, so the offset is added to compare against a
		// world position.
		Vector3 offset = transform.position;
		SplinePoint[] splinePoints = SplinePoints();
		int numSplinePoints = splinePoints.Length;

		if (numSplinePoints > 1)
		{
			int num = numSplinePoints - 1;
			// A closing edge back to point 0 is only tested when looping with more than two
			// points.
			if (m_IsLooping && numSplinePoints > 2)
			{
				num += 1;
			}
			for (int i = 0; i < num; ++i)
			{
				Vector3 pointOnLine = Framework.MathUtil.NearestPointOnLine(splinePoints[i].m_Position + offset, splinePoints[(i + 1) % numSplinePoints].m_Position + offset, Position);
				float newDist = (pointOnLine - Position).sqrMagnitude;
				if (newDist < closestToLineSqr)
				{
					closestToLineSqr = newDist;
					closestPoint = pointOnLine;
				}
			}
		}
		// Vector3.zero is returned when there are fewer than two points or no edge is within 100
		// units (squared 10000).
		return closestPoint;
	}

	/// <summary>
	/// Calculates the spline segments.  Called from the main spline initialization function.
	/// </summary>
	public void CalcSplineSegments()
	{
		SplinePoint[] splinePoints = SplinePoints();
		Vector3 p0;
		Vector3 p1;
		Vector3 m0;
		Vector3 m1;

		int numSegments;

		// A looping spline has one segment per point, the last one closing back to point 0.
		// Otherwise there is one segment fewer than the number of points.
		bool calcM1Modified = m_IsLooping;
        int numTangents = 1;
		if (calcM1Modified)
		{
			numSegments = numTangents * splinePoints.Length;
		}
		else
		{
			numSegments = numTangents * (splinePoints.Length - 1);
		}

		m_SplineSegments = new SplineSegment[numSegments];

		for (int section = 0, interval = 0; section < splinePoints.Length - (calcM1Modified ? 0 : 1); ++section, interval += numTangents)
		{
			p0 = splinePoints[section].m_Position;
			p1 = (calcM1Modified == true && section == splinePoints.Length - 1) ? splinePoints[0].m_Position : splinePoints[section + 1].m_Position;
			m0 = splinePoints[section].m_M0;
			m1 = splinePoints[section].m_M1;

			// Segment end points are stored in world space by adding the transform position.
			// Tangents are copied unchanged, so rotation and scale of the transform are not
			// applied.
			m_WorkSplineSegment.p0 = p0 + transform.position;
			m_WorkSplineSegment.p1 = p1 + transform.position;
			m_WorkSplineSegment.m0 = m0;
			m_WorkSplineSegment.m1 = m1;
			m_SplineSegments[section] = m_WorkSplineSegment;
		}
	}

	/// <summary>
	/// Used to calculate the tangent for a given spline point.  This is used internally, when modifying spline points in the editor
	/// </summary>
	private TangentData m_WorkTangentData;
	public TangentData CalcTangentForPoint(int Index)
	{
		// The result is written into a shared field. Some callers read m_WorkTangentData directly
		// after calling, so the last call overwrites earlier results.
		m_WorkTangentData.m_M0 = m_WorkTangentData.m_M1 = Vector3.zero;

		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2) return m_WorkTangentData;
		// The last point of an open spline starts no segment, so it gets zero tangents.
		if (!m_IsLooping && Index == (splinePoints.Length - 1)) return m_WorkTangentData;

		Vector3 P0 = splinePoints[Index].m_Position;
		Vector3 P1 = m_IsLooping && Index == (splinePoints.Length - 1) ? splinePoints[0].m_Position
			: splinePoints[Index + 1].m_Position;

		Vector3 toNextPoint;
		Vector3 toPrevPoint;

		// A fully Linear point gets unit-length tangents along the straight edge, in both
		// directions.
		if (splinePoints[Index].M0Type == SplinePoint.MType.Linear &&
			splinePoints[Index].M1Type == SplinePoint.MType.Linear)
		{
			toNextPoint = (P1 - P0);
			toNextPoint = toNextPoint.normalized;
			toPrevPoint = (P0 - P1).normalized;
		}
		else
		{
			if (Index == 0)
			{
				// Curved tangents are half the difference between the neighbours on either side.
				// An open start uses half its own edge instead.
				toNextPoint = m_IsLooping ? (P1 - splinePoints[splinePoints.Length - 1].m_Position) * 0.5f : (P1 - P0) * 0.5f;
			}
			else
			{
				toNextPoint = 0.5f * (P1 - splinePoints[Index - 1].m_Position);
			}

			if (m_IsLooping && splinePoints.Length > 2)
			{
				if (Index == 0)
				{
					// When looping, the second tangent reaches two points ahead, wrapping with
					// modulo.
					toPrevPoint = 0.5f * (splinePoints[Index + 2].m_Position - P0);
				}
				else
				{
					toPrevPoint = 0.5f * (splinePoints[(Index + 2) % splinePoints.Length].m_Position - P0);
				}
			}
			else
			{
				if (Index < splinePoints.Length - 2)
				{
					toPrevPoint = 0.5f * (splinePoints[(Index + 2) % splinePoints.Length].m_Position - P0);
				}
				else
				{
					// Near the open end there is no point two ahead, so the second tangent falls
					// back to half the current edge.
					toPrevPoint = (P1 - P0) * 0.5f;
				}
			}
		}

		m_WorkTangentData.m_M0 = toNextPoint;
		m_WorkTangentData.m_M1 = toPrevPoint;

		return m_WorkTangentData;
	}

	/// <summary>
	/// Calcs the new point info when a spline point is added to the spline.
	/// </summary>
	/// <param name="NewIndex">New point index in the spline.</param>
	/// <param name="NewTangent">The new tangent for the new point.</param>
	/// <param name="uVal">The new point position along the spline.</param>
	public void SetNewPointInfo(int NewIndex, Vector3 NewTangent, float uVal)
	{
		SplinePoint[] splinePoints = SplinePoints();
		SplinePoint newSplinePoint = splinePoints[NewIndex];
		// Type specific defaults are set before tangents, because the new point may be a derived
		// point type.
		if (newSplinePoint is Waypoint)
		{
			(newSplinePoint as Waypoint).m_SplineDistance = new float[2];
		}
		if (newSplinePoint is CameraSplinePoint)
		{
			CameraSplinePoint camSplinePoint = newSplinePoint as CameraSplinePoint;
			camSplinePoint.m_CameraDistance = 15f;
		}
		// A point inserted at index 0 has no predecessor, so it gets fixed broken tangents
		// pointing down and up.
		if (NewIndex == 0)
		{
			newSplinePoint.M0Type = SplinePoint.MType.Broken;
			newSplinePoint.M1Type = SplinePoint.MType.Broken;
			newSplinePoint.M0Modified = false;
			newSplinePoint.M1Modified = false;
			newSplinePoint.m_M0 = Vector3.down;
			newSplinePoint.m_M1 = Vector3.up;
		}
		else
		{
			int Index = GetPreviousIndex(NewIndex);
			SplinePoint prevSplinePoint = splinePoints[Index];

			SplinePoint.MType prev_M1Type = prevSplinePoint.M1Type;

			// A loop whose previous edge is Linear keeps the new point Linear, so the inserted
			// point stays on the straight line.
			if (m_IsLooping == true && prev_M1Type == SplinePoint.MType.Linear)
			{
				newSplinePoint.M0Type = SplinePoint.MType.Linear;
				newSplinePoint.M1Type = SplinePoint.MType.Linear;
				AutoCalcAllUnmodifiedTangents();
			}
			// when we insert a new control point, copy the tangent from before if it exists, and cut it in half - we don't want to use inserted points here, as it's at 0.5, and we don't want the tangent to extend outwside the spline bounds
			else if (prev_M1Type != SplinePoint.MType.Linear && NewTangent.sqrMagnitude > 0.01f)
			{
				newSplinePoint.M0Type = SplinePoint.MType.Broken;
				newSplinePoint.M1Type = SplinePoint.MType.Broken;
				// The curve is split at uVal. The outer tangents are scaled by the share of the
				// segment each side keeps. For example, uVal 0.25 keeps 25% on the previous
				// point's side and 75% on the new point's side.
				newSplinePoint.m_M0 = NewTangent * (1.0f - uVal);
				newSplinePoint.m_M1 = prevSplinePoint.m_M1 * (1.0f - uVal);
				prevSplinePoint.m_M0 = prevSplinePoint.m_M0 * uVal;
				prevSplinePoint.m_M1 = NewTangent * uVal;

				// Marking the changed control points as Broken also flags them modified, so the
				// following auto-tangent pass leaves the split tangents alone.
				HandleControlPointTypeChange(NewIndex, 0, SplinePoint.MType.Broken, SplinePoint.MType.Broken);
				HandleControlPointTypeChange(NewIndex, 1, SplinePoint.MType.Broken, SplinePoint.MType.Broken);
				HandleControlPointTypeChange(Index, 0, SplinePoint.MType.Broken, SplinePoint.MType.Broken);
			}
			else
			{
				if (m_IsLooping == false)
				{
					// Despite its name, nextIndex is the point before the previous one on an open
					// spline.
					int nextIndex = GetPreviousIndex(Index);
					if (nextIndex != -1)
					{
						SplinePoint nextSplinePoint = splinePoints[nextIndex];
						SplinePoint.MType next_M1Type = nextSplinePoint.M1Type;
						if (next_M1Type != SplinePoint.MType.Linear)
						{
							nextSplinePoint.M1Type = SplinePoint.MType.Smooth;
							prevSplinePoint.M0Type = SplinePoint.MType.Smooth;
							prevSplinePoint.m_M0 = nextSplinePoint.m_M1;
							prevSplinePoint.M0Modified = nextSplinePoint.M1Modified;
							prevSplinePoint.M1Modified = false;
							prevSplinePoint.M1Type = SplinePoint.MType.Broken;
						}
						else
						{
							prevSplinePoint.M0Type = SplinePoint.MType.Linear;
							prevSplinePoint.M1Type = SplinePoint.MType.Linear;
						}
					}
				}
				else
				{
					if (prevSplinePoint.M1Modified == true)
					{
						newSplinePoint.m_M0 = prevSplinePoint.m_M1;
						newSplinePoint.M0Modified = true;
						newSplinePoint.M1Modified = false;
					}
					else
					{
						newSplinePoint.M0Modified = false;
						newSplinePoint.M1Modified = false;
					}
					newSplinePoint.M0Type = SplinePoint.MType.Smooth;
					prevSplinePoint.M1Type = SplinePoint.MType.Smooth;
				}
				// Tangents that are not flagged as modified are recomputed for the new layout.
				AutoCalcAllUnmodifiedTangents();
			}
		}
	}

	/// <summary>
	/// Handleds the deleted point - cleans up the tangents beforve and after the point.
	/// </summary>
	/// <param name="Index">Deleted point index.</param>
	public void HandleDeletedPoint(int Index)
	{
		SplinePoint[] splinePoints = SplinePoints();
		SplinePoint currSplinePoint = splinePoints[Index];
		TangentData tangentData;

		int nextIndex = GetNextIndex(Index);
		// The last point of an open spline has no following segment to repair, so nothing changes.
		if (nextIndex == -1)
		{
			return;
		}

		if (splinePoints[Index].M0Type == SplinePoint.MType.Linear)
		{
			tangentData = CalcTangentForPoint(Index);
			currSplinePoint.m_M0 = tangentData.m_M0;
			currSplinePoint.m_M1 = tangentData.m_M1;
			HandleControlPointTypeChange(Index, 1, SplinePoint.MType.Linear, SplinePoint.MType.Linear);
		}
		else
		{
			SplinePoint nextSplinePoint = splinePoints[nextIndex];
			if (nextSplinePoint.M0Type == SplinePoint.MType.Linear)
			{
				tangentData = CalcTangentForPoint(Index);
				currSplinePoint.M1Type = SplinePoint.MType.Broken;
				currSplinePoint.m_M1 = tangentData.m_M1;
			}
			else
			{
				// Both sides are made Smooth and share one tangent, so the join stays continuous.
				// The modified flag is copied so auto-calculation treats the shared tangent
				// consistently.
				currSplinePoint.M1Type = nextSplinePoint.M0Type = SplinePoint.MType.Smooth;
				currSplinePoint.m_M1 = nextSplinePoint.m_M0;
				currSplinePoint.M1Modified = nextSplinePoint.M0Modified;
				AutoCalcAllUnmodifiedTangents();
			}
		}
	}

	/// <summary>
	/// Internal - Calculates the auto tangent.
	/// </summary>
	/// <param name="Index">Index.</param>
	private void AutoCalcTangent(int Index)
	{
		SplinePoint[] splinePoints = SplinePoints();
		TangentData newTangent = CalcTangentForPoint(Index);
		splinePoints[Index].m_M0 = newTangent.m_M0;
		splinePoints[Index].m_M1 = newTangent.m_M1;
		// Every tangent is reset to automatic Smooth, discarding user edits.
		splinePoints[Index].M0Type = splinePoints[Index].M1Type = SplinePoint.MType.Smooth;
		splinePoints[Index].M0Modified = splinePoints[Index].M1Modified = false;
	}

	public void AutoCalcAllTangents()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			return;
		}
		for (int i = 0; i < splinePoints.Length; ++i)
		{
			AutoCalcTangent(i);
		}
	}

	private void AutoCalcAllUnmodifiedTangents()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			return;
		}

		for (int i = 0; i < splinePoints.Length; ++i)
		{
			// The return value is unused because the results are read from m_WorkTangentData right
			// after the call.
			CalcTangentForPoint(i);
			// Linear tangents are always recalculated, even when flagged as modified, so they stay
			// aligned with their straight edge.
			if (splinePoints[i].M0Modified == false || splinePoints[i].M0Type == SplinePoint.MType.Linear) splinePoints[i].m_M0 = m_WorkTangentData.m_M0;
			if (splinePoints[i].M1Modified == false || splinePoints[i].M1Type == SplinePoint.MType.Linear) splinePoints[i].m_M1 = m_WorkTangentData.m_M1;
		}

		for (int i = 0; i < splinePoints.Length; ++i)
		{
			int prevIndex = GetPreviousIndex(i);
			int nextIndex = GetNextIndex(i);
			// On an open spline the second-last point is treated as having no next neighbour, so
			// its outgoing side becomes Broken.
			if (m_IsLooping == false && i == splinePoints.Length - 2)
			{
				nextIndex = -1;
			}

			if (prevIndex != -1)
			{
				// Two facing sides are joined as Smooth only when neither was hand-edited.
				if (splinePoints[i].M0Modified == false && splinePoints[prevIndex].M1Modified == false)
				{
					SplinePoint prevSplinePoint = splinePoints[prevIndex];
					SplinePoint.MType t = splinePoints[i].M0Type = prevSplinePoint.M1Type = SplinePoint.MType.Smooth;
				}
			}
			else
			{
				// The open ends have no neighbour to join, so any non-Linear side there becomes
				// Broken.
				if (splinePoints[i].M0Type != SplinePoint.MType.Linear)
				{
					splinePoints[i].M0Type = SplinePoint.MType.Broken;
				}
			}

			if (nextIndex != -1)
			{
				if (splinePoints[i].M1Modified == false && splinePoints[nextIndex].M0Modified == false)
				{
					SplinePoint nextSplinePoint = splinePoints[nextIndex];
					SplinePoint.MType t = splinePoints[i].M1Type = nextSplinePoint.M0Type = SplinePoint.MType.Smooth;
				}
			}
			else
			{
				if (splinePoints[i].M1Type != SplinePoint.MType.Linear)
				{
					splinePoints[i].M1Type = SplinePoint.MType.Broken;
				}
			}
		}
	}

	/// <summary>
	/// Sets the tangent modified flag.
	/// </summary>
	/// <param name="Index">Index of the spline point to modify.</param>
	/// <param name="ControlPoint">Which control point to set, 0 = M0, 1 = M1.</param>
	public void SetTangentModified(int Index, int ControlPoint)
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null)
		{
			return;
		}
		if (ControlPoint == 0)
		{
			splinePoints[Index].M0Modified = true;
		}
		else
		{
			splinePoints[Index].M1Modified = true;
		}
	}

	/// <summary>
	/// Handles the control point type change.
	/// </summary>
	/// <param name="Index">The point index to change.</param>
	/// <param name="ControlPoint">Control point 0 = M0, 1 = M1.</param>
	/// <param name="PreviousType">The previous spline point type.</param>
	/// <param name="NewType">The new spline point type.</param>
	public void HandleControlPointTypeChange(int Index, int ControlPoint, SplinePoint.MType PreviousType, SplinePoint.MType NewType)
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null)
		{
			return;
		}
		// The control point is flagged as modified first, so later auto-tangent passes will not
		// overwrite the chosen type.
		SetTangentModified(Index, ControlPoint);

		TangentData newTangent;
		int prevIndex = GetPreviousIndex(Index);
		int nextIndex = GetNextIndex(Index);

		if (NewType == SplinePoint.MType.Linear)
		{
			SplinePoint CurSplinePoint = splinePoints[Index];
			// Linear applies to both sides of the point, whichever control point was changed.
			splinePoints[Index].M1Type =
			CurSplinePoint.M0Type = SplinePoint.MType.Linear;
			newTangent = CalcTangentForPoint(Index);
			splinePoints[Index].m_M0 = newTangent.m_M0;
			splinePoints[Index].m_M1 = newTangent.m_M1;
			// A neighbour facing a new Linear point is broken and locked, so its curve tangent is
			// no longer mirrored.
			if (prevIndex != -1 && splinePoints[prevIndex].M1Type != SplinePoint.MType.Linear)
			{
				splinePoints[prevIndex].M1Type = SplinePoint.MType.Broken;
				SetTangentModified(prevIndex, 1);
			}
			if (nextIndex != -1 && splinePoints[nextIndex].M0Type != SplinePoint.MType.Linear)
			{
				splinePoints[nextIndex].M0Type = SplinePoint.MType.Broken;
				SetTangentModified(nextIndex, 0);
			}
		}
		else if (NewType == SplinePoint.MType.Smooth)
		{
			if (ControlPoint == 0)
			{
				if (prevIndex != -1)
				{
					// A Smooth side cannot pair with a Linear neighbour, so it is downgraded to
					// Broken.
					if (splinePoints[prevIndex].M1Type == SplinePoint.MType.Linear)
					{
						splinePoints[Index].M0Type = SplinePoint.MType.Broken;
						if (PreviousType == SplinePoint.MType.Linear)
						{
							newTangent = CalcTangentForPoint(Index);
							splinePoints[Index].m_M0 = newTangent.m_M0;
						}
					}
					else
					{
						splinePoints[prevIndex].M1Type = SplinePoint.MType.Smooth;
						SetTangentModified(prevIndex, 1);
						// When leaving Linear, this side adopts the neighbour's tangent. Otherwise
						// the neighbour adopts this side's tangent, so the pair matches.
						if (PreviousType == SplinePoint.MType.Linear)
						{
							splinePoints[Index].m_M0 = splinePoints[prevIndex].m_M1;
						}
						else
						{
							splinePoints[prevIndex].m_M1 = splinePoints[Index].m_M0;
						}
					}
				}

				// The opposite side may not stay Linear when this side becomes curved, so it is
				// paired or broken.
				if (splinePoints[Index].M1Type == SplinePoint.MType.Linear)
				{
					if (nextIndex != -1 && splinePoints[nextIndex].M0Type != SplinePoint.MType.Linear)
					{
						SplinePoint currSplinePoint = splinePoints[Index];
						splinePoints[nextIndex].M0Type = SplinePoint.MType.Smooth;
						currSplinePoint.M1Type = SplinePoint.MType.Smooth;
						splinePoints[Index].m_M1 = splinePoints[nextIndex].m_M0;
						SetTangentModified(nextIndex, 0);
					}
					else
					{
						splinePoints[Index].M1Type = SplinePoint.MType.Broken;
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M1 = newTangent.m_M1;
					}
				}
			}
			else
			{
				if (nextIndex != -1)
				{
					if (splinePoints[nextIndex].M0Type == SplinePoint.MType.Linear)
					{
						splinePoints[Index].M1Type = SplinePoint.MType.Broken;
						if (PreviousType == SplinePoint.MType.Linear)
						{
							newTangent = CalcTangentForPoint(Index);
							splinePoints[Index].m_M1 = newTangent.m_M1;
						}
					}
					else
					{
						splinePoints[nextIndex].M0Type = SplinePoint.MType.Smooth;
						SetTangentModified(nextIndex, 0);
						if (PreviousType == SplinePoint.MType.Linear)
						{
							splinePoints[Index].m_M1 = splinePoints[nextIndex].m_M0;
						}
						else
						{
							splinePoints[nextIndex].m_M0 = splinePoints[Index].m_M1;
						}
					}
				}

				if (splinePoints[Index].M0Type == SplinePoint.MType.Linear)
				{
					if (prevIndex != -1 && splinePoints[prevIndex].M1Type != SplinePoint.MType.Linear)
					{
						SplinePoint currSplinePoint = splinePoints[Index];
						splinePoints[prevIndex].M1Type = SplinePoint.MType.Smooth;
						currSplinePoint.M0Type = SplinePoint.MType.Smooth;
						splinePoints[Index].m_M0 = splinePoints[prevIndex].m_M1;
						SetTangentModified(prevIndex, 1);
					}
					else
					{
						splinePoints[Index].M0Type = SplinePoint.MType.Broken;
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M0 = newTangent.m_M0;
					}
				}
			}
		}
		// New point type is broken
		else if (NewType == SplinePoint.MType.Broken)
		{
			if (ControlPoint == 0)
			{
				splinePoints[Index].M0Type = SplinePoint.MType.Broken;
				// Leaving Linear needs a real curve tangent, so one is borrowed from the neighbour
				// or auto-calculated.
				if (PreviousType == SplinePoint.MType.Linear)
				{
					if (prevIndex != -1 && splinePoints[prevIndex].M1Type != SplinePoint.MType.Linear)
					{
						splinePoints[Index].m_M0 = splinePoints[prevIndex].m_M1;
						SetTangentModified(prevIndex, 1);
					}
					else
					{
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M0 = newTangent.m_M0;
					}
				}

				if (splinePoints[Index].M1Type == SplinePoint.MType.Linear)
				{
					splinePoints[Index].M1Type = SplinePoint.MType.Broken;
					if (nextIndex != -1 && splinePoints[nextIndex].M0Type != SplinePoint.MType.Linear)
					{
						splinePoints[Index].m_M1 = splinePoints[nextIndex].m_M0;
					}
					else
					{
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M1 = newTangent.m_M1;
					}
				}
				// The neighbour's facing side is broken as well, so it no longer follows this
				// side.
				if (prevIndex != -1 && splinePoints[prevIndex].M1Type != SplinePoint.MType.Linear)
				{
					splinePoints[prevIndex].M1Type = SplinePoint.MType.Broken;
					SetTangentModified(prevIndex, 1);
				}
			}
			else
			{
				splinePoints[Index].M1Type = SplinePoint.MType.Broken;
				if (PreviousType == SplinePoint.MType.Linear)
				{
					if (nextIndex != -1 && splinePoints[nextIndex].M0Type != SplinePoint.MType.Linear)
					{
						splinePoints[Index].m_M1 = splinePoints[nextIndex].m_M0;
					}
					else
					{
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M1 = newTangent.m_M1;
					}
				}

				if (splinePoints[Index].M0Type == SplinePoint.MType.Linear)
				{
					splinePoints[Index].M0Type = SplinePoint.MType.Broken;
					if (prevIndex != -1 && splinePoints[prevIndex].M1Type != SplinePoint.MType.Linear)
					{
						splinePoints[Index].m_M0 = splinePoints[prevIndex].m_M1;
					}
					else
					{
						newTangent = CalcTangentForPoint(Index);
						splinePoints[Index].m_M0 = newTangent.m_M0;
					}

				}

				if (nextIndex != -1 && splinePoints[nextIndex].M0Type != SplinePoint.MType.Linear)
				{
					splinePoints[nextIndex].M0Type = SplinePoint.MType.Broken;
					SetTangentModified(nextIndex, 0);
				}
			}
		}
	}

	/// <summary>
	/// Gets the next optimised percentage on the spline.
	/// </summary>
	/// <returns>The next optimised percentage amount from 0-1.</returns>
	/// <param name="From">Current percentage.</param>
	/// <param name="MaxPercentage">Maximum percentage to return.</param>
	/// <param name="Tolerance">Spline optimisation tolerance, the bigger the number, the less 'points' or 'percentages' that will be returned.</param>
	/// <param name="MinDistance">Minimum distance between points on the spline, the bigger the number, the less 'points' or 'percentages' that will be returned.</param>
	public float GetNextOptimisedPercentage(float From, float MaxPercentage, float Tolerance = 70f, float MinDistance = 0.1f)
	{
		Vector3 forward = GetTangent(From);
		Quaternion startRot = Quaternion.LookRotation(forward);
		Quaternion lastRot = startRot;
		Vector3 cumulativeAngles = Vector3.zero;
		float lastFrom = From;
		// This is the arc length available between From and MaxPercentage, both fractions of the
		// total length.
		float availableDistOnCurve = ((MaxPercentage * m_Length) - (From * m_Length));
		float sumDist = 0;
		while (true)
		{
			m_TEMP_numSteps++;
			// this default step gives about 2000 points from 0-1 on a flat terrain spline
			float to = MoveAlongSpline(lastFrom, 0.1f);
			// On a loop the step can wrap below lastFrom, and that is treated as reaching the end.
			if (to >= MaxPercentage || to < lastFrom)
			{
				return MaxPercentage;
			}

			Vector3 newForward = GetTangent(to);
			Quaternion newRot = Quaternion.LookRotation(newForward);
			// The turn is measured from the start orientation and accumulated per axis after being
			// folded into signed angles.
			Vector3 angles = Framework.QuaternionUtil.Diff(startRot, newRot).eulerAngles;
			angles = Framework.Vector3Ext.ConstrainSignedAngle(angles);
			cumulativeAngles += Framework.Vector3Ext.Abs(angles);
			if (cumulativeAngles.x > Tolerance || cumulativeAngles.y > Tolerance || cumulativeAngles.z > Tolerance)
			{
				// If the very first step already exceeds the tolerance, the reference is reset, so
				// a sharp start cannot end the search at zero length.
				if (lastFrom == From)
				{
					startRot = newRot;
					cumulativeAngles = Vector3.zero;
				}
				else
				{
					// Breaks closer than MinDistance are not produced. The walk keeps going until
					// enough distance has built up.
					if (sumDist >= MinDistance)
					{
						float remainingDist = availableDistOnCurve - sumDist;
						angles = Framework.QuaternionUtil.Diff(lastRot, newRot).eulerAngles;
						angles = Framework.Vector3Ext.ConstrainSignedAngle(angles);
						// If the remaining distance is less than MinDistance, then it will cause numerical imprecisions and will also cause an infinite loop, so we just return the max
						// Otherwise if the distance is above 75% mark and the remaining bit of curve doesn't turn much, just return what we have
						if (remainingDist <= MinDistance
							|| (sumDist / availableDistOnCurve >= 0.75f && angles.magnitude < 2f))
						{
							return MaxPercentage;
						}
						return lastFrom;
					}
				}
			}

			// sumDist counts fixed 0.1 steps, matching the step passed to MoveAlongSpline.
			sumDist += 0.1f;
			lastFrom = to;
			lastRot = newRot;
		}
	}

	private int m_TEMP_numSteps;
	/// <summary>
	/// Calculates the optimised spline percentages.  The spline will have to create a new percentage value where it makes a new bend, or curve.
	/// </summary>
	/// <param name="Tolerance">Spline optimisation tolerance, the bigger the number, the less 'points' or 'percentages' that will be returned.</param>
	/// <param name="MinDistance">Minimum distance between points on the spline, the bigger the number, the less 'points' or 'percentages' that will be returned.</param>
	public void CalcOptimisedSplinePercentages(float Tolerance, float MinDistance)
	{
		// The rebuild below reads the caches, so any pending refresh runs first.
		Refresh(false);
		m_TEMP_numSteps = 0;
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			return;
		}
		if (!IsInitialised())
		{
			return;
		}
		SplineSegment[] splineSegments = SplineSegments();
		if (splineSegments == null)
		{
			return;
		}

		m_OptimisedSplinePercentages.Clear();

		// The list always starts at 0. Each segment then appends its end, plus intermediate breaks
		// for curved segments.
		m_OptimisedSplinePercentages.Add(0.0f);
		int num = m_IsLooping ? splinePoints.Length : splinePoints.Length - 1;
		float Percentage = 1.0f / (float)num;
		for (int i = 0; i < splineSegments.Length; ++i)
		{
			// A Linear segment needs no intermediate points, so only its end is added.
			if (splinePoints[i].M0Type == SplinePoint.MType.Linear)
			{
				// The last segment always ends at exactly 1.0, so the drawn line reaches the end
				// despite cache error.
				float to = i == splineSegments.Length - 1 ? 1.0f : GetPercentFromTPos(Percentage * (i + 1));
				m_OptimisedSplinePercentages.Add(to);
			}
			else
			{
				float from = GetPercentFromTPos(Percentage * i);
				float to = i == splineSegments.Length - 1 ? 1.0f : GetPercentFromTPos(Percentage * (i + 1));

				while (true)
				{
					from = GetNextOptimisedPercentage(from, to, Tolerance, MinDistance);
					m_OptimisedSplinePercentages.Add(from);
					// GetNextOptimisedPercentage returns `to` itself once it reaches the end,
					// which ends the loop. The end value is added before the check.
					if (from >= to)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets the spline segment index from percentage.
	/// </summary>
	/// <returns>The spline segment index.</returns>
	/// <param name="Percentage">value between 0-1.</param>
	public int GetSplineSegmentIndexFromPercentage(float Percentage)
	{
		float TPos = ClampTPos(Percentage);
		TPos = m_PercentToTPosCache.Sample(TPos);
		int numSections = m_SplineSegments.Length;
		// The percentage is first mapped to T, because segments are equal in T, not in length.
		return Mathf.Min(Mathf.FloorToInt(TPos * numSections), numSections - 1);
	}

	/// <summary>
	/// Gets the spline segment index from tpos.
	/// </summary>
	/// <returns>The spline segment index.</returns>
	/// <param name="TPos">TPos value between 0-1.</param>
	public int GetSplineSegmentIndexFromTPos(float TPos)
	{
		float Tpos = ClampTPos(TPos);
		int numSections = m_SplineSegments.Length;
		return Mathf.Min(Mathf.FloorToInt(Tpos * numSections), numSections - 1);
	}

	/// <summary>
	/// Reverses the direction of the spline.
	/// </summary>
	public void ReverseSplineDirection()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			return;
		}
		if (!IsInitialised())
		{
			return;
		}
		Refresh(false);

		SplinePoint tempPoint = new SplinePoint();

		int numSplinePoints = splinePoints.Length;
		// A looping spline keeps point 0 fixed and mirrors the others around it. An open spline
		// mirrors the whole array end to end.
		int from = m_IsLooping ? 0 : 1;
		// numToReverse is half the count, rounded up for a loop with an odd number of points. For
		// example, a loop of 5 points gives 3, and an open spline of 5 gives 2.
		int numToReverse = m_IsLooping ? ((numSplinePoints & 1) == 1 ? (numSplinePoints >> 1) + 1 : (numSplinePoints >> 1)) : (numSplinePoints >> 1);
		for (int i = 1 - from; i < numToReverse; ++i)
		{
			int index = numSplinePoints - i - from;
			tempPoint.m_Position = splinePoints[index].m_Position;
			splinePoints[index].m_Position = splinePoints[i].m_Position;
			splinePoints[i].m_Position = tempPoint.m_Position;
		}

		// Tangent pairs are swapped between mirrored points and between M0 and M1, and negated.
		// Travel direction is reversed, so each point's incoming tangent becomes its outgoing one.
		for (int i = 0; i < numToReverse; ++i)
		{
			int index = numSplinePoints - i - 1 - from;
			tempPoint.m_M0 = splinePoints[index].m_M0;
			tempPoint.m_M1 = splinePoints[index].m_M1;
			tempPoint.M0Type = splinePoints[index].M0Type;
			tempPoint.M1Type = splinePoints[index].M1Type;
			tempPoint.M0Modified = splinePoints[index].M0Modified;
			tempPoint.M1Modified = splinePoints[index].M1Modified;

			// The mirrored index here is offset by one from the position loop. Tangents belong to
			// segments starting at a point, so they shift by one point when the direction flips.
			splinePoints[index].m_M0 = -splinePoints[i].m_M1;
			splinePoints[index].m_M1 = -splinePoints[i].m_M0;
			splinePoints[index].M0Type = splinePoints[i].M1Type;
			splinePoints[index].M1Type = splinePoints[i].M0Type;
			splinePoints[index].M0Modified = splinePoints[i].M1Modified;
			splinePoints[index].M1Modified = splinePoints[i].M0Modified;

			splinePoints[i].m_M0 = -tempPoint.m_M1;
			splinePoints[i].m_M1 = -tempPoint.m_M0;
			splinePoints[i].M0Type = tempPoint.M1Type;
			splinePoints[i].M1Type = tempPoint.M0Type;
			splinePoints[i].M0Modified = tempPoint.M1Modified;
			splinePoints[i].M1Modified = tempPoint.M0Modified;
		}
	}

	/// <summary>
	/// Validates the loop flag, this function unsures the start and end points are in the correct state and handles the m_IsLooping flag correctly, be sure to call this function after this flag is set to ensure the spline is 'looping' correctly.
	/// </summary>
	public void ValidateLoopFlag()
	{
		SplinePoint[] splinePoints = SplinePoints();
		if (splinePoints == null || splinePoints.Length < 2)
		{
			return;
		}
		if (!IsInitialised())
		{
			return;
		}

		SplinePoint firstPoint = splinePoints[0];
		SplinePoint lastPoint = splinePoints[splinePoints.Length - 1];
		SplinePoint secondLastPoint = splinePoints[splinePoints.Length - 2];
		if (m_IsLooping)
		{
			// A loop between two Linear sides makes the closing edge straight. It gets
			// unit-direction tangents of half length, flagged modified, so auto-calculation keeps
			// them.
			if (secondLastPoint.M1Type == SplinePoint.MType.Linear && firstPoint.M0Type == SplinePoint.MType.Linear)
			{
				lastPoint.m_M0 = (firstPoint.m_Position - lastPoint.m_Position).normalized * 0.5f;
				lastPoint.m_M1 = (lastPoint.m_Position - firstPoint.m_Position).normalized * 0.5f;
				lastPoint.M1Type = lastPoint.M0Type = SplinePoint.MType.Linear;
				lastPoint.M0Modified = lastPoint.M1Modified = true;
			}
			else
			{
				lastPoint.M1Type = lastPoint.M0Type = SplinePoint.MType.Broken;
				// The return value is unused. The fallback tangents are read from
				// m_WorkTangentData below.
				CalcTangentForPoint(splinePoints.Length - 1);
				// Where a curved neighbour exists, the closing side is joined Smooth to it and
				// shares its tangent.
				if (secondLastPoint.M1Type != SplinePoint.MType.Linear)
				{
					lastPoint.m_M0 = secondLastPoint.m_M1;
					lastPoint.M0Type = secondLastPoint.M1Type = SplinePoint.MType.Smooth;
					lastPoint.M0Modified = secondLastPoint.M1Modified;
				}
				else
				{
					lastPoint.m_M0 = m_WorkTangentData.m_M0;
					lastPoint.M0Type = SplinePoint.MType.Broken;
					lastPoint.M0Modified = true;
				}

				if (firstPoint.M0Type != SplinePoint.MType.Linear)
				{
					lastPoint.m_M1 = firstPoint.m_M0;
					lastPoint.M1Type = firstPoint.M0Type = SplinePoint.MType.Smooth;
					lastPoint.M1Modified = firstPoint.M0Modified;
				}
				else
				{
					lastPoint.m_M1 = m_WorkTangentData.m_M1;
					lastPoint.M1Type = SplinePoint.MType.Broken;
					lastPoint.M1Modified = true;
				}
			}
		}
		else
		{
			// Opening the loop leaves the old joining sides without a neighbour, so they are
			// broken and locked.
			if (secondLastPoint.M1Type != SplinePoint.MType.Linear)
			{
				secondLastPoint.M1Type = SplinePoint.MType.Broken;
				secondLastPoint.M1Modified = true;
			}
			if (firstPoint.M0Type != SplinePoint.MType.Linear)
			{
				firstPoint.M0Type = SplinePoint.MType.Broken;
				firstPoint.M0Modified = true;
			}
		}
	}
}
