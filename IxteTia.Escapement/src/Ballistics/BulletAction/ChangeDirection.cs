/*
 * Action that sets a bullet's direction from a BulletValue. Actions.Run sets it at once when Time
 * evaluates to zero; otherwise it sets a target reached over Time, with UseShortAngle passed
 * along.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class ChangeDirection : IBulletAction
    {
        public BulletValue Direction
        { get; set; }

        [ContentSerializer(Optional = true)]
        public Expression Time
        { get; set; }

        /// <summary>
        /// Read only for timed changes; an instant change ignores it. Content may omit it, and it
        /// defaults to false.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool UseShortAngle
        { get; set; }

        public string GetActionType
        {
            get { return "Change Direction"; }
        }

        /// <summary>
        /// The default makes a Direction-only action an instant change.
        /// </summary>
        public ChangeDirection()
        {
            this.Time = Expression.Zero;
            this.UseShortAngle = false;
        }

        /// <summary>
        /// Overloads taking a float wrap it in a new Expression; those without the flag leave
        /// UseShortAngle false.
        /// </summary>
        public ChangeDirection(BulletValue direction, float time)
        {
            this.Direction = direction;
            this.Time = new Expression(time);
            this.UseShortAngle = false;
        }

        public ChangeDirection(BulletValue direction, Expression time)
        {
            this.Direction = direction;
            this.Time = time;
            this.UseShortAngle = false;
        }

        public ChangeDirection(BulletValue direction, float time, bool useShortAngle)
        {
            this.Direction = direction;
            this.Time = new Expression(time);
            this.UseShortAngle = useShortAngle;
        }

        public ChangeDirection(BulletValue direction, Expression time, bool useShortAngle)
        {
            this.Direction = direction;
            this.Time = time;
            this.UseShortAngle = useShortAngle;
        }

        /// <summary>
        /// Direction is cloned, but the Time expression is shared with the copy.
        /// </summary>
        public IBulletAction Clone()
        {
            return new ChangeDirection(this.Direction.Clone(), this.Time, this.UseShortAngle);
        }
    }
}
