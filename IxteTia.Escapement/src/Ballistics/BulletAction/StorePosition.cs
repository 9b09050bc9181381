/*
 * Action that records a bullet's position plus Offset in BulletPositionStored. Actions.Run takes
 * the position interpolated between the old and current position by its blend factor.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class StorePosition : IBulletAction
    {
        /// <summary>
        /// Optional in content, where it defaults to Vector2.Zero, so the bare position is stored.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public Vector2 Offset
        { get; set; }

        public string GetActionType
        {
            get { return "Store Position"; }
        }

        public StorePosition()
        {
            this.Offset = Vector2.Zero;
        }

        public StorePosition(Vector2 offset)
        {
            this.Offset = offset;
        }

        public IBulletAction Clone()
        {
            return new StorePosition(this.Offset);
        }
    }
}
