/*
 * Moves a point straight toward a target entity at a fixed speed and reports that point as the
 * path position. Clone copies the target, speed and current point into a reused or new instance.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement;

namespace IxteTia.Aeternum
{
    class ChasePath : Path
    {
        private Entity followTarget = null;

        private Vector2 current;
        private float speed;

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
            get { return current; }
        }

        public ChasePath() { }

        public ChasePath(Vector2 start, Entity target, float speed)
        {
            this.followTarget = target;
            this.current = start;

            this.speed = speed;
        }

        /// <summary>
        /// The direction is recomputed from the target's position on each call, so the point
        /// follows a moving target. The step length is speed times dt: speed 4 and dt 0.25 move it
        /// 1 unit. A zero offset is skipped because normalizing a zero vector would give NaN
        /// components.
        /// </summary>
        public override void Update(float dt)
        {
            Vector2 direction = followTarget.Position - current;

            if (direction != Vector2.Zero)
            {
                direction.Normalize();
                current += direction * speed * dt;
            }

            base.Update(dt);
        }

        public override Path Clone(Path existingInstance)
        {
            ChasePath cloned = existingInstance as ChasePath;
            if (cloned == null)
                cloned = new ChasePath();

            // Base path state is copied first, then the chase fields.
            base.Clone(cloned);

            cloned.followTarget = followTarget;
            cloned.speed = speed;
            cloned.current = current;

            return cloned;
        }
    }
}
