using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Components;

namespace IxteTia.Escapement
{
    public static class Global
    {
        /// <summary>
        /// With 100 pixels per meter, 250 pixels is 2.5 meters.
        /// </summary>
        public const int PixelsPerMeter = 100;

        /// <summary>
        /// Compute the number of meters that the specified pixels represent. 
        /// </summary>
        /// <param name="pixels">The number of pixels to convert.</param>
        /// <returns>The number of meters that the pixels represent.</returns>
        public static float PixelsToMeters(int pixels)
        {
            // The float cast forces float division. Integer division would turn 250 into 2 rather
            // than 2.5.
            return pixels / (float)PixelsPerMeter;
        }

        /// <summary>
        /// Compute the number of meters that the specified X and Y pixel values represent. 
        /// </summary>
        /// <param name="xPixels">The number of pixels coming from the X axis to convert.</param>
        /// <param name="yPixels">The number of pixels coming from the Y axis to convert.</param>
        /// <returns>A <see cref="Vector2"/> whose X and Y coordinates represent the specified X and Y pixel values in terms of meter units.</returns>
        public static Vector2 PixelsToMeters(int xPixels, int yPixels)
        {
            return new Vector2(xPixels / (float)PixelsPerMeter, yPixels / (float)PixelsPerMeter);
        }

        /// <summary>
        /// Compute the number of meters that the specified vector of pixels represent. 
        /// </summary>
        /// <param name="pos">The vector containing the X and Y pixel values to be converted.</param>
        /// <returns>A <see cref="Vector2"/> whose X and Y coordinates represent the specified X and Y pixel values in terms of meter units.</returns>
        public static Vector2 PixelsToMeters(Vector2 pos)
        {
            // Divides both components, so (250, 50) becomes (2.5, 0.5).
            return pos / (float)PixelsPerMeter;
        }

        /// <summary>
        /// Scale the texture by a set of desired width/height dimensions
        /// </summary>
        /// <param name="texture">The texture to scale</param>
        /// <param name="width">The desired width</param>
        /// <param name="height">The desired height</param>
        /// <returns>A <see cref="Vector2"/> whose X and Y coordinates represent the scale to apply to the texture to obtain the specified width/height dimensions.</returns>
        public static Vector2 ScaleFromPixels(Texture2D texture, int width, int height)
        {
            // Each factor is the target size divided by the texture size. A 64x32 texture drawn at
            // 128x16 gives (2, 0.5). A zero texture dimension gives infinity or NaN, not an
            // exception.
            return new Vector2((float)width / texture.Width, (float)height / texture.Height);
        }

        /// <summary>
        /// Scale the graphics texture by a set of desired width/height dimensions
        /// </summary>
        /// <param name="graphic">The graphics component to scale</param>
        /// <param name="width">The desired width</param>
        /// <param name="height">The desired height</param>
        /// <returns>A <see cref="Vector2"/> whose X and Y coordinates represent the scale to apply to the texture to obtain the specified width/height dimensions.</returns>
        public static Vector2 ScaleFromPixels(Graphic graphic, int width, int height)
        {
            // Same as the texture overload, using the graphic's texture, which must not be null.
            return new Vector2((float)width / graphic.Texture.Width, (float)height / graphic.Texture.Height);
        }

    }
}
