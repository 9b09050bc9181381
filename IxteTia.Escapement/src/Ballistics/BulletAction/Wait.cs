/*
 * Action whose evaluated Time Actions.Run adds to the bullet's Wait, pausing its script.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class Wait : IBulletAction
    {
        public Expression Time
        { get; set; }

        public string GetActionType
        {
            get { return "Wait"; }
        }
        public Wait()
        {
            this.Time = Expression.Zero;
        }
        public Wait(float time)
        {
            this.Time = new Expression(time);
        }
        public Wait(Expression expression)
        {
            this.Time = expression;
        }
        public IBulletAction Clone()
        {
            // Unlike the other timed actions, the copy gets its own Time expression.
            return new Wait(new Expression(this.Time));
        }
    }
}
