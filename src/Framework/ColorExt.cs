/*
 * Colour helpers: each With method sets one channel on the struct copy it was given and returns
 * it, leaving the caller's colour unchanged; RGBEquals compares exactly and ignores alpha.
 */
using UnityEngine;

namespace Framework {
public static class ColorExt
{
	public static bool RGBEquals(this Color Col, Color Other)
	{
		return Col.r == Other.r &&
			   Col.g == Other.g &&
			   Col.b == Other.b;
	}

	public static Color WithR(this Color Col, float R)
	{
		Col.r = R;
		return Col;
	}
	public static Color WithG(this Color Col, float G)
	{
		Col.g = G;
		return Col;
	}
	public static Color WithB(this Color Col, float B)
	{
		Col.b = B;
		return Col;
	}
	public static Color WithA(this Color Col, float A)
	{
		Col.a = A;
		return Col;
	}

	public static Color Desaturate(this Color colour) {
		// Weighted grey: (1, 0, 0) gives 0.3 in every channel, and alpha is kept.
		var i = colour.r * 0.3f + colour.g * 0.59f + colour.b * 0.11f;
		return new Color(i, i, i, colour.a);
	}
}
} // ns Framework
