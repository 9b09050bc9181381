/*
 * Maps an elapsed time within a duration to eased progress, a value that mostly runs from 0 at
 * time zero to 1 at the end of the duration. Each curve family has In, Out, InOut and OutIn forms;
 * the InOut and OutIn forms split the duration in half and join two half-height pieces, either
 * inline or by calling the In and Out functions. Transform picks a curve from an Ease value and is
 * the single dispatch point, so a new Ease member needs a case there. Some curves overshoot below
 * 0 or above 1 by design, and several give NaN or values outside 0 to 1 when time falls outside 0
 * to duration.
 */
using System;
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Utility {

	public static class Easing {

		/// <summary>
		/// Piecewise-parabola constants for BounceOut: the Threshold values split normalized time
		/// into bands and the Bounce values are the heights each later parabola is lifted to.
		/// </summary>
		private const float BounceConstant = 7.5625f;
		private const float Threshold1 = 0.363636f;
		private const float Threshold15 = 0.545454f;
		private const float Threshold2 = 0.727272f;
		private const float Threshold225 = 0.818181f;
		private const float Threshold25 = 0.90909f;
		private const float Threshold2625 = 0.954545f;
		private const float Bounce1 = 0.75f;
		private const float Bounce2 = 0.9375f;
		private const float Bounce3 = 0.984375f;

		/// <summary>
		/// The zero check forces an exact 0 at the start; without it the formula gives 2 to the
		/// power of -10, about 0.000977.
		/// </summary>
		public static float ExponentialIn(float time, float duration) {
			return time == 0 ? 0f : (float)Math.Pow(2f, 10f * (time / duration - 1f));
		}

		/// <summary>
		/// The equality check forces an exact 1 at the end; the formula alone yields 1 minus 2 to
		/// the power of -10, about 0.999.
		/// </summary>
		public static float ExponentialOut(float time, float duration) {
			return time == duration ? 1 : -(float)Math.Pow(2f, -10f * time / duration) + 1f;
		}

		/// <summary>
		/// Times outside 0 to duration are clamped to 0 or 1 before the formula runs.
		/// </summary>
		public static float ExponentialInOut(float time, float duration) {
			if (time <= 0f)
				return 0f;
			if (time >= duration)
				return 1f;

			// Dividing by half the duration turns time into a 0 to 2 range, where values below 1
			// are the first half of the curve.
			if ((time /= duration / 2f) < 1f)
				return 0.5f * (float)Math.Pow(2f, 10f * (time - 1f));
			return 0.5f * (-(float)Math.Pow(2f, -10f * (time -= 1f)) + 2f);
		}

		/// <summary>
		/// OutIn pattern: the first half runs the Out curve on doubled time scaled to half height,
		/// and the second half runs the In curve on time shifted back to start at zero, plus 0.5;
		/// for example, QuadraticOutIn at time 0.25 of 1 gives QuadraticOut(0.5, 1) / 2 = 0.75 / 2
		/// = 0.375.
		/// </summary>
		public static float ExponentialOutIn(float time, float duration) {
			return time < duration / 2f ?
				(ExponentialOut(time * 2f, duration) / 2f) :
				(ExponentialIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		public static float QuadraticIn(float time, float duration) {
			return (time /= duration) * time;
		}

		public static float QuadraticOut(float time, float duration) {
			return -1f * (time /= duration) * (time - 2f);
		}

		/// <summary>
		/// Example with duration 1: time 0.25 becomes 0.5 after scaling, giving 0.5 * 0.25 = 0.125;
		/// time 0.75 becomes 1.5, then 0.5, giving -0.5 * (0.5 * -1.5 - 1) = 0.875.
		/// </summary>
		public static float QuadraticInOut(float time, float duration) {
			if ((time /= duration / 2f) < 1f)
				return 0.5f * time * time;
			return -0.5f * ((time -= 1f) * (time - 2f) - 1f);
		}

		public static float QuadraticOutIn(float time, float duration) {
			return time < duration / 2f ?
				(QuadraticOut(time * 2f, duration) / 2f) :
				(QuadraticIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		public static float CubicIn(float time, float duration) {
			return (time /= duration) * time * time;
		}

		public static float CubicOut(float time, float duration) {
			return (time = time / duration - 1f) * time * time + 1f;
		}

		public static float CubicInOut(float time, float duration) {
			if ((time /= duration / 2f) < 1f)
				return 0.5f * time * time * time;
			return ((time -= 2f) * time * time + 2f) / 2f;
		}

		/// <summary>
		/// Its branch test holds for any time below twice the duration, so within 0 to duration
		/// only the CubicOut half runs; for example, time 0.5 of 1 gives CubicOut(1, 1) / 2 = 0.5,
		/// and time 1 gives CubicOut(2, 1) / 2 = 1.
		/// </summary>
		public static float CubicOutIn(float time, float duration) {
			return time / duration / 2f < 1f ?
				(CubicOut(time * 2f, duration) / 2f) :
				(CubicIn(time, duration) / 2f + 0.5f);
		}

		public static float QuarticIn(float time, float duration) {
			return (time /= duration) * time * time * time;
		}

		public static float QuarticOut(float time, float duration) {
			return -1f * ((time = time / duration - 1f) * time * time * time - 1f);
		}

		public static float QuarticInOut(float time, float duration) {
			if ((time /= duration / 2f) < 1f)
				return 0.5f * time * time * time * time;
			return -0.5f * ((time -= 2f) * time * time * time - 2f);
		}

		public static float QuarticOutIn(float time, float duration) {
			return time < duration / 2f ?
				(QuarticOut(time * 2f, duration) / 2f) :
				(QuarticIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		public static float QuinticIn(float time, float duration) {
			return (time /= duration) * time * time * time * time;
		}

		public static float QuinticOut(float time, float duration) {
			return (time = time / duration - 1f) * time * time * time * time + 1f;
		}

		public static float QuinticInOut(float time, float duration) {
			if ((time /= duration / 2f) < 1f)
				return 0.5f * time * time * time * time * time;
			return 0.5f * ((time -= 2f) * time * time * time * time + 2f);
		}

		public static float QuinticOutIn(float time, float duration) {
			return time < duration / 2f ?
				(QuinticOut(time * 2f, duration) / 2f) :
				(QuinticIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		public static float SineIn(float time, float duration) {
			return -1f * (float)Math.Cos((time / duration) * (Math.PI / 2.0)) + 1f;
		}

		public static float SineOut(float time, float duration) {
			return (float)Math.Sin((time / duration) * (Math.PI / 2.0));
		}

		public static float SineInOut(float time, float duration) {
			return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1f);
		}

		public static float SineOutIn(float time, float duration) {
			return time < duration / 2f ?
				(SineOut(time * 2f, duration) / 2f) :
				(SineIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		/// <summary>
		/// Mirrors BounceOut in both time and value; at time 0, BounceOut(duration) is 1, so the
		/// result is 0.
		/// </summary>
		public static float BounceIn(float time, float duration) {
			return 1f - BounceOut(duration - time, duration);
		}

		/// <summary>
		/// Example: normalized time 0.5 falls in the second band, so (0.5 - 0.545454) squared is
		/// about 0.002066, times 7.5625 gives 0.015625, plus 0.75 gives 0.765625.
		/// </summary>
		public static float BounceOut(float time, float duration) {
			if ((time = time / duration) < Threshold1)
				return BounceConstant * time * time;
			if (time < Threshold2)
				return BounceConstant * (time -= Threshold15) * time + Bounce1;
			if (time < Threshold25)
				return BounceConstant * (time -= Threshold225) * time + Bounce2;
			return BounceConstant * (time -= Threshold2625) * time + Bounce3;
		}

		public static float BounceInOut(float time, float duration) {
			return time < duration / 2f ?
				(BounceIn(time * 2f, duration) / 2f) :
				(BounceOut(time * 2f - duration, duration) / 2f + 0.5f);
		}

		public static float BounceOutIn(float time, float duration) {
			return time < duration / 2f ?
				(BounceOut(time * 2f, duration) / 2f) :
				(BounceIn(time * 2f - duration, duration) / 2f + 0.5f);
		}

		/// <summary>
		/// Dips below zero before rising; for example, time 0.5 of 1 gives 0.25 * (2.70158 * 0.5 -
		/// 1.70158), about -0.0877.
		/// </summary>
		public static float BackIn(float time, float duration) {
			const float overshoot = 1.70158f;
			return (time /= duration) * time * ((overshoot + 1f) * time - overshoot);
		}

		public static float BackOut(float time, float duration) {
			const float overshoot = 1.70158f;
			return (time = time / duration - 1f) * time * ((overshoot + 1f) * time + overshoot) + 1f;
		}

		/// <summary>
		/// The overshoot is multiplied by 1.525 inside whichever return runs, and only one return
		/// runs per call, so each call sees the scaled value exactly once.
		/// </summary>
		public static float BackInOut(float time, float duration) {
			float overshoot = 1.70158f;
			if ((time /= duration / 2f) < 1f)
				return 0.5f * time * time * (((overshoot *= 1.525f) + 1f) * time - overshoot);
			return 0.5f * ((time -= 2f) * time * (((overshoot *= 1.525f) + 1f) * time + overshoot) + 2f);
		}

		/// <summary>
		/// A circular curve, 1 minus the square root of 1 minus t squared; when time goes beyond
		/// duration, Math.Sqrt receives a negative number and the result is NaN.
		/// </summary>
		public static float ElasticIn(float time, float duration) {
			return -1f * (float)(Math.Sqrt(1.0 - (time /= duration) * time) - 1.0);
		}

		public static float ElasticOut(float time, float duration) {
			return (float)Math.Sqrt(1f - (time = time / duration - 1f) * time);
		}

		public static float ElasticInOut(float time, float duration) {
			if ((time /= duration / 2f) < 1f)
				return -0.5f * (float)(Math.Sqrt(1f - time * time) - 1.0);
			return 0.5f * (float)(Math.Sqrt(1f - (time -= 2f) * time) + 1.0);
		}

		// A true elastic out (period 0.2), unlike the circular Elastic* above.
		public static float ElasticOut20(float time, float duration) {
			// A decaying sine around 1: at time 0, the sine term is sin(-pi/2) = -1 and the decay
			// factor is 1, so the result is 0; at or past the duration it returns exactly 1.
			return time >= duration ? 1f : (float)(Math.Pow(2.0, -10.0 * (time /= duration)) * Math.Sin((time - 0.05) * MathHelper.TwoPi / 0.2)) + 1f;
		}

		/// <summary>
		/// Treats time as already normalized by using a duration of 1.
		/// </summary>
		public static float Transform(Ease ease, float time) {
			return Transform(ease, time, 1f);
		}

		public static float Transform(Ease ease, float time, float duration) {
			switch (ease) {
				// A hard step: 0 for the whole duration and 1 once time reaches it.
				case Ease.None:
					return time / duration < 1f ? 0 : 1f;
				case Ease.Linear:
					return time / duration;
				case Ease.ExponentialIn:
					return ExponentialIn(time, duration);
				case Ease.ExponentialOut:
					return ExponentialOut(time, duration);
				case Ease.ExponentialInOut:
					return ExponentialInOut(time, duration);
				case Ease.ExponentialOutIn:
					return ExponentialOutIn(time, duration);
				case Ease.QuadraticIn:
					return QuadraticIn(time, duration);
				case Ease.QuadraticOut:
					return QuadraticOut(time, duration);
				case Ease.QuadraticInOut:
					return QuadraticInOut(time, duration);
				case Ease.QuadraticOutIn:
					return QuadraticOutIn(time, duration);
				case Ease.CubicIn:
					return CubicIn(time, duration);
				case Ease.CubicOut:
					return CubicOut(time, duration);
				case Ease.CubicInOut:
					return CubicInOut(time, duration);
				case Ease.CubicOutIn:
					return CubicOutIn(time, duration);
				case Ease.QuarticIn:
					return QuarticIn(time, duration);
				case Ease.QuarticOut:
					return QuarticOut(time, duration);
				case Ease.QuarticInOut:
					return QuarticInOut(time, duration);
				case Ease.QuarticOutIn:
					return QuarticOutIn(time, duration);
				case Ease.QuinticIn:
					return QuinticIn(time, duration);
				case Ease.QuinticOut:
					return QuinticOut(time, duration);
				case Ease.QuinticInOut:
					return QuinticInOut(time, duration);
				case Ease.QuinticOutIn:
					return QuinticOutIn(time, duration);
				case Ease.SineIn:
					return SineIn(time, duration);
				case Ease.SineOut:
					return SineOut(time, duration);
				case Ease.SineInOut:
					return SineInOut(time, duration);
				case Ease.SineOutIn:
					return SineOutIn(time, duration);
				case Ease.BounceIn:
					return BounceIn(time, duration);
				case Ease.BounceOut:
					return BounceOut(time, duration);
				case Ease.BounceInOut:
					return BounceInOut(time, duration);
				case Ease.BounceOutIn:
					return BounceOutIn(time, duration);
				case Ease.BackIn:
					return BackIn(time, duration);
				case Ease.BackOut:
					return BackOut(time, duration);
				case Ease.BackInOut:
					return BackInOut(time, duration);
				case Ease.ElasticIn:
					return ElasticIn(time, duration);
				case Ease.ElasticOut:
					return ElasticOut(time, duration);
				case Ease.ElasticInOut:
					return ElasticInOut(time, duration);
				case Ease.Il:
					return (float)Math.Sqrt(time / duration);
				// A cubic that is 0 at the start, 1 at the end, and flat at one third of the way,
				// where it holds 1/9.
				case Ease.SlowStayFast:
					return 3f * (float)Math.Pow(time / duration - 1f / 3f, 3) + 1f / 9f;
				case Ease.ZeroToOne:
					return MathHelper.SmoothStep(0f, 1f, time / duration);
				case Ease.ElasticOut20:
					return ElasticOut20(time, duration);
			}
			// Reached only for an Ease value without a case above.
			throw new ArgumentException("Invalid ease type");
		}

		/// <summary>
		/// Staggers numEntries animations over one shared x: entry n starts at (1 - overlap) * n /
		/// (numEntries - 1) and runs for a span of overlap, clamped to 0 to 1. For example, with 3
		/// entries and overlap 0.5, entry 1 starts at 0.25, so x = 0.5 gives 0.5. It expects at
		/// least 2 entries and a positive overlap, since both appear as divisors.
		/// </summary>
		public static float Step(float x, int n, int numEntries, float overlap) {
			var ret = (x - (1f - overlap) * n / (numEntries - 1)) / overlap;

			if (ret < 0f)
				return 0f;
			if (ret > 1f)
				return 1f;
			return ret;
		}
	}
}
