/*
 * Describes one bullet type as loaded through the content pipeline: its name and owner, collision
 * radius and mode, damage, appearance, and the Direction and Speed rules. Properties marked
 * optional keep the constructor defaults when the content leaves them out, while Name, Owner,
 * Direction and Speed carry no such marker. CollisionBullet nests another definition of the same
 * type.
 */
using System;

namespace IxteTia.Escapement.Ballistics
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    public class BulletDefinition
    {
        #region Fields.

        private float radius;
        private float radiusSquared;

        #endregion

        #region Properties.

        public string Name
        {
            get;
            set;
        }

        public Owner Owner
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                this.radius = value;
                // The square is computed once here, so reading RadiusSquared costs nothing; the
                // default radius of 0.1 gives 0.01.
                this.radiusSquared = this.radius * this.radius;
            }
        }

        /// <summary>
        /// Left out of serialization because it is derived from Radius and has no setter of its
        /// own.
        /// </summary>
        [ContentSerializerIgnore]
        public float RadiusSquared
        {
            get
            {
                return this.radiusSquared;
            }
        }

        [ContentSerializer(Optional = true)]
        public int Damage
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public bool Immune
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public CollisionMode Collision
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public byte BounceCount
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public Vector2 Offset
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public Color Color
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public int Index
        {
            get;
            set;
        }

        public BulletValue Direction
        {
            get;
            set;
        }

        public BulletValue Speed
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public BulletAction.Actions Actions
        {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public BulletDefinition CollisionBullet
        {
            get;
            set;
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Radius is assigned through the property, not the field, so radiusSquared starts at 0.01
        /// rather than 0.
        /// </summary>
        public BulletDefinition()
        {
            this.Color = Color.White;
            this.Collision = CollisionMode.DestroyAll;
            this.BounceCount = 0;
            this.Radius = 0.1f;
            this.Index = -1;
        }

        #endregion
    }
}
