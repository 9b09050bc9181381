/*
 * Action that sets a bullet's speed from a BulletValue. Actions.Run applies it at once when Time
 * evaluates to zero, or over Time otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class ChangeSpeed : IBulletAction
    {
        public BulletValue Speed
        { get; set; }
        
        /// <summary>
        /// An omitted Time stays Expression.Zero, which makes the change instant.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Expression Time
        { get; set; }

        public string GetActionType
        {
            get { return "Change Speed"; }
        }

        public ChangeSpeed()
        {
            this.Time = Expression.Zero;
        }

        public ChangeSpeed(BulletValue speed, float time)
        {
            this.Speed = speed;
            this.Time = new Expression(time);
        }

        public ChangeSpeed(BulletValue speed, Expression time)
        {
            this.Speed = speed;
            this.Time = time;
        }

        /// <summary>
        /// Speed is cloned, but the Time expression is shared with the copy.
        /// </summary>
        public IBulletAction Clone()
        {
            return new ChangeSpeed(this.Speed.Clone(), this.Time);
        }
    }
}
