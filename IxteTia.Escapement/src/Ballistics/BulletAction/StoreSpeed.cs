/*
 * Action that stores a speed in a bullet's BulletSpeedStored, evaluated by Actions.Run as a speed.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class StoreSpeed : IBulletAction
    {
        /// <summary>
        /// When content omits it, the constructor default of a Relative value of 0 stays.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional=true)]
        public BulletValue Speed
        { get; set; }

        public string GetActionType
        {
            get { return "Store Speed"; }
        }

        public StoreSpeed()
        {
            this.Speed = new BulletValue(BulletValueType.Relative, 0);
        }

        public StoreSpeed(BulletValue speed)
        {
            this.Speed = speed;
        }

        /// <summary>
        /// Shares Speed with the copy rather than cloning it.
        /// </summary>
        public IBulletAction Clone()
        {
            return new StoreSpeed(this.Speed);
        }
    }
}
