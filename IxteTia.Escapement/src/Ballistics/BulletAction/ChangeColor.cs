/*
 * Action that sets a bullet's color; Actions.Run applies it at once when Time evaluates to zero
 * and over Time otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class ChangeColor : IBulletAction
    {
        public Color Color
        { get; set; }
        
        /// <summary>
        /// Content may omit Time, in which case the constructor's Expression.Zero makes the change
        /// instant.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Expression Time
        { get; set; }

        public string GetActionType
        {
            get { return "Change Color"; }
        }

        public ChangeColor()
        {
            this.Time = Expression.Zero;
        }

        public ChangeColor(Color color, float time)
        {
            this.Color = color;
            this.Time = new Expression(time);
        }

        public ChangeColor(Color color, Expression time)
        {
            this.Color = color;
            this.Time = time;
        }

        /// <summary>
        /// The copy shares this Time expression instead of copying it.
        /// </summary>
        public IBulletAction Clone()
        {
            return new ChangeColor(this.Color, this.Time);
        }
    }
}
