/*
 * Interpolator end behaviours. PingPong and BackAndForth equal Bounce, Repeat equals Loop, and
 * Enabled equals Once at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Components
{
    public enum InterpolatorMode { Once, Persist, Loop, Bounce, PingPong = Bounce, BackAndForth = Bounce, Repeat = Loop, Enabled = Once /* so Enabled | Repeat == Repeat */ }
}
