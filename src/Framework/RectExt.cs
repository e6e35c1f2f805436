/*
 * Extension methods on Unity's Rect struct, plus two shared rects. Rect is passed by value, so
 * each Rect-returning method edits its own copy and returns it, and the caller's rect is left
 * unchanged, which lets calls be chained. Inflate, Deflate, MinSize and MaxSize grow or shrink
 * about the centre. Clamp, Intersects, Centre and Encapsulate compare against another rect, and
 * the screen checks compare against the current screen size.
 */
using UnityEngine;

namespace Framework {
	public static class RectExt {
		// Can be used instead of Rect.zero constant to avoid a warning about comparisons to floats.
		public static Rect zero      = default;

		public static Rect unit      = new Rect(Vector2.zero, Vector2.one);

		public static Rect WithX(this Rect r, float x)             { r.x = x;                                  return r; }
		public static Rect WithY(this Rect r, float y)             { r.y = y;                                  return r; }
		public static Rect WithPosition(this Rect r, float x, float y) { r.x = x; r.y = y;                     return r; }
		public static Rect WithPosition(this Rect r, Vector2 position) { r.position = position;               return r; }
		public static Rect WithWidth(this Rect r, float width)     { r.width = width;                          return r; }
		public static Rect WithHeight(this Rect r, float height)   { r.height = height;                        return r; }
		public static Rect WithSize(this Rect r, float width, float height) { r.width = width; r.height = height; return r; }
		public static Rect WithSize(this Rect r, Vector2 size)     { r.width = size.x; r.height = size.y;      return r; }

		public static Rect Offset(this Rect r, float x, float y)   { r.x += x; r.y += y;                       return r; }
		public static Rect Offset(this Rect r, Vector2 offset)     { r.position += offset;                     return r; }

		/// <summary>
		/// Grows by x on both left and right, so width rises by 2x: (10,10,20,20).Inflate(5,2)
		/// gives (5,8,30,24).
		/// </summary>
		public static Rect Inflate(this Rect r, float x, float y)  { r.x -= x; r.y -= y; r.width += x*2; r.height += y*2; return r; }
		public static Rect InflateX(this Rect r, float x)          { r.x -= x;            r.width += x*2;                   return r; }
		public static Rect InflateY(this Rect r, float y)          {           r.y -= y;              r.height += y*2;              return r; }

		/// <summary>
		/// Nothing stops the size going negative: deflating a width of 4 by 3 leaves a width of -2.
		/// </summary>
		public static Rect Deflate(this Rect r, float x, float y)  { r.x += x; r.y += y; r.width -= x*2; r.height -= y*2; return r; }
		public static Rect DeflateX(this Rect r, float x)          { r.x += x;            r.width -= x*2;                   return r; }
		public static Rect DeflateY(this Rect r, float y)          {           r.y += y;              r.height -= y*2;              return r; }

		/// <summary>
		/// Setting xMin and yMin keeps the max corner fixed, so the size shrinks by the offset:
		/// (0,0,10,10).AdjustMin(2,3) gives (2,3,8,7).
		/// </summary>
		public static Rect AdjustMin(this Rect r, float x, float y)  { r.xMin += x; r.yMin += y;               return r; }
		public static Rect AdjustMin(this Rect r, Vector2 offset)    { r.min += offset;                        return r; }
		public static Rect AdjustMinX(this Rect r, float x)          { r.xMin += x;                            return r; }
		public static Rect AdjustMinY(this Rect r, float y)          {               r.yMin += y;              return r; }

		/// <summary>
		/// Splits the shortfall evenly between both sides, keeping the centre: a width of 6 with a
		/// minimum of 10 is inflated by 2 on each side. Sizes already large enough are unchanged.
		/// </summary>
		public static Rect MinSize(this Rect r, float x, float y)  { if (r.width  < x) r = r.InflateX((x-r.width)   / 2);
		                                                             if (r.height < y) r = r.InflateY((y-r.height)  / 2); return r; }
		/// <summary>
		/// Shrinks symmetrically about the centre: a width of 14 with a maximum of 10 is deflated
		/// by 2 on each side.
		/// </summary>
		public static Rect MaxSize(this Rect r, float x, float y)  { if (r.width  > x) r = r.DeflateX((r.width - x)  / 2);
		                                                             if (r.height > y) r = r.DeflateY((r.height - y) / 2); return r; }

		/// <summary>
		/// Moves r inside other without resizing it: (8,0,4,4) clamped to (0,0,10,10) has its x
		/// moved to 6 so its right edge meets 10.
		/// </summary>
		public static Rect Clamp(this Rect r, Rect other) {
			r.x = Mathf.Clamp(r.x, other.x, other.xMax - r.width);
			r.y = Mathf.Clamp(r.y, other.y, other.yMax - r.height);
			return r;
		}

		/// <summary>
		/// Comparisons are strict, so rects that only share an edge do not count as intersecting.
		/// </summary>
		public static bool Intersects(this Rect r, Rect other) {
			return other.xMin < r.xMax &&
			r.xMin < other.xMax &&
			other.yMin < r.yMax &&
			r.yMin < other.yMax;
		}

		/// <summary>
		/// A rect of other's size centred in this rect. Example: r (0,0,10,10), other 4x4 gives
		/// (3,3,4,4).
		/// </summary>
		public static Rect Centre(this Rect r, Rect other) {
			return new Rect(r.x + (r.width - other.width) * 0.5f,
			r.y + (r.height - other.height) * 0.5f,
			other.width, other.height);
		}

		/// <summary>
		/// Gives the smallest rect covering both: (0,0,2,2) with (5,1,1,3) gives (0,0,6,4).
		/// </summary>
		public static Rect Encapsulate(this Rect r, Rect other) {
			float x  = Mathf.Min(r.x,    other.x),
			y  = Mathf.Min(r.y,    other.y),
			xM = Mathf.Max(r.xMax, other.xMax),
			yM = Mathf.Max(r.yMax, other.yMax);
			r.x      = x;  r.y = y;
			r.width  = xM - x;
			r.height = yM - y;
			return r;
		}

		// http://forum.unity3d.com/threads/expose-isguivisible-to-editor.213623/#post-2747540
		public static bool IsOnScreen(this Rect r) {
			// True when any part overlaps the area from zero to Screen.width by Screen.height, so
			// a rect that is only partly on screen still counts.
			return 0 < r.xMax && r.xMin < Screen.width &&
			0 < r.yMax && r.yMin < Screen.height;
		}

		/// <summary>
		/// Scales the width by the screen's height-to-width ratio, clamps both sides to 0..1 and
		/// keeps r's centre; on a 1920x1080 screen a width of 1 becomes 0.5625.
		/// </summary>
		public static Rect  AspectCorrect(this Rect r) {
			var a      = (float) Screen.height / Screen.width;
			var s      = new Vector2(Mathf.Clamp01(r.width *a), Mathf.Clamp01(r.height));
			var center = r.center - s * 0.5f;
			return new Rect(center, s);
		}
	}
}
