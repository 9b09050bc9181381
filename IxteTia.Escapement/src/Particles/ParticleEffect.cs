/*
 * Component that drives a list of particle emitters from its entity. Each Update can emit first,
 * then records the entity position and updates every emitter. If RemoveOnEmpty is set and all
 * emitters report empty, the component removes itself. Emit builds one context per emitter
 * carrying the current and previous positions, both shifted by EmitOffset, so each emitter gets
 * both ends of the movement since the last update.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Particles
{
    public class ParticleEffect : Components.Component
    {
        [ContentSerializerIgnore]
        public bool RemoveOnEmpty;

        [ContentSerializer(Optional = true)]
        public bool AutoEmit;

        public List<Emitter> Emitters;

        [ContentSerializerIgnore]
        Vector2 oldPosition = Vector2.Zero;

        [ContentSerializer(Optional=true)]
        public Vector2 EmitOffset = Vector2.Zero;

        public ParticleEffect()
            : base(true, true)
        {
        }

        public override void Removed()
        {
            Clear();
            base.Removed();
        }

        public override void Update()
        {
            if (AutoEmit)
                Emit();

            // The position is recorded after the auto-emit, so Emit above still sees the previous
            // Update's position as oldPosition.
            oldPosition = Entity.Position;

            var empty = true;

            // empty stays true only if every emitter's Update returns true, and with no emitters
            // it stays true.
            foreach (var emitter in Emitters)
                empty &= emitter.Update(this);

            if (empty && RemoveOnEmpty)
                RemoveSelf();
        }

        public override void Draw()
        {
            foreach (var emitter in Emitters)
            {
                emitter.Draw();
            }
        }

        public void Emit()
        {
            Emit(Entity.Position, oldPosition);
        }

        public void Emit(Vector2 position)
        {
            // Passing the same point twice gives an emission with no movement.
            Emit(position, position);
        }

        public void Emit(Vector2 position, Vector2 oldPosition)
        {
            for( var i = 0; i < Emitters.Count; i ++) 
            {
                var emitter = Emitters[i];
                var context = new EmitContext()
                {
                    Cancelled = false,
                    Position = position + EmitOffset,
                    OldPosition = oldPosition + EmitOffset,
                    Depth = Depth,
                    Quantity = emitter.EmitQuantity
                };

                if (!context.Cancelled)
                    emitter.Emit(this, context);
            }
        }

        public void Clear()
        {
            foreach (var emitter in Emitters)
            {
                emitter.Clear();
            }
        }
    }
}
