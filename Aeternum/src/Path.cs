/*
 * Times a movement from node to node. The base class counts elapsed time against each leg's
 * duration, while RandomPath picks a new random end point inside a rectangle for each leg and
 * eases from the previous end toward it. A caller starts a leg with Next, calls Update each frame,
 * and reads Position until IsNodeReached or IsComplete. Clone copies a path's settings into a
 * reusable instance with its clock restarted.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    abstract class Path
    {
        public abstract bool IsComplete { get; }
        public abstract float Direction { get; }
        public abstract Vector2 Position { get; }

        private float time;
        private float timespan;

        public float Amount
        {
            // Fraction of the leg that has elapsed, clamped to 0..1, and 0 when the duration is 0;
            // for example, Next(2) followed by Update(0.5) gives 0.25.
            get { return timespan == 0 ? 0 : MathHelper.Clamp(time / timespan, 0, 1); }
        }

        public virtual bool IsNodeReached
        {
            // The test is strictly greater, so after Next(2) the node counts as reached only once
            // time passes 2, even though Amount already reads 1 at exactly 2.
            get { return time > timespan; }
        }

        public virtual void Next(float duration)
        {
            timespan = duration;
            time = 0;
        }

        public virtual void Reset()
        {
            time = 0;
        }

        public virtual void Update(float dt)
        {
            time += dt;
        }

        public virtual Path Clone(Path existingInstance)
        {
            var result = existingInstance;
            if (result == null)
                throw new ArgumentNullException("existingInstance");
            // The clone copies the duration but starts its clock again at 0.
            result.time = 0;
            result.timespan = timespan;
            return result;
        }
    }

    class RandomPath : Path
    {
        public override bool IsComplete
        {
            get { return IsNodeReached; }
        }

        public override float Direction
        {
            get
            {
                return 0;
            }
        }

        public override Vector2 Position
        {
            get
            {
                // Once complete it returns end directly; before that it is an eased lerp from
                // start to end by Amount.
                return IsComplete ? end : Microsoft.Xna.Framework.Vector2.Lerp(start, end, Easing.Transform(easing, Amount));
            }
        }

        private Ease easing;
        private Vector2 start;
        private Vector2 end;
        private Vector2 boundUpperLeft;
        private Vector2 boundBottomRight;

        public RandomPath()
        {
        }

        public RandomPath(Vector2 start, Vector2 upperLeft, Vector2 bottomRight, Ease easing)
        {
            this.start = start;
            end = start;
            boundUpperLeft = upperLeft;
            boundBottomRight = bottomRight;
            this.easing = easing;
        }

        /// <summary>
        /// Each leg starts where the previous one ended, and the new end is drawn per axis between
        /// the bounds. Because the constructor sets end to start, the first Next leaves from the
        /// given start.
        /// </summary>
        public override void Next(float time)
        {
            start = end;
            end = new Vector2(RandomUtil.NextFloat(boundUpperLeft.X, boundBottomRight.X), RandomUtil.NextFloat(boundUpperLeft.Y, boundBottomRight.Y));
            base.Next(time);
        }

        public override Path Clone(Path existingInstance)
        {
            // existingInstance is reused only if it is a RandomPath; otherwise a new one is
            // created, so the base class's null check never fires on this path.
            var result = existingInstance as RandomPath ?? new RandomPath();
            result.easing = easing;
            result.start = start;
            result.end = end;
            result.boundUpperLeft = boundUpperLeft;
            result.boundBottomRight = boundBottomRight;
            base.Clone(result);
            return result;
        }
    }
}
