/*
 * Defines a playable character: it builds its particle effects, sprites and bullet patterns once
 * in the constructor, and registers them with the scene when the entity is added. The base class
 * calls its override hooks for firing, grazing, immunity, power changes, bombing and movement.
 * Movement sets a short squash timer and a target tilt, and Update turns those into sprite scale
 * and rotation each frame. Update also drives the idle blink, the trail, the spawn fly-in and the
 * fade of the hitbox and graze overlays. Firing is tiered by power: a basic pair always, then more
 * patterns at 100, 200 and 300.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Math = System.Math;
using BulletAction = IxteTia.Escapement.Ballistics.BulletAction;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Player subclass whose visual state lives in the sprite fields; the base class supplies
    /// Position, power, timers and state.
    /// </summary>
    class Ellica : Player
    {
        /// <summary>
        /// Seconds left in the current squash pulse; Move sets it to squashDuration and Update
        /// counts it down to zero.
        /// </summary>
        private float squashTime;
        /// <summary>
        /// Tilt in radians that Update moves the sprite rotation toward; Move chooses it from the
        /// horizontal input.
        /// </summary>
        private float targetRotation;

        /// <summary>
        /// Body sprite, focus hitbox indicator and graze-radius ring; all start transparent and
        /// Update or spawning sets their colours.
        /// </summary>
        private AnimatedSprite sprite;
        private AnimatedSprite hitview;
        private Sprite grazeView;

        /// <summary>
        /// Trail is emitted every frame, graze on each graze event and powerup only when power
        /// crosses a multiple of 100.
        /// </summary>
        private ParticleEffect trail;
        private ParticleEffect graze;
        private ParticleEffect powerup;

        /// <summary>
        /// Bullet patterns fired by OnFire: the basic pair at any power, and focused and unfocused
        /// variants for the higher tiers.
        /// </summary>
        private BulletDefinition basicBullet;
        private BulletDefinition alphaFocused;
        private BulletDefinition alphaUnfocused;
        private BulletDefinition beta;
        private BulletDefinition gammaFocused;
        private BulletDefinition gammaUnfocused;

        /// <summary>
        /// Length of one squash pulse in seconds; it also divides squashTime to get the 1-to-0
        /// blend factor.
        /// </summary>
        private float squashDuration = 0.15f;
        /// <summary>
        /// Peak scale of the current pulse; Vector2.One means no deformation.
        /// </summary>
        private Vector2 squash = Vector2.One;

        /// <summary>
        /// Exposes the body sprite; callers share this instance, so changes to it show on screen.
        /// </summary>
        public AnimatedSprite Sprite
        {
            get
            {
                return sprite;
            }
        }

        /// <summary>
        /// Loads every asset up front so the hooks and Update only trigger or reuse prepared
        /// objects; nothing is added to a scene until Added runs.
        /// </summary>
        public Ellica(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            Position = new Vector2(1.5f, 0);

            // The bomb is created here but only enters the scene in Added, and Removed takes it
            // out again.
            Bomb = new EllicaBomb();

            var star = content.Load<Texture2D>("Textures\\Particles\\star");

            // Three stacked point emitters make up the trail: large pink-to-black stars that drift
            // left, small rotating white stars that fall, and short-lived blue sparks.
            trail = new ParticleEffect
            {
                Depth = -110,
                Emitters = new System.Collections.Generic.List<Emitter>
                {
                    new PointEmitter()
                    {
                        MaxTime = 0.75f,
                        EmitRate = 0.2f,
                        EmitQuantity = 1,
                        BlendState = BlendState.Additive,
                        Texture = star,
                        Speed = new Range(2, 3),
                        Scale = new Range(0.6f, 1),
                        Modifiers = new ModifierCollection()
                        {
                            new ColorInterpolator(new Vector3(1, 0.5f, 1), new Vector3(0, 0, 0)),
                            new AlphaInterpolator(1, 0),
                            new DampingModifier(8f),
                            new LinearGravityModifier(new Vector2(-2, 1)),
                        }
                    },

                    new PointEmitter()
                    {
                        MaxTime = 1.6f,
                        EmitRate = 0.05f,
                        EmitQuantity = 1,
                        BlendState = BlendState.Additive,
                        Texture = star,
                        Speed = new Range(1.8f, 2.1f),
                        Scale = new Range(.2f, .25f),
                        Rotation = new Range(0, MathHelper.Pi),
                        Modifiers = new ModifierCollection()
                        {
                            new ColorInterpolator(Vector3.One, new Vector3(0.75f, 0.75f, 1f)),
                            new AlphaInterpolator(1, 0),
                            new DampingModifier(4f),
                            new LinearGravityModifier(new Vector2(0, 7)),
                        }
                    },

                    new PointEmitter()
                    {
                        MaxTime = 0.3f,
                        EmitRate = 0.1f,
                        EmitQuantity = 2,
                        BlendState = BlendState.Additive,
                        Texture = star,
                        Speed = new Range(2, 3.5f),
                        Scale = new Range(0.25f),
                        Modifiers = new ModifierCollection()
                        {
                            new ColorInterpolator(new Vector3(.5f, .5f, 1), new Vector3(.2f, .4f, .75f)),
                            new AlphaInterpolator(1, 0, Ease.SineOut),
                        }
                    }
                }
            };

            // A single cone of heart particles: direction -π/2 with a π/3 spread, and gravity (0,
            // 6) pulls them back down as they fade.
            graze = new ParticleEffect
            {
                Depth = -200,
                Emitters = new System.Collections.Generic.List<Emitter>
                {
                    new ConeEmitter()
                    {
                        MaxTime = 1.5f,
                        EmitRate = 0.02f,
                        EmitQuantity = 1,
                        Texture = content.Load<Texture2D>("Textures\\Particles\\heart"),
                        Speed = new Range(3.5f, 4.5f),
                        Scale = new Range(1),
                        Rotation = new Range(0),
                        Color = Color.White,
                        Modifiers = new ModifierCollection()
                        {
                            new AlphaInterpolator(1f, 0f, Ease.CubicOut),
                            new LinearGravityModifier(0, 6),
                        },
                        Direction = new Expression(-MathHelper.PiOver2),
                        Spread = new Expression(MathHelper.Pi / 3),
                    }
                }
            };

            // A ring of 20 stars that fly outward and shift from plum to red; it loads its texture
            // from AeternumGame.GlobalContent, not from the content argument.
            powerup = new ParticleEffect
            {
                Depth = -50,
                Emitters = new System.Collections.Generic.List<Emitter>
                {
                    new CircleEmitter()
                    {
                        MaxTime = 3,
                        EmitQuantity = 20,
                        EmitRate = 0,
                        Texture = AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Particles\\star"),
                        BlendState = BlendState.Additive,
                        Rotation = 0,
                        RotationVelocity = 0,
                        Scale = new Range(0.25f, 0.25f),
                        Speed = new Range(4, 6),
                        Modifiers = new ModifierCollection()
                        {
                            new DampingModifier(3),
                            new LinearGravityModifier(0, 4),
                            new ColorInterpolator(Color.Plum.ToVector3(), Color.Red.ToVector3(), Ease.QuadInOut),
                            new AlphaInterpolator(1, 0, Ease.SineInOut)
                        },
                        Shell = false,
                        Radius = 0.5f,
                        Radiate = true,
                    }
                }
            };

            // Clone gives this player its own copy, so playing animations or changing colour does
            // not alter the cached asset that ContentManager hands to other loads.
            sprite = content.Load<AnimatedSprite>("Sprites\\ellica").Clone() as AnimatedSprite;
            // Kept invisible until the spawn sequence in Update fades it in from black.
            sprite.Color = Color.Transparent;

            hitview = content.Load<AnimatedSprite>("Sprites\\heart").Clone() as AnimatedSprite;
            hitview.Color = Color.Transparent;

            // Cuts a 100×100 region from the sheet. The scale comes from GrazeRadius at
            // construction, so a later change to GrazeRadius does not resize this ring.
            grazeView = new Sprite(content.Load<Texture2D>("Textures\\Sprites\\ellica"), new Vector2(50, 50))
            {
                Depth = -10,
                Scale = new Vector2(GrazeRadius * 0.5f),
                Color = Color.Transparent,
                SourceRectangle = new Rectangle(412, 0, 100, 100),
                BlendState = BlendState.Additive,
            };

            // Primer with zero speed that fires two projectiles, 0.0625 above and below the origin
            // at speed 25 and 10 damage each, then ends with a Kill action.
            basicBullet = new BulletDefinition
            {
                Name = "EllicaBasic",
                Owner = Owner.FriendlyBullet,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.Fire
                    {
                        Name = "EllicaBasicTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 10,
                        Index = 7,
                        Offset = new Vector2(0, -0.0625f),
                        Color = Color.White * 0.5f,
                        Direction = 0,
                        Speed = 25
                    },
                    
                    new BulletAction.Fire
                    {
                        Name = "EllicaBasicBottom",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 10,
                        Index = 7,
                        Offset = new Vector2(0, 0.0625f),
                        Color = Color.White * 0.5f,
                        Direction = 0,
                        Speed = 25
                    },

                    new BulletAction.Kill()
                },
            };

            // Unfocused alpha tier: two transparent projectiles start at ±π/16, about ±11.25°,
            // with zero speed. Over 0.4 s they turn to direction 0 and reach speed 25, and over
            // 0.2 s they fade in to translucent blue.
            alphaUnfocused = new BulletDefinition
            {
                Name = "EllicaAlphaUnfocusedPrimer",
                Owner = Owner.FriendlyBullet,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.Fire
                    {
                        // Direction is given as an expression string that the bullet library
                        // evaluates; here it is -π/16.
                        Name = "EllicaAlphaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, -0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "-pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.4f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Fire
                    {
                        Name = "EllicaAlphaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, 0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.4f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Kill()
                },
            };

            // Focused alpha tier: the same as alphaUnfocused except that ChangeDirection takes 0.3
            // instead of 0.4.
            alphaFocused = new BulletDefinition
            {
                Name = "EllicaAlphaUnfocusedPrimer",
                Owner = Owner.FriendlyBullet,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.Fire
                    {
                        Name = "EllicaAlphaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, -0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "-pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.3f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Fire
                    {
                        Name = "EllicaAlphaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, 0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.3f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Kill()
                },
            };

            // Beta tier fires one projectile straight ahead from the origin. It has no primer, so
            // it accelerates to 25 and fades in directly.
            beta = new BulletDefinition
            {
                Name = "EllicaBeta",
                Owner = Owner.FriendlyProjectile,
                Damage = 2,
                Index = 6,
                Color = Color.Transparent,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.ChangeSpeed(25, 0.4f),
                    new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                }
            };

            // Unfocused gamma tier: projectiles start at ±2π/16, about ±22.5°, and straighten over
            // 0.5 s, so they fan wider and stay angled longer than alpha.
            gammaUnfocused = new BulletDefinition
            {
                Name = "EllicaGammaUnfocusedPrimer",
                Owner = Owner.FriendlyBullet,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.Fire
                    {
                        Name = "EllicaGammaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, -0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "-2*pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.5f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Fire
                    {
                        Name = "EllicaGammaUnfocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, 0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "2*pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.5f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Kill()
                },
            };

            // Focused gamma tier: the same ±22.5° start, but it straightens over 0.3 s, so the
            // spread closes sooner.
            gammaFocused = new BulletDefinition
            {
                Name = "EllicaGammaFocusedPrimer",
                Owner = Owner.FriendlyBullet,
                Direction = 0,
                Speed = 0,
                Actions = new BulletAction.Actions
                {
                    new BulletAction.Fire
                    {
                        Name = "EllicaGammaFocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, -0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "-2*pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.3f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Fire
                    {
                        Name = "EllicaGammaFocusedTop",
                        Owner = Owner.FriendlyProjectile,
                        Damage = 2,
                        Offset = new Vector2(0, 0.0625f),
                        Color = Color.Transparent,
                        Index = 6,
                        Direction = "2*pi/16",
                        Speed = 0,
                        Actions = new BulletAction.Actions
                        {
                            new BulletAction.ChangeDirection(0, 0.3f),
                            new BulletAction.ChangeSpeed(25, 0.4f),
                            new BulletAction.ChangeColor(new Color(0.5f, 0.5f, 1) * 0.5f, 0.2f),
                        }
                    },

                    new BulletAction.Kill()
                },
            };
        }

        /// <summary>
        /// Attaches the components to this entity, then registers them with scene layers so they
        /// are drawn; base.Added runs first so Scene is available.
        /// </summary>
        public override void Added()
        {
            base.Added();

            // Added to the scene as its own object, so Removed has to remove it separately.
            Scene.Add<Bomb>(Bomb);

            // Add<T> ties each component to this entity; the layer calls below decide which layer
            // draws it.
            Add<ParticleEffect>(trail);
            Add<ParticleEffect>(graze);
            Add<AnimatedSprite>(sprite);
            Add<ParticleEffect>(powerup);
            Add<Sprite>(grazeView);
            Add<AnimatedSprite>(hitview);
            // Re-hides both overlays and the graze flag on every add, so a re-added player starts
            // with them off.
            hitview.Color = Color.Transparent;
            grazeView.Color = Color.Transparent;
            ShowGrazeRadius = false;

            Scene.MainLayer.Add(graze);
            Scene.MainLayer.Add(trail);
            Scene.MainLayer.Add(grazeView);
            Scene.MainLayer.Add(sprite);
            Scene.MainLayer.Add(powerup);
            // If no layer named "Hitview" exists, or it is not a ComponentLayer, the as-cast
            // yields null and layer.Add throws.
            ComponentLayer layer = Scene.GetLayerByName("Hitview") as ComponentLayer;
            layer.Add(hitview);
        }

        /// <summary>
        /// The bomb is removed first, while the entity is still attached, and then base.Removed
        /// detaches the player.
        /// </summary>
        public override void Removed()
        {
            Bomb.RemoveSelf();
            base.Removed();
        }

        /// <summary>
        /// Hides the sprite again so the spawn branch of Update can fade it in, and resets the
        /// animation to Idle.
        /// </summary>
        public override void OnRespawn()
        {
            sprite.Color = Color.Transparent;
            sprite.Play("Idle");
        }

        public override void OnIdle()
        {
            sprite.Play("Idle");
        }

        /// <summary>
        /// Hearts are emitted at Position, the entity origin; the trail instead adds
        /// sprite.Position, which includes the spawn slide.
        /// </summary>
        public override void OnGraze()
        {
            AudioManager.PlayCue("Graze");
            graze.Emit(Position);
        }

        /// <summary>
        /// Called by the base class on each shot; the power tiers add up, so at 300 or more four
        /// patterns fire together.
        /// </summary>
        public override void OnFire()
        {
            // Only idle animations switch to Shooting; this leaves a running Shooting or
            // Shooting-Blink alone so its cycle is not restarted.
            if (sprite.CurrentAnimation.Name == "Idle" || sprite.CurrentAnimation.Name == "Idle-Blink")
                sprite.Play("Shooting");

            AudioManager.PlayCue("PlayerFire");

            BulletManager.Fire(basicBullet, this);

            // Focus state is read at fire time, so switching focus changes the next volley but not
            // projectiles already in flight.
            if (power >= 100)
            {
                if (IsFocused)
                    BulletManager.Fire(alphaFocused, this);
                else
                    BulletManager.Fire(alphaUnfocused, this);
            }

            // Beta has no focused variant and fires the same way in both modes.
            if (power >= 200)
                BulletManager.Fire(beta, this);

            if (power >= 300)
            {
                if (IsFocused)
                    BulletManager.Fire(gammaFocused, this);
                else
                    BulletManager.Fire(gammaUnfocused, this);
            }
        }

        /// <summary>
        /// Flashes between white and blue-violet during immunity. The sine runs 24π over normalised
        /// time, which is 12 full cycles; at t = 1/48 the sine is 1 and the colour is pure
        /// BlueViolet.
        /// </summary>
        public override void OnImmune()
        {
            // Clamping keeps the phase inside [0, 1] even if immuneTime overshoots; dividing by 2
            // and adding 0.5 maps the sine from [-1, 1] to a lerp factor in [0, 1].
            Color = Color.Lerp(Color.White, Color.BlueViolet, (float)Math.Sin(24 * Math.PI * MathHelper.Clamp(immuneTime / ImmuneDuration, 0, 1)) / 2f + 0.5f);
        }

        /// <summary>
        /// Restores the tint, because OnImmune may leave it part-way between the two colours.
        /// </summary>
        public override void OnImmuneComplete()
        {
            Color = Color.White;
        }

        /// <summary>
        /// Celebrates a power level-up, meaning a crossing of a multiple of 100.
        /// </summary>
        public override void OnPowerChanged(int oldPower)
        {
            // A rise that wraps the remainder marks a crossing: 95 to 105 gives 5 < 95, so it
            // fires; 105 to 150 gives 50 < 5, so it does not. A jump from 50 to 260 gives 60 < 50,
            // which is false, so no burst plays.
            if (power > oldPower && (power % 100 < oldPower % 100))
            {
                powerup.Emit(Position);
                AudioManager.PlayCue("PowerLevelUp");
            }
        }

        /// <summary>
        /// Shakes the camera and plays the cue before base.SetBomb runs.
        /// </summary>
        public override void SetBomb()
        {
            Scene.MainCamera.SetQuake(6, 2);
            AudioManager.PlayCue("PlayerBomb");

            base.SetBomb();
        }

        /// <summary>
        /// Sets the squash pulse and target tilt from the input, then hands the motion to the base
        /// class to move the entity.
        /// </summary>
        public override void Move(Vector2 motion)
        {
            // Only a new, non-zero direction starts a pulse, so holding a direction squashes once
            // rather than every frame; the check against oldMotion runs before base.Move.
            if (motion != Vector2.Zero && motion != oldMotion)
            {
                float angle = (float)Math.Atan2(motion.Y, motion.X);
                // Atan2 within (-3π/4, -π/4] or (π/4, 3π/4] means mostly vertical motion, which
                // gives a wide, short squash. Other angles, including exact diagonals at ±π/4,
                // count as horizontal and give a narrow, tall stretch.
                if ((angle > -MathHelper.Pi * 0.75f && angle <= -MathHelper.Pi * 0.25f) || (angle > MathHelper.Pi * 0.25f && angle <= MathHelper.Pi * 0.75f))
                {
                    squash = new Vector2(1.04f, 0.96f);
                    squashTime = squashDuration;
                }
                else
                {
                    squash = new Vector2(0.95f, 1.03f);
                    squashTime = squashDuration;
                }
            }

            // Horizontal input beyond ±0.5 picks a tilt: π/32 (about 0.098 rad) to the right and
            // -π/96 (about -0.033 rad) to the left, otherwise upright.
            if (motion.X > 0.5f)
                targetRotation = 0.125f*MathHelper.PiOver4;
            else if (motion.X < -0.5f)
                targetRotation = -MathHelper.PiOver4/24;
            else
                targetRotation = 0;

            base.Move(motion);
        }

        /// <summary>
        /// Seconds until a blink may play; it starts at 3 and is reset to a random 2–7 s after each
        /// blink.
        /// </summary>
        private float blinkTime = 3;

        /// <summary>
        /// Runs base.Update first, then updates the visuals from state set by Move, the hooks and
        /// the base class.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The blend factor squashTime/squashDuration goes from 1 to 0. With 0.075 s left the
            // ratio is 0.5 before easing; once the timer passes zero the scale snaps to One.
            if (squashTime > 0)
            {
                squashTime -= Scene.Elapsed;
                if (squashTime < 0)
                {
                    sprite.Scale = Vector2.One;
                    squashTime = 0;
                }
                else
                {
                    // Easing the factor with BackOut lets the scale overshoot slightly on its way
                    // from squash back to One.
                    sprite.Scale = Vector2.Lerp(
                        Vector2.One, squash, Easing.Transform(Ease.BackOut, squashTime / squashDuration));
                }
            }

            // Covers 15% of the remaining gap each frame. Going from 0 toward π/32 the first step
            // is about 0.0147 rad, and the steps shrink geometrically, so the rate depends on
            // frame rate.
            sprite.Rotation += (targetRotation - sprite.Rotation) * 0.15f;

            blinkTime -= Scene.Elapsed;
            // Switching on JustCycled waits for the end of an animation loop, so a blink never
            // cuts into a cycle; a timer that ran out mid-cycle waits for the next boundary.
            if (sprite.JustCycled && blinkTime <= 0)
            {
                blinkTime = RandomUtil.NextFloat(2f, 7f);

                if (sprite.CurrentAnimation.Name == "Idle")
                    sprite.Play("Idle-Blink");
                else if (sprite.CurrentAnimation.Name == "Shooting")
                    sprite.Play("Shooting-Blink");
            }

            // Emitted every frame in every state, at the sprite's on-screen spot, so during
            // spawning the trail follows the sliding sprite.
            trail.Emit(Position + sprite.Position);

            // The fly-in: over SpawnDuration the sprite slides from x = -2 to 0 and from y = 0.5
            // to 0, grows from half to full size and brightens from black to white.
            if (State == CharacterState.Spawning)
            {
                // Past the duration the values are set to their final state so easing rounding
                // leaves no offset; sprite.Y is not set in this branch.
                if (spawnTime > SpawnDuration)
                {
                    sprite.X = 0;
                    sprite.Scale = Vector2.One;
                    sprite.Color = Color.White;
                }
                else
                {
                    // At p = 0.5, SineInOut gives 0.5, so X = -1 and the colour is mid-grey.
                    float p = spawnTime / SpawnDuration;
                    sprite.X = -2 + Easing.Transform(Ease.SineInOut, p) * 2;
                    sprite.Y = 0.5f - Easing.Transform(Ease.BackOut, p) * 0.5f;
                    sprite.Scale = new Vector2(0.5f + Easing.Transform(Ease.SineOut, p) * 0.5f);
                    sprite.Color = Color.Lerp(Color.Black, Color.White, p);
                }
            }

            // The hitbox indicator fades in while focused and out otherwise, at one unit per
            // second, clamped to [0, HitViewDuration]; Invalid state zeroes it at once.
            if (State == CharacterState.Invalid)
                hitViewTime = 0;
            else
                hitViewTime = MathHelper.Clamp(
                    hitViewTime + (IsFocused ? Scene.Elapsed : -Scene.Elapsed), 0, HitViewDuration);

            // Multiplying White by the ratio gives a premultiplied fade, so half of
            // HitViewDuration shows the heart at 50% opacity.
            hitview.Color = Color.White * (hitViewTime / HitViewDuration);
            // The graze ring is either off or at 60%, with no fade, and follows ShowGrazeRadius
            // every frame.
            grazeView.Color = Color.White * (ShowGrazeRadius ? 0.6f : 0f);
        }
    }
}
