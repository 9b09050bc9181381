/*
 * Attaches bullet state to an entity component so the ballistics code can read and write it
 * through IBullet. Position is derived from the owning entity plus Offset, while direction and
 * speed are plain stored values. Update copies the current position and direction into the Old
 * properties before the base update runs, so BulletValue.GetValue can blend between those
 * snapshots and the current values with its mu factor.
 */
namespace IxteTia.Escapement.Ballistics
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class BulletComponent : Components.Component, IBullet
    {
        #region Properties.

        public Vector2 Offset { get; set; }

        #endregion

        #region Inherited.

        public override void Update()
        {
            // Copied before base.Update, so Old holds the values from the start of this frame; if
            // base.Update moves the entity or changes direction, copying afterwards would make Old
            // equal the current value and nothing would be left to blend.
            this.BulletPositionOld = this.BulletPosition;
            this.BulletDirectionOld = this.BulletDirection;

            base.Update();
        }

        #endregion

        #region Implementation of the IBullet interface.

        public Vector2 BulletPosition
        {
            get
            {
                // Offset is included, so the Old snapshot carries the offset as well.
                return this.Entity.Position + this.Offset;
            }
        }

        public Vector2 BulletPositionOld
        {
            get;
            set;
        }

        public Vector2 BulletPositionStored
        {
            get;
            set;
        }

        public float BulletDirection
        {
            get;
            set;
        }

        public float BulletDirectionOld
        {
            get;
            set;
        }

        public float BulletDirectionPrevious
        {
            get;
            set;
        }

        public float BulletDirectionStored
        {
            get;
            set;
        }

        public float BulletSpeed
        {
            get;
            set;
        }

        public float BulletSpeedOld
        {
            get;
            set;
        }

        public float BulletSpeedPrevious
        {
            get;
            set;
        }

        public float BulletSpeedStored
        {
            get;
            set;
        }

        #endregion
    }
}
