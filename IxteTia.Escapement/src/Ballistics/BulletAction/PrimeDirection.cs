/*
 * Action that sets a bullet's BulletDirectionPrevious to Direction, evaluated by Actions.Run as a
 * direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class PrimeDirection : IBulletAction
    {
        /// <summary>
        /// When content omits it, the constructor default of a Relative value of 0 stays.
        /// </summary>
        [ContentSerializer(Optional=true)]
        public BulletValue Direction
        { get; set; }

        public string GetActionType
        {
            get { return "Prime Direction"; }
        }

        public PrimeDirection()
        {
            this.Direction = new BulletValue(BulletValueType.Relative, 0);
        }

        public PrimeDirection(BulletValue direction)
        {
            this.Direction = direction;
        }

        /// <summary>
        /// Shares Direction with the copy rather than cloning it, unlike ChangeDirection.
        /// </summary>
        public IBulletAction Clone()
        {
            return new PrimeDirection(this.Direction);
        }
    }
}
