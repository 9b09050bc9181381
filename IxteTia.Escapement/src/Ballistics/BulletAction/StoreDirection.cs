/*
 * Action that stores a direction in a bullet's BulletDirectionStored, evaluated by Actions.Run as
 * a direction.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class StoreDirection : IBulletAction
    {
        /// <summary>
        /// When content omits it, the constructor default of a Relative value of 0 stays.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public BulletValue Direction
        { get; set; }

        public string GetActionType
        {
            get { return "Store Direction"; }
        }

        public StoreDirection()
        {
            this.Direction = new BulletValue(BulletValueType.Relative, 0);
        }

        public StoreDirection(BulletValue direction)
        {
            this.Direction = direction;
        }

        /// <summary>
        /// Shares Direction with the copy rather than cloning it.
        /// </summary>
        public IBulletAction Clone()
        {
            return new StoreDirection(this.Direction);
        }
    }
}
