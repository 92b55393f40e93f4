using System;

namespace Calrevel.Drawing
{
	/// <summary>
	/// Curve helpers where t runs from 0 to 1.
	/// </summary>
	public static class Transforms
	{
		#region Bezier

		/// <summary>
		/// Cubic Bezier in Bernstein form, so t = 0 gives p0 and t = 1 gives p3.
		/// </summary>
		public static float Bezier(float t, float p0, float p1, float p2, float p3)
		{
			// Calc result.
			return (1.0f - t) * (1.0f - t) * (1.0f - t) * p0 +
					3 * (1.0f - t) * (1.0f - t) * t * p1 +
					3 * (1.0f - t) * t * t * p2 +
					t * t * t * p3;
		}

		/// <summary>
		/// Kochanek–Bartels (TCB) Hermite segment that interpolates between p1 and p2, with p0 and
		/// p3 setting the tangents a and b.
		/// </summary>
		public static float Hermite(float t, float ten, float cont, float bias, float p0, float p1, float p2, float p3)
		{
			float a,
				b;
			float tSquared,
				tCubed;

			// Compute points.
			tSquared = t * t;
			tCubed = tSquared * t;

			// Compute 'a'.
			a = (p1 - p0) * (1 + bias) * (1 - ten) * (1 - cont) / 2;
			a += (p2 - p1) * (1 - bias) * (1 - ten) * (1 + cont) / 2;

			// Compute 'b'.
			b = (p2 - p1) * (1 + bias) * (1 - ten) * (1 + cont) / 2;
			b += (p3 - p2) * (1 - bias) * (1 - ten) * (1 - cont) / 2;

			// Compute hermite basis functions.
			float h1 = 2.0f * tCubed - 3.0f * tSquared + 1;
			float h2 = tCubed - 2.0f * tSquared + t;
			float h3 = tCubed - tSquared;
			float h4 = -2.0f * tCubed + 3.0f * tSquared;

			// Compute a point along the curve.
			float pOut = h1 * p1 +
						h2 * a +
						h3 * b +
						h4 * p2;

			return pOut;
		}

		#endregion

		#region Ease

		// Linear interpolation returns a value between p1 and p2 with regard to the progression in t.
		public static float Linear(float t, float p1, float p2)
		{
			float result = p2 - p1;
			result *= t;
			return result + p1;
		}

		// Ease returns a commonly used spline function.
		public static float Ease(float t, float a, float b)
		{
			// Returns normalised progress over a piecewise curve: quadratic ease-in over [0, a),
			// linear through the middle, and quadratic ease-out over the last b. With a = 0.25 and
			// b = 0.25, k is 2/3.
			float k;
			float sum = a + b;

			// With no easing the result is linear. A zero a or b on its own still divides by zero
			// in its branch.
			if (sum == 0)
				return t;

			// The ease-in and ease-out lengths are scaled so they together fit within the unit
			// interval.
			if (sum > 1)
			{
				a /= sum;
				b /= sum;
			}

			k = 1 / (2 - a - b);

			if (t < a)
				return (k / a) * t * t;
			else if (t < 1.0 - b)
				return k * (2 * t - a);
			else
			{
				t = 1 - t;
				return 1 - (k / b) * t * t;
			}
		}

		#endregion

		#region Velocity

		/// <summary>
		/// Alternate velocity curve calculation.
		/// 
		/// Computes position given 't' (time)
		/// On the curve, which is [0, 1].
		/// 
		/// Equations for Position, Velocity, and Acceleration
		/// All derived from the following simple equations:
		/// a = deltaV / time
		/// v = deltaS / time
		/// </summary>
		public static float Velocity(float t, float acc, float dcc, float start, float end, int duration)
		{
			float accDuration;
			float dccDuration;
			float constVDuration;

			float deltaS;
			float sConst, sAcc, sDcc;
			float accConst;
			float dccConst;

			// The duration is split into acceleration, constant-speed and deceleration phases by
			// the fractions acc and dcc. Their sum should stay at or below 1, and a zero acc or
			// dcc makes sAcc or sDcc infinite.
			accDuration = duration * acc;
			dccDuration = duration * dcc;
			constVDuration = duration - (accDuration) - (dccDuration);

			// Positions.
			deltaS = end - start;
			// The peak speed is chosen so the area under the trapezoid speed profile equals
			// deltaS.
			sConst = deltaS / ((accDuration / 2) + (dccDuration / 2) + constVDuration);
			sAcc = sConst / accDuration;
			sDcc = sConst / dccDuration;

			accConst = (float)(0.5 * sAcc * Math.Pow(accDuration, 2));
			dccConst = (float)(0.5 * sDcc * Math.Pow(dccDuration, 2));

			// Anything passed to this function is assumed to
			// be between 0 and 1.
			int duration2 = (int)Math.Round(t * duration);

			// Check whether we're within the acceleration phase.
			float pos;
			// t is rounded to a whole step before choosing a phase, so the output moves in steps
			// of the duration.
			if (duration2 < accDuration)
			{
				// Calc the position of this iteration.
				pos = (float)(0.5 * sAcc * Math.Pow(duration2, 2));
			}
			else if (duration2 < accDuration + constVDuration)
			{
				// Calc the position of this iteration.
				pos = sConst * (duration2 - accDuration) + accConst;
			}
			else
			{
				// Calc the deceleration phase positions.
				pos = (float)(0.5 * sDcc * Math.Pow((duration - duration2), 2));

				// Calc the position by subtracting the deceleration position
				// From the total delta.
				pos = (float)(deltaS - pos);
			}

			return start + pos;
		}

		#endregion

		#region Gamma

		/// <summary>
		/// Plain power curve applied to the scaled input; unlike the overload below, it has no
		/// linear toe.
		/// </summary>
		public static float Gamma(float t, float gamma, float start, float end)
		{
			return (float)Math.Pow((end - start) * t, gamma);
		}

		public static float Gamma(float t, float gamma, float maxValue)
		{
			// A transfer curve with a linear segment below the break at 0.018 and a power segment
			// above it. Aslope matches the power curve's slope at the break, and Yint makes t = 1
			// give maxValue.
			float Xbreak = 0.018f,
				Yint,
				Aslope,
				PowerResult;

			Aslope = (float)(gamma * Math.Pow(Xbreak, gamma - 1));
			Yint = (Xbreak * Aslope - 1) / ((float)Math.Pow(Xbreak, gamma) - 1);

			float xScale = t * maxValue;
			if (xScale < (Xbreak * maxValue))
				PowerResult = Aslope * xScale;
			else
				PowerResult = (((Yint * (float)Math.Pow(t, gamma)) + (1 - Yint)) * maxValue);

			return PowerResult;
		}

		#endregion
	}
}
