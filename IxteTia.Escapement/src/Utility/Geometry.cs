using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Utility
{
	/// <summary>
	/// Angles are in radians from +X with y pointing down, as on screen, so UP is negative and DOWN
	/// positive. LEFT is +Pi and UP_LEFT is -3Pi/4, so these values lie in (-Pi, Pi].
	/// </summary>
	public static class Geometry
	{
		public const float UP = -MathHelper.PiOver2;
		public const float UP_RIGHT = -MathHelper.PiOver4;
		public const float RIGHT = 0.0f;
		public const float DOWN_RIGHT = MathHelper.PiOver4;
		public const float DOWN = MathHelper.PiOver2;
		public const float DOWN_LEFT = MathHelper.PiOver4 * 3.0f;
		public const float LEFT = MathHelper.Pi;
		public const float UP_LEFT = -MathHelper.PiOver4 * 3.0f;

		/// <summary>
		/// The result is squared, so callers should compare it against a squared radius. For p (1,
		/// 1) and segment (0, 0) to (2, 0): c1 = 2, c2 = 4, b = 0.5, the closest point is (1, 0)
		/// and the result is 1. A zero-length segment gives c1 = 0 and returns at the first branch,
		/// so c2 is never zero when it is divided by.
		/// </summary>
		public static float DistanceSquaredOfPointToSegment(Vector2 p, Vector2 s0, Vector2 s1)
		{
			// Return minimum squared distance between line segment s0s1 and point p.

			Vector2 v = Vector2.Zero;
			Vector2 w = Vector2.Zero;

			// Direction of segment.
			v.X = s1.X - s0.X;
			v.Y = s1.Y - s0.Y;

			// Direction from first segment point to given point.
			w.X = p.X - s0.X;
			w.Y = p.Y - s0.Y;

			// Dot product.
			float c1 = w.X * v.X + w.Y * v.Y;

			// Is the closest point to the given point before the first segment point?
			if (c1 <= float.Epsilon)
			{
				// Calculate the distance from the point to the first segment point.
				return (p.X - s0.X) * (p.X - s0.X) + (p.Y - s0.Y) * (p.Y - s0.Y);
			}

			// Line length squared.
			float c2 = v.X * v.X + v.Y * v.Y;

			// Is the closest point to the given point past the second segment point?
			if (c2 <= c1)
			{
				// Calculate the distance from the point to the second segment point.
				return (p.X - s1.X) * (p.X - s1.X) + (p.Y - s1.Y) * (p.Y - s1.Y);
			}

			// "b" specifies how far the closest point on the line is from the
			// first segment point in "segment lengths".
			float b = c1 / c2;

			Vector2 L = Vector2.Zero;

			// Calculate the point on the line closest to the given point.
			L.X = v.X * b + s0.X;
			L.Y = v.Y * b + s0.Y;

			// Calculate the distance from the point to the line.
			return (p.X - L.X) * (p.X - L.X) + (p.Y - L.Y) * (p.Y - L.Y);
		}

		/// <summary>
		/// This gives the same result as the overload above. It takes the vectors by ref and
		/// returns the distance through an out parameter.
		/// </summary>
		public static void DistanceSquaredOfPointToSegment(ref Vector2 p, ref Vector2 s0, ref Vector2 s1, out float distanceSquared)
		{
			// Return minimum squared distance between line segment s0s1 and point p.

			Vector2 v = Vector2.Zero;
			Vector2 w = Vector2.Zero;

			// Direction of segment.
			v.X = s1.X - s0.X;
			v.Y = s1.Y - s0.Y;

			// Direction from first segment point to given point.
			w.X = p.X - s0.X;
			w.Y = p.Y - s0.Y;

			// Dot product.
			float c1 = w.X * v.X + w.Y * v.Y;

			// Is the closest point to the given point before the first segment point?
			if (c1 <= float.Epsilon)
			{
				// Calculate the distance from the point to the first segment point.
				distanceSquared = (p.X - s0.X) * (p.X - s0.X) + (p.Y - s0.Y) * (p.Y - s0.Y);
			}
			else
			{
				// Line length squared.
				float c2 = v.X * v.X + v.Y * v.Y;

				// Is the closest point to the given point past the second segment point?
				if (c2 <= c1)
				{
					// Calculate the distance from the point to the second segment point.
					distanceSquared = (p.X - s1.X) * (p.X - s1.X) + (p.Y - s1.Y) * (p.Y - s1.Y);
				}
				else
				{
					// "b" specifies how far the closest point on the line is from the
					// first segment point in "segment lengths".
					float b = c1 / c2;

					Vector2 L = Vector2.Zero;

					// Calculate the point on the line closest to the given point.
					L.X = v.X * b + s0.X;
					L.Y = v.Y * b + s0.Y;

					// Calculate the distance from the point to the line.
					distanceSquared = (p.X - L.X) * (p.X - L.X) + (p.Y - L.Y) * (p.Y - L.Y);
				}
			}
		}
	}
}
