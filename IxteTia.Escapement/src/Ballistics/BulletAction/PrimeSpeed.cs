/*
 * Action that sets a bullet's BulletSpeedPrevious to Speed, evaluated by Actions.Run as a speed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class PrimeSpeed : IBulletAction
    {
        /// <summary>
        /// When content omits it, the constructor default of a Relative value of 0 stays.
        /// </summary>
        [ContentSerializer(Optional=true)]
        public BulletValue Speed
        { get; set; }

        public string GetActionType
        {
            get { return "Prime Speed"; }
        }

        public PrimeSpeed()
        {
            this.Speed = new BulletValue(BulletValueType.Relative, 0);
        }

        public PrimeSpeed(BulletValue speed)
        {
            this.Speed = speed;
        }

        /// <summary>
        /// Shares Speed with the copy rather than cloning it, unlike ChangeSpeed.
        /// </summary>
        public IBulletAction Clone()
        {
            return new PrimeSpeed(this.Speed);
        }
    }
}
