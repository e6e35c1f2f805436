/*
 * Float helpers for squaring, range normalising and remapping, frame-rate scaled interpolation,
 * angle wrapping and rounding; nearZero is the tolerance shared by NearZero and IsApproximately.
 */
using UnityEngine;

namespace Framework
{
	public static class FloatExt {
		public const float nearZero = 0.001f;

		public static bool NearZero(this float f) {
			return Mathf.Abs(f) < nearZero;
		}

		public static float Sqr(this float f)
		{
			return f * f;
		}

		public static float Sqrt(this float f)
		{
			return Mathf.Sqrt(f);
		}
		public static float ClampedSqrt(this float f)
		{
			// Clamp negatives to zero
			return f <= 0.0f ? 0.0f : Mathf.Sqrt(f);
		}

		public static float Inverse(this float f)
		{
			// The complement 1 - f, not 1/f, which Reciprocal gives.
			return 1.0f - f;
		}

		public static float Reciprocal(this float f)
		{
			return 1.0f/f;
		}

		/// Normalise a value relative to min and max.
		public static float Normalise(this float f, float min, float max)
		{
			return (f - min) / (max - min);
		}

		/// Remap a value into a new min/max range
		public static float Remap(this float f, float min, float max, float newMin, float newMax)
		{
			var normalised = (f - min) / (max - min);
			// Mathf.Lerp clamps its t to 0..1, so out-of-range input ends at newMin or newMax.
			return Mathf.Lerp(newMin, newMax, normalised);
		}

		/// Remap a value from one range of values to a new range, without clamping to 0-1
		public static float RemapValueInRange(this float OldValue, float OldMin, float OldMax, float NewMin = 0.0f, float NewMax = 1.0f)
		{
			float OldRange = OldMax - OldMin;

			// A zero or negative range returns NewMax instead of dividing by it.
			if (OldRange <= 0.0f)
			{
				return NewMax;
			}

			float Alpha = Mathf.Clamp01((OldValue - OldMin) / OldRange);

			return NewMin + (NewMax - NewMin) * Alpha;
		}

		public static float FrameCompensatedInterpRate(this float InterpRate)
		{
			// Scales a per-second rate by the frame time and caps it at 1: rate 10 at 0.2 s gives
			// 1, not 2.
			return Mathf.Min(InterpRate * Time.deltaTime, 1.0f);
		}

		public static float ConstrainAngle(this float f)
		{
			if (f < 0.0f || f > 360.0f)
			{
				// C# % keeps the dividend's sign, so -90 stays -90 and is lifted to 270; 360
				// itself is left unchanged.
				f = f % 360.0f;
				if (f < 0.0f)
				{
					f += 360.0f;
				}
			}
			return f;
		}


		public static float ConstrainSignedAngle(this float f)
		{
			if (f < -180.0f || f > 180.0f)
			{
				// After %, values lie in (-360, 360): 270 maps to -90, and -270 to 90.
				f = f % 360.0f;

				if (f < -180.0f)
				{
					f += 360.0f;
				}
				else if (f > 180.0f)
				{
					f -= 360.0f;
				}
			}

			return f;
		}

		public static float Percent(this float f)
		{
			return f/100.0f;
		}

		public static int RoundProperlyToInt(this float f)
		{
			var i = (int)f;
			if (f < 0.0f) {
				// Halves round away from zero: 2.5 gives 3 and -2.5 gives -3, where the cast alone
				// truncates toward zero.
				if ((f - i) <= -0.5f) i--;
			} else {
				if ((f - i) >= 0.5f) i++;
			}
			return i;
		}

		public static bool IsApproximately(this float f, float Value)
		{
			return (Mathf.Abs(f - Value) < nearZero);
		}
	}
} // ns Framework
