/*
 * Builds scenes and entities by hand and steps them frame by frame to pin down deferred list
 * changes, animation timing, sprite cloning, eased scrolling and particle emission along a moving
 * path. Additions and removals are settled only when the test calls UpdateComponentList or
 * ResolveEntityChanges, the points where a game frame would settle them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace IxteTia.Tests.Engine
{
    // The rules of entities, scenes and the components that the stages and menus are built from.
    [Collection("Graphics")]
    public class ComponentTests
    {
        /// <summary>
        /// One 1/60 s frame, shared by the tests that step the engine clock or a scene.
        /// </summary>
        static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        [Fact]
        public void ARemovedComponentIsRemovedOnceAndMayBeAddedAgain()
        {
            var entity = new Entity();
            var first = entity.Add(new Interpolator(1f, i => { }));
            var second = entity.Add(new Interpolator(1f, i => { }));
            // The removal is settled by UpdateComponentList; re-adding first afterwards and then
            // removing second must leave only first, still owned by this entity.
            entity.Remove(first);
            entity.UpdateComponentList();
            entity.Add(first);
            entity.Remove(second);
            entity.UpdateComponentList();
            Assert.Equal(new Component[] { first }, entity.Components);
            Assert.Same(entity, first.Entity);
        }

        [Fact]
        public void AnEntityRemovedInTheFrameItIsAddedNeverJoinsTheScene()
        {
            var scene = new Scene();
            var entity = scene.Add(new Entity());
            // An Add and a Remove before ResolveEntityChanges cancel out: the entity is never
            // listed and never gets a Scene.
            scene.Remove(entity);
            scene.ResolveEntityChanges();
            Assert.Empty(scene.GetAll<Entity>());
            Assert.Null(entity.Scene);
        }

        // Four frames a tenth of a second each: the frame after the random start is the next one, not the second.
        [Fact]
        public void ARandomStartPlaysOnFromTheFrameItShows()
        {
            var frames = Enumerable.Range(0, 4).Select(i => new AnimatedSpriteFrame { Coords = new Rectangle(i * 8, 0, 8, 8) }).ToList();
            var chain = new AnimatedSpriteChain { Name = "Idle", FramesPerSecond = 10, Frames = frames };
            var scene = new Scene();
            var sprite = new AnimatedSprite { Animations = new AnimatedSpriteChainList { chain } };
            scene.Add(new Entity()).Add(sprite);
            scene.ResolveEntityChanges();
            int shown = 0;
            // Retries up to 100 times until the random start lands past frame 0, so the next step
            // cannot be mistaken for a restart from the beginning; the assert fails if it never
            // does.
            for (int i = 0; i < 100 && shown == 0; i++)
            {
                sprite.PlayRandomStart("Idle");
                shown = frames.FindIndex(f => f.Coords == sprite.SourceRectangle);
            }
            Assert.NotEqual(0, shown);
            // 0.1 s at 10 frames per second is exactly one frame; from frame 3 the wrap gives (3 +
            // 1) % 4 = 0.
            scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)), false, false);
            Assert.Equal(frames[(shown + 1) % 4].Coords, sprite.SourceRectangle);
        }

        [Fact]
        public void ACloneDrawsTheRegionOfTheTransitionItCopies()
        {
            var sprite = new TransitionSprite();
            sprite.Set(new Rectangle(0, 0, 8, 8));
            sprite.Set(new Rectangle(8, 0, 8, 8), 1f);
            var clone = (TransitionSprite)sprite.Clone(null);
            Assert.Equal((new Rectangle(8, 0, 8, 8), new Rectangle(0, 0, 8, 8), 0f), (clone.CurrentSourceRectangle, clone.PreviousSourceRectangle, clone.Amount));
        }

        // An eased change of rate on a sprite that is in no scene yet runs on the engine's clock.
        [Fact]
        public void AnEasedScrollOutsideASceneRunsOnTheEngineClock()
        {
            // Start supplies the GraphicsDevice the texture needs, and the engine clock is set to
            // one 1/60 s frame before the sprite updates.
            using (var engine = EffectTests.Start())
            {
                Timer.Update(frame);
                var sprite = new ScrollingSprite(new Texture2D(engine.GraphicsDevice, 1, 1));
                sprite.SetScroll(new Vector2(2f, 0f), 1f, Ease.Linear);
                // 30 updates of 1/60 s cover 0.5 of the 1 s ease, so a linear rise from 0 to 2
                // stands at 1.
                for (int i = 0; i < 30; i++)
                    sprite.Update();
                Assert.Equal(1f, sprite.ScrollRate.X, 0.05f);
            }
        }

        // An emitter moved 1 m in a frame emits along the way it went, not all at its new place.
        [Fact]
        public void AMovingEffectEmitsAlongItsPath()
        {
            ParticleManager.Initialize(100);
            var emitter = new PointEmitter { EmitRate = 1 / 600f, Speed = 0f };
            var scene = new Scene();
            var entity = scene.Add(new Entity());
            entity.Add(new ParticleEffect { AutoEmit = true, Emitters = new List<Emitter> { emitter } });
            scene.ResolveEntityChanges();
            scene.Update(frame, false, false);
            entity.Position = new Vector2(1f, 0f);
            scene.Update(frame, false, false);
            // Reads the emitter's private particles field by reflection, so renaming that field
            // makes GetField return null and the test fail there.
            var particles = (List<Particle>)typeof(Emitter).GetField("particles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emitter);
            // With Speed 0 each particle keeps its emission point, so one strictly between 0.1 and
            // 0.9 m shows emission spread over the move rather than all at x 1.
            Assert.Contains(particles, p => p.Position.X > 0.1f && p.Position.X < 0.9f);
        }
    }
}
