/*
 * Two extra blend states: Multiply scales the destination color by the source color, and Screen
 * lightens the destination.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
    public static class BlendStates
    {
        /// <summary>
        /// Color = src × dst + dst × (1 − srcAlpha), and destination alpha is kept. An opaque
        /// source of 0.5 over 0.5 gives 0.25.
        /// </summary>
        public readonly static BlendState Multiply = new BlendState()
        {
            ColorSourceBlend = Blend.DestinationColor,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            ColorBlendFunction = BlendFunction.Add,

            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        /// <summary>
        /// Color = src × (1 − dst) + dst, so 0.5 over 0.5 gives 0.75. Alpha uses ordinary
        /// source-over blending.
        /// </summary>
        public readonly static BlendState Screen = new BlendState()
        {
            ColorSourceBlend = Blend.InverseDestinationColor,
            ColorDestinationBlend = Blend.One,
            ColorBlendFunction = BlendFunction.Add,

            AlphaSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.InverseSourceAlpha
        };
    }
}
