/*
 * Path that wanders between random points. Each Next call steps a fixed distance in a random unit
 * direction from the last end point and clamps the result into an axis-aligned box. Position eases
 * from the old end to the new one by the base Amount. Clone copies every field into a reused or
 * new instance.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class RandomWalkPath : Path
    {
        private Ease easing;
        private Vector2 start;
        private Vector2 end;
        private float distance;

        private Vector2 boundUpperLeft;
        private Vector2 boundLowerRight;

        public override bool IsComplete
        {
            get { return IsNodeReached; }
        }

        public override float Direction
        {
            get { return 0f; }
        }

        public override Vector2 Position
        {
            get
            {
                // Once complete, the exact end is returned rather than an eased value.
                if (IsComplete)
                    return end;

                return Vector2.Lerp(start, end, Easing.Transform(easing, Amount));
            }
        }

        public RandomWalkPath() { }

        public RandomWalkPath(Vector2 start, Vector2 upperLeft, Vector2 lowerRight, float distance, Ease easing)
        {
            this.start = start;
            // Start and end are equal, so the path stays still until Next picks a first target.
            this.end = start;

            this.distance = distance;

            this.boundUpperLeft = upperLeft;
            this.boundLowerRight = lowerRight;

            this.easing = easing;
        }

        public override void Next(float time)
        {
            start = end;
            
            Vector2 direction = RandomUtil.NextUnitVector2();
            Vector2 step = direction * distance;

            // Each axis is clamped on its own. From end (1,1), a step of (-2,0) with a left bound
            // of 0 gives (0,1), so a segment near an edge can be shorter than distance.
            end = end + step;

            if (end.X < boundUpperLeft.X)
                end.X = boundUpperLeft.X;

            if (end.X > boundLowerRight.X)
                end.X = boundLowerRight.X;

            if (end.Y < boundUpperLeft.Y)
                end.Y = boundUpperLeft.Y;

            if (end.Y > boundLowerRight.Y)
                end.Y = boundLowerRight.Y;

            base.Next(time);
        }

        public override Path Clone(Path existingInstance)
        {
            RandomWalkPath cloned = existingInstance as RandomWalkPath;
            if (cloned == null)
                cloned = new RandomWalkPath();

            cloned.easing = easing;
            cloned.start = start;
            cloned.end = end;

            cloned.distance = distance;

            cloned.boundUpperLeft = boundUpperLeft;
            cloned.boundLowerRight = boundLowerRight;

            base.Clone(cloned);

            return cloned;
        }
    }
}
