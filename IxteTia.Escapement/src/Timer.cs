/*
 * Keeps frame timing as static state. Update stores the last frame's length in seconds and the
 * total game time, and Elapsed reads as one sixtieth of a second until the first Update.
 */
namespace IxteTia.Escapement {
    using Microsoft.Xna.Framework;

    public static class Timer {

        private static float elapsed = 1.0f / 60f;
        private static double total = 0;

        public static float Elapsed {
            get {
                return Timer.elapsed;
            }
        }

        public static double Total {
            get {
                return Timer.total;
            }
        }

        public static void Update(GameTime gameTime) {
            Timer.elapsed = (float)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.001);
            // Total stays in milliseconds, unlike Elapsed.
            Timer.total = gameTime.TotalGameTime.TotalMilliseconds;
        }

    }
}
