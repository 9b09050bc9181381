/*
 * Path segment that moves from a start point to a fixed X while steering its Y toward a target
 * entity's height. Each call to Next samples the target's Y, clamps it into Minimum..Maximum and
 * stores it as the segment's end. Position then eases from start to end by the base class's
 * Amount. Once the node is reached, Update copies end into start so the following segment begins
 * where this one stopped, and Clone copies all of this state for reuse.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class FollowPathVertical : Path
    {
        #region Fields

        Entity followTarget;

        Ease easing;
        Vector2 start, end;
        #endregion

        #region Properties

        public float Minimum { get; set; }

        public float Maximum { get; set; }

        public override bool IsComplete
        {
            // Completion is the base class's node-reached flag; after that, Position stays pinned
            // to end.
            get { return IsNodeReached; }
        }

        public override float Direction
        {
            // The reported direction is a constant 0 regardless of travel.
            get { return 0f; }
        }

        public override Vector2 Position
        {
            get
            {
                if (IsComplete)
                {
                    return end;
                }

                return Vector2.Lerp(start, end, Easing.Transform(easing, Amount));
            }
        }

        public override void Next(float time)
        {
            // The end is set before base.Next so the new segment aims at the target's current
            // height. For example, with the default bounds a target at Y = 6 gives end.Y = 4.
            end.Y = MathHelper.Clamp(followTarget.Position.Y, Minimum, Maximum);

            base.Next(time);
        }
        #endregion

        #region Constructor

        public FollowPathVertical()
        {
            // Defaults bound the followed height to -4..4.
            Minimum = -4f;
            Maximum = 4f;
        }

        public FollowPathVertical(Vector2 start, Entity target, float x, Ease easing)
        {
            Minimum = -4f;
            Maximum = 4f;
            followTarget = target;
            this.easing = easing;
            this.start = start;
            // The segment starts level: end shares start's Y until Next samples the target.
            end = new Vector2(x, start.Y);
        }

        public FollowPathVertical(Vector2 start, Entity target, float x, float min, float max, Ease easing)
        {
            Minimum = min;
            Maximum = max;
            followTarget = target;
            this.easing = easing;
            this.start = start;
            end = new Vector2(x, start.Y);
        }
        #endregion

        #region Methods

        public override void Update(float dt)
        {
            if (IsComplete)
            {
                start = end;
            }
            base.Update(dt);
        }

        public override Path Clone(Path existingInstance)
        {
            // An existing instance of this type is refilled instead of allocating a new one; any
            // other type, or null, gets a new instance through the parameterless constructor.
            FollowPathVertical clone = existingInstance as FollowPathVertical ?? new FollowPathVertical();

            clone.followTarget = followTarget;
            clone.easing = easing;
            clone.start = start;
            clone.end = end;
            clone.Minimum = Minimum;
            clone.Maximum = Maximum;

            // Base state is copied after the fields here, onto the same clone.
            base.Clone(clone);
            return clone;
        }
        #endregion
    }
}
