/*
 * Wraps one shared System.Random to produce integers, floats in a range, colors between two
 * colors, and random unit directions in 2D and 3D.
 */
namespace IxteTia.Escapement.Utility {
    using System;
    using Microsoft.Xna.Framework;

    public static class RandomUtil {

        private static Random random = new Random();

        public static int NextInt(int maxValue) {
            return random.Next(maxValue);
        }

        public static int NextInt(int minValue, int maxValue) {
            return random.Next(minValue, maxValue);
        }

        public static float NextFloat() {
            return (float)random.NextDouble();
        }

        /// <summary>
        /// Scales a sample in [0, 1) into [min, max). For min 2 and max 6, a sample of 0.25 gives
        /// 3.
        /// </summary>
        public static float NextFloat(float min, float max) {
            return ((max - min) * (float)random.NextDouble()) + min;
        }

        public static float NextFloat(Range range) {
            return ((range.Maximum - range.Minimum) * (float)random.NextDouble()) + range.Minimum;
        }

        public static Color NextColor(Color color1, Color color2) {
            Vector3 c1 = color1.ToVector3();
            Vector3 c2 = color2.ToVector3();

            // Each RGB channel is picked separately between the two colors' channels, and this
            // Color constructor gives a fully opaque result.
            return new Color(NextFloat(c1.X, c2.X), NextFloat(c1.Y, c2.Y), NextFloat(c1.Z, c2.Z));
        }

        public static Vector2 NextUnitVector2() {
            double angle = random.NextDouble() * Math.PI * 2f;

            Vector2 ret = Vector2.Zero;
            ret.X = (float)Math.Cos(angle);
            ret.Y = (float)Math.Sin(angle);

            return ret;
        }

        public static Vector3 NextUnitVector3() {
            // Picking z uniformly in [-1, 1] and an angle uniformly, with a ring radius of sqrt(1
            // - z²), spreads the points evenly over the unit sphere.
            float theta = NextFloat(-MathHelper.Pi, MathHelper.Pi);
            float z = NextFloat(-1, 1);
            float x = (float)Math.Sqrt(1 - z * z);

            return new Vector3((float)Math.Cos(theta) * x, (float)Math.Sin(theta) * x, z);
        }
    }
}
