/*
 * Keeps a ring of Enemy-derived entities spaced evenly on a circle around a parent entity and
 * turns the ring every frame. The constructor creates count entities with new T() and can add the
 * ring itself to the session scene. When the ring is added, it places its entities and adds them
 * to the same scene. When it is removed, it removes them. Each update advances Rotation and places
 * them again. Parent must be set before the ring is added, because placement reads its position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// A ring of entities kept in orbit around a parent, turning at a steady rate
    /// </summary>
    internal class OrbitEntity<T> : Entity where T : Enemy, new()
    {
        private List<T> entities;

        public Entity Parent { get; set; }
        public Vector2 Offset { get; set; }
        public float Radius { get; set; }
        public float RotationVelocity { get; set; }
        public bool RotateEntities { get; set; }

        public IEnumerable<T> Entities
        {
            get { return entities; }
        }

        public OrbitEntity(int count, bool addToScene)
        {
            entities = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                entities.Add(new T());
            }

            if (addToScene)
            {
                Session.Scene.Add(this);
            }
        }

        public override void Added()
        {
            base.Added();

            PlaceEntities();
            foreach (var entity in entities)
            {
                Scene.Add(entity);
            }
        }

        public override void Removed()
        {
            foreach (var entity in entities)
            {
                entity.RemoveSelf();
            }

            base.Removed();
        }

        public override void Update()
        {
            base.Update();

            // Rotation advances by RotationVelocity times Scene.Elapsed, so RotationVelocity is a
            // rate per unit of that elapsed time.
            Rotation += RotationVelocity * Scene.Elapsed;
            PlaceEntities();
        }

        private void PlaceEntities()
        {
            Position = Parent.Position + Offset;

            for (int i = 0; i < entities.Count; i++)
            {
                // Entities are spread by equal fractions of a full turn. With four entities and
                // Rotation 0, the angles are 0, π/2, π and 3π/2.
                float angle = Rotation + MathHelper.TwoPi * i / entities.Count;
                entities[i].Position = Position + Radius * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                if (RotateEntities)
                {
                    // Each entity then faces straight out from the centre and fires in that same
                    // outward direction.
                    entities[i].Rotation = entities[i].BulletDirection = angle;
                }
            }
        }
    }
}
