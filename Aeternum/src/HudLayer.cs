/*
 * Runs the in-game heads-up display as one lazily created layer. The constructor builds every
 * sprite and text once, nests them under parent entities that move and tint them as a group, and
 * registers each drawable with the layer. Gameplay code drives it through static setters for
 * score, lives, stage, boss, bonus, extend and flash, which mostly just store a value or arm a
 * timer. The static Update must then run every frame; its helpers advance those timers by
 * Scene.Elapsed and turn them into eased positions, scales and colours. Every static member goes
 * through the instance field, so Instance has to be read before any of them is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class HudLayer : ComponentLayer
    {
        /// <summary>
        /// Durations in seconds. Each matching timer is divided by its span to get a 0–1 progress
        /// value that the easing curves consume.
        /// </summary>
        const float stageTimespan = 7;
        const float extendTimespan = 1.5f;
        const float bonusTimespan = 3;
        const float BossTimespan = 4;

        /// <summary>
        /// While set, UpdateHud keeps the top bar sliding out whatever the player's position.
        /// ResetStage clears it.
        /// </summary>
        public static bool IsHidden { get; set; }

        /// <summary>
        /// Only the Instance getter assigns this; every static method dereferences it directly.
        /// </summary>
        static HudLayer instance;

        Entity hudBackground;
        Sprite vignette;
        /// <summary>
        /// Resting vignette tint, black at 85% strength. UpdateFlash lerps from the flash colour
        /// back to this value.
        /// </summary>
        readonly Color VignetteColor = Color.Black * 0.85f;
        /// <summary>
        /// Scales how fast flashTimer drains from 1 to 0, so a flash lasts 1/flashRate seconds; a
        /// rate of 4 fades in 0.25 s.
        /// </summary>
        float flashRate = 1;
        float flashTimer;
        Color flashColor;

        Entity hud;
        BorderedSprite hudbg;
        Sprite powerLabel, livesLabel, grazeLabel, scoreLabel, hiScoreLabel;
        /// <summary>
        /// hudTimer runs from 0 to 1 and hudDir is its change per second. Only the range 0.75..1
        /// moves the bar: at 1 it is hidden, and at or below 0.75 it is fully shown. Starting at 1
        /// with a rate of -1 brings the bar in over the first 0.25 s.
        /// </summary>
        float hudTimer = 1;
        float hudDir = -1;
        /// <summary>
        /// SetPower and SetLives set these to 1. UpdateHud drains them at 2 per second, so each
        /// highlight lasts 0.5 s.
        /// </summary>
        float powerTimer = 0;
        float livesTimer = 0;
        Text powerText, livesText, grazeText, hiScoreText, scoreText;

        Entity stageIdentity;
        Sprite stageIdentityBg;
        Entity stageTitle;
        Sprite stageTitleDescription, stageTitleName, stageTitleNumber;
        /// <summary>
        /// A timer that already equals the span means no banner is running. SetStage sets it to 0
        /// to start the 7 s sequence.
        /// </summary>
        float stageTimer = stageTimespan;

        Entity extend;
        Sprite extendLabel;
        float extendTimer;

        Entity bonus;
        Text bonusLabel;
        float bonusTimer;

        /// <summary>
        /// bossTime climbs from 0 to BossTimespan while a fight runs and drives the intro fades.
        /// bossHealthNorm is the displayed health fraction, which springs toward the boss's real
        /// health using bossHealthVelocity.
        /// </summary>
        float bossTime = 0;
        float bossHealthNorm = 1;
        float bossHealthVelocity;
        Entity bossTimer;
        Text bossTimeMajor, bossTimeMinor;
        Entity bossHealth;
        Sprite bossHealthBar;
        BorderedSprite bossHealthChrome;
        Text bossName;
        Sprite bossMarker;

        /// <summary>
        /// Creates the layer on first read and returns that same object on every later read.
        /// </summary>
        public static HudLayer Instance
        {
            get { return instance != null ? instance : instance = new HudLayer(); }
        }
        /// <summary>
        /// Child positions inside each entity initializer are offsets from that entity. The update
        /// methods move and tint the entities (hud, bossHealth, bossTimer, stageTitle, bonus) to
        /// animate their children together.
        /// </summary>
        HudLayer() : base("Hud", 20)
        {
            // One atlas holds all the label art; each sprite picks its region through
            // SourceRectangle.
            var titles = AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\titles");

            hudBackground = new Entity
            {
                (vignette = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\vignette"))
                {
                    Color = VignetteColor
                })
            };

            // The top panel has borders on three sides and no left edge, and holds five
            // label/value pairs from left to right. The value texts are right-aligned, so longer
            // numbers grow leftward from their anchor.
            hud = new Entity(Global.PixelsToMeters(640, -60))
            {
                (hudbg = new BorderedSprite(Fonts.TextboxTexture)
                {
                    Color = Fonts.WindowColor * 0.6f,
                    TextureBorderWidth = 32,
                    Size = new Vector2(1212, 75),
                    Origin = new Vector2(1212 / 2f, 20),
                    Sides = BorderedSpriteSides.Top | BorderedSpriteSides.Right | BorderedSpriteSides.Bottom,
                    SpriteBorderWidth = Global.PixelsToMeters(32)
                }),
                (powerLabel = new Sprite(titles)
                {
                    Position = Global.PixelsToMeters(-570, 2),
                    SourceRectangle = new Rectangle(0, 0, 128, 32)
                }),
                (powerText = new Text(Fonts.MenuFont, "400")
                {
                    HorizontalAlign = HorizontalAlign.Right,
                    VerticalAlign = VerticalAlign.Middle,
                    Scale = new Vector2(0.6f),
                    Position = Global.PixelsToMeters(-410, 27),
                }),
                (livesLabel = new Sprite(titles)
                {
                    Position = Global.PixelsToMeters(-380, 2),
                    SourceRectangle = new Rectangle(0, 32, 128, 32)
                }),
                (livesText = new Text(Fonts.MenuFont, "8")
                {
                    HorizontalAlign = HorizontalAlign.Right,
                    VerticalAlign = VerticalAlign.Middle,
                    Scale = new Vector2(0.6f),
                    Position = Global.PixelsToMeters(-260, 27),
                }),
                (grazeLabel = new Sprite(titles)
                {
                    Position = Global.PixelsToMeters(-210, 2),
                    SourceRectangle = new Rectangle(256, 0, 128, 32)
                }),
                (grazeText = new Text(Fonts.MenuFont, "10,000")
                {
                    HorizontalAlign = HorizontalAlign.Right,
                    VerticalAlign = VerticalAlign.Middle,
                    Scale = new Vector2(0.6f),
                    Position = Global.PixelsToMeters(-20, 27),
                }),
                (hiScoreLabel = new Sprite(titles)
                {
                    Position = Global.PixelsToMeters(10, 2),
                    SourceRectangle = new Rectangle(128, 0, 128, 32)
                }),
                (hiScoreText = new Text(Fonts.MenuFont, "0")
                {
                    HorizontalAlign = HorizontalAlign.Right,
                    VerticalAlign = VerticalAlign.Middle,
                    Scale = new Vector2(0.6f),
                    Position = Global.PixelsToMeters(305, 27),
                }),
                (scoreLabel = new Sprite(titles)
                {
                    Position = Global.PixelsToMeters(325, 2),
                    SourceRectangle = new Rectangle(128, 32, 128, 32)
                }),
                (scoreText = new Text(Fonts.MenuFont, "0")
                {
                    HorizontalAlign = HorizontalAlign.Right,
                    VerticalAlign = VerticalAlign.Middle,
                    Scale = new Vector2(0.6f),
                    Position = Global.PixelsToMeters(575, 27),
                })
            };

            // UpdateBoss sets this marker's Y every frame so it follows the boss, and fades it
            // with the intro.
            bossMarker = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\marker"))
            {
                Origin = new Vector2(0, 32)
            };

            // LinearWrap lets the ScrollRate of -2 tile the texture endlessly. UpdateBoss narrows
            // the 1100-pixel SourceRectangle to show the remaining health. The 1116-wide chrome
            // with origin x 8 frames the bar with 8 px to spare on each side.
            bossHealth = new Entity(Global.PixelsToMeters(135, 746))
            {
                (bossHealthBar = new ScrollingSprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\healthbar"), new Vector2(0, 8))
                {
                    SamplerState = SamplerState.LinearWrap,
                    ScrollRate = new Vector2(-2, 0),
                    SourceRectangle = new Rectangle(0, 0, 1100, 16),
                    Color = Color.Red
                }),

                (bossHealthChrome = new BorderedSprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\healthbarchrome"), new Vector2())
                {
                    TextureBorderWidth = 16,
                    Size = new Vector2(1116, 32),
                    Origin = new Vector2(8, 16),
                    Sides = BorderedSpriteSides.Top | BorderedSpriteSides.Bottom | BorderedSpriteSides.Left | BorderedSpriteSides.Right,
                    SpriteBorderWidth = Global.PixelsToMeters(16)
                })
            };

            // Starts transparent; UpdateBoss fades it in during the intro and moves it toward the
            // bar.
            bossName = new Text(Fonts.TitleFont, 40)
            {
                HorizontalAlign = HorizontalAlign.Center,
                VerticalAlign = VerticalAlign.Middle,
                Color = Color.Transparent
            };

            // The countdown is split into whole seconds and a smaller hundredths part placed 55 px
            // to their right. The entity starts transparent, and UpdateBoss fades it with the
            // intro.
            bossTimer = new Entity(Global.PixelsToMeters(50, 640 + 50))
            {
                (bossTimeMajor = new Text(Fonts.MenuFont, "99")
                {
                    HorizontalAlign = HorizontalAlign.Center,
                    VerticalAlign = VerticalAlign.Top
                }),
                (bossTimeMinor = new Text(Fonts.MenuFont, "99")
                {
                    HorizontalAlign = HorizontalAlign.Center,
                    VerticalAlign = VerticalAlign.Top,
                    Position = Global.PixelsToMeters(55, 5),
                    Scale = new Vector2(0.6f)
                })
            };
            bossTimer.Color = Color.Transparent;

            // stage

            stageIdentity = new Entity
            {
                (stageIdentityBg = new Sprite(Screen.WhiteBox, new Vector2(0, 0.75f))
                {
                    IsVisible = false,
                    Position = Global.PixelsToMeters(0, 240),
                    Scale = new Vector2(640, 32),
                    Color = Color.Transparent
                }),
                (stageTitleDescription = new Sprite(titles)
                {
                    IsVisible = false,
                    Position = Global.PixelsToMeters(213, 252),
                    Color = Color.Transparent,
                    SourceRectangle = new Rectangle(0, 124, 512, 40)
                })
            };

            // The stage name and number share this entity, so UpdateStageID fades and slides them
            // as one.
            stageTitle = new Entity(Global.PixelsToMeters(213, 240))
            {
                (stageTitleName = new Sprite(titles)
                {
                    IsVisible = false,
                    Position = Global.PixelsToMeters(0, -34),
                    SourceRectangle = new Rectangle(0, 64, 120, 60)
                }),
                (stageTitleNumber = new Sprite(titles)
                {
                    IsVisible = false,
                    Position = Global.PixelsToMeters(130, -34),
                    SourceRectangle = new Rectangle(120, 64, 33, 60)
                })
            };
            stageTitle.Color = Color.Transparent;

            // extend

            extend = new Entity
            {
                (extendLabel = new Sprite(titles, new Vector2(64, 37 / 2))
                {
                    IsVisible = false,
                    Color = Color.Transparent,
                    SourceRectangle = new Rectangle(256, 32, 128, 37)
                })
            };

            // bonus

            bonus = new Entity(Global.PixelsToMeters(640, 200))
            {
                (bonusLabel = new Text(Fonts.TitleFont, "")
                {
                    IsVisible = false,
                    Scale = new Vector2(0.8f),
                    Color = Color.Transparent,
                    HorizontalAlign = HorizontalAlign.Center,
                    VerticalAlign = VerticalAlign.Middle
                })
            };

            // final
            AddComponent(vignette);

            AddComponent(bossMarker);

            AddComponent(hudbg);
            AddComponent(stageIdentityBg);
            AddComponent(bossHealthBar);
            AddComponent(bossHealthChrome);

            AddComponent(powerText);
            AddComponent(livesText);
            AddComponent(grazeText);
            AddComponent(hiScoreText);
            AddComponent(scoreText);
            AddComponent(bossName);
            AddComponent(bossTimeMinor);
            AddComponent(bossTimeMajor);

            AddComponent(stageTitleDescription);
            AddComponent(stageTitleName);
            AddComponent(stageTitleNumber);

            AddComponent(powerLabel);
            AddComponent(livesLabel);
            AddComponent(grazeLabel);
            AddComponent(hiScoreLabel);
            AddComponent(scoreLabel);
            AddComponent(extendLabel);
            AddComponent(bonusLabel);
        }

        /// <summary>
        /// Thin wrapper over the layer's Add.
        /// </summary>
        void AddComponent(Component component) { Add(component); }

        public override void Added()
        {
        }

        /// <summary>
        /// Call once per frame after Instance has been read. Each helper touches a separate set of
        /// elements and timers, so their order does not change the result.
        /// </summary>
        public static void Update()
        {
            instance.UpdateHud();
            instance.UpdateStageID();
            instance.UpdateBoss();
            instance.UpdateExtend();
            instance.UpdateFlash();
            instance.UpdateBonus();
        }

        /// <summary>
        /// Runs only while a bonus is armed. Progress is time = 1 - bonusTimer / 3. The label rises
        /// 60 px on a circular ease-out. It fades in over the first 10% (0.3 s), keeps the colour
        /// reached by that fade in the middle, and fades out over the last 20% (0.6 s). With 0.3 s
        /// left, time is 0.9 and the fade-out input is 1 - 0.1 / 0.2 = 0.5.
        /// </summary>
        void UpdateBonus()
        {
            if (bonusTimer > 0)
            {
                bonusTimer -= Scene.Elapsed;
                // Only a strictly negative timer clears the bonus. A timer that lands exactly on 0
                // runs one last pass with time = 1, where the fade-out input is 0.
                if (bonusTimer < 0)
                {
                	ClearBonus();
                	return;
                }

                float time = 1 - bonusTimer / bonusTimespan;

                bonusLabel.Y = Easing.Transform(Ease.CircEaseOut, time) * Global.PixelsToMeters(-60);

                if (time < 0.1f)
                {
                    bonusLabel.Color = Color.Lerp(Color.Transparent, Color.Plum, Easing.Transform(Ease.CircEaseOut, time / 0.1f));
                }
                else if (time > 0.8f)
                {
                    bonusLabel.Color = Color.Lerp(Color.Transparent, Color.Plum, Easing.Transform(Ease.CircEaseIn, 1 - (time - 0.8f) / 0.2f));
                }
            }
        }

        /// <summary>
        /// A 1.5 s popup. The label rises along an expo ease-out. It squashes from (2, 0.2) to full
        /// size over the first 25% (0.375 s), and BackEaseOut lets it overshoot. Its alpha rises
        /// over the first half and falls over the second. At time 0.75 the fade-out input is 1 -
        /// 0.25 / 0.5 = 0.5.
        /// </summary>
        void UpdateExtend()
        {
            if (extendTimer > 0)
            {
                extendTimer -= Scene.Elapsed;
                if (extendTimer < 0)
                {
                    ClearExtend();
                    return;
                }

                float time = 1 - extendTimer / extendTimespan;

                // This offset is not passed through PixelsToMeters, so the label rises one world
                // unit, unlike the pixel-based offsets elsewhere.
                extendLabel.Y = -Easing.Transform(Ease.ExpoEaseOut, time);
                extendLabel.Scale = Vector2.Lerp(new Vector2(2, 0.2f), Vector2.One, Easing.Transform(Ease.BackEaseOut, MathHelper.Clamp(time / 0.25f, 0, 1)));

                if (time < 0.5f)
                {
                    extendLabel.Color = Color.Plum * Easing.Transform(Ease.QuadEaseOut, time / 0.5f);
                }
                else
                {
                    extendLabel.Color = Color.Plum * Easing.Transform(Ease.QuadEaseIn, 1 - (time - 0.5f) / 0.5f);
                }
            }
        }
        /// <summary>
        /// Both entities are updated here before any boss state is read.
        /// </summary>
        void UpdateBoss()
        {
            bossHealth.Update();
            bossTimer.Update();

            // show goes from 0 to 1 as the player's Y moves from 2.2 to 3.6 and is clamped outside
            // that range; a Y of 2.9 gives 0.5. It pushes the bar and the name further away and
            // fades the name.
            float show = MathHelper.Clamp((Session.Player.Y - 2.2f) / (3.6f - 2.2f), 0, 1);

            if (Session.IsBossBattle)
            {
                bossTime += Scene.Elapsed;
                // The clamp holds bossTime in 0..4, so the divisions by BossTimespan below stay
                // within 0..1.
                if (bossTime > BossTimespan) bossTime = BossTimespan;

                // A damped spring with stiffness 200, damping 50 and unit mass. Critical damping
                // would be 2·√200 ≈ 28, so 50 is overdamped and the bar glides without bouncing.
                // The velocity is updated in two half-steps around the position step. If health
                // drops from 1 to 0.8, diff is 0.2 and the first acceleration is -40.
                float diff = bossHealthNorm - Session.CurrentBoss.HealthAmount;
                float springForce = -200 * diff - 50 * bossHealthVelocity;
                float accel = springForce / 1;
                bossHealthVelocity += accel * Scene.Elapsed * 0.5f;
                bossHealthNorm += bossHealthVelocity * Scene.Elapsed;
                bossHealthVelocity += accel * Scene.Elapsed * 0.5f;

                // Colour follows the boss's real health, not the sprung value. At full health
                // CircEaseIn gives 1, which is pure red, and it moves toward yellow as health
                // falls.
                bossHealthBar.Color = Color.Lerp(Color.Yellow, Color.Red, Easing.Transform(Ease.CircEaseIn, Session.CurrentBoss.HealthAmount));

                bossMarker.Y = Session.CurrentBoss.Y + 3.6f;
                // BossTimer 12.345 gives "12" for the whole seconds and (int)(0.345 × 100) = 34
                // for the hundredths.
                bossTimeMajor.SetText((int)Math.Floor(Session.BossTimer));
                bossTimeMinor.SetText((int)((Session.BossTimer % 1) * 100), 2);

                // The name moves from screen centre (640, 360) px down to 680 px, plus up to 50 px
                // more as show nears 1. The move waits until 0.5 s into the intro and finishes at
                // 4 s on a sine ease-in.
                bossName.Position = Vector2.Lerp(Global.PixelsToMeters(640, 360), Global.PixelsToMeters(640, 680 + (int)(50 * Easing.Transform(Ease.CircEaseIn, show))), Easing.Transform(Ease.SineEaseIn, MathHelper.Clamp((bossTime - 0.5f) / (BossTimespan - 0.5f), 0, 1)));

                // For the first 0.3 s the name pops in from a (1.8, 0.6) stretch and reaches full
                // alpha after 0.1 s. After that it shrinks toward 0.75 over the remaining 3.7 s.
                // Its alpha is the larger of 1 - show and the unused intro fraction, so once the
                // intro ends it stays visible only while show is below 1.
                if (bossTime < 0.3f)
                {
                    bossName.Scale = Vector2.Lerp(new Vector2(1.8f, 0.6f), Vector2.One, Easing.Transform(Ease.BackEaseOut, MathHelper.Clamp(bossTime / 0.3f, 0, 1)));
                    bossName.Color = Color.White * MathHelper.Clamp(bossTime / 0.1f, 0, 1);
                }
                else
                {
                    bossName.Scale = Vector2.Lerp(Vector2.One, new Vector2(0.75f), Easing.Transform(Ease.CircEaseOut, MathHelper.Clamp((bossTime - 0.3f) / (BossTimespan - 0.3f), 0, 1)));
                    bossName.Color = Color.White * MathHelper.Max(1 - show, 1 - (bossTime - 0.3f) / (BossTimespan - 0.3f));
                }

                // Below 11 s the seconds digits pulse on the fractional part f: the scale is 1 +
                // 0.5f and the colour moves f of the way to red. At 10.8 s that gives a scale of
                // 1.4, 80% toward red.
                if (Session.BossTimer < 11)
                {
                    bossTimeMajor.Scale = new Vector2(1 + (Session.BossTimer % 1) * 0.5f);
                    bossTimeMajor.Color = Color.Lerp(Color.White, Color.Red, Session.BossTimer % 1);
                }
                else
                {
                    bossTimeMajor.Scale = Vector2.One;
                    bossTimeMajor.Color = Color.White;
                }
            }
            else
            {
                // Outside a fight bossTime drains at 4 per second, so a full intro unwinds in 1 s.
                // The name's alpha follows bossTime directly.
                bossTime -= Scene.Elapsed * BossTimespan;
                if (bossTime < 0) bossTime = 0;

                bossName.Color = Color.White * bossTime;
            }

            // The base is 694 px. Up to 50 px is added and eases away as the intro progresses, and
            // up to 28 px more is added as show reaches 1. At bossTime 0 with show 0 the bar sits
            // at 744 px, and once the intro ends it sits at 694 px.
            bossHealth.Y = Global.PixelsToMeters(640 + 54) + Easing.Transform(Ease.CircEaseOut, 1 - MathHelper.Clamp(bossTime / BossTimespan, 0, 1)) * Global.PixelsToMeters(50) + Easing.Transform(Ease.QuintEaseIn, show) * Global.PixelsToMeters(28);
            // The visible slice is the sprung fraction of 1100 px; 0.5 shows 550 px.
            bossHealthBar.SourceRectangle = new Rectangle(0, 0, (int)(bossHealthNorm * 1100), 16);

            // Marker and countdown fade in step with the intro; bossTime never leaves 0..4, so the
            // ratio stays within 0..1.
            bossMarker.Color = Color.White * Easing.Transform(Ease.CircEaseOut, bossTime / BossTimespan);
            bossTimer.Color = Color.White * Easing.Transform(Ease.QuadEaseOut, bossTime / BossTimespan);
        }
        /// <summary>
        /// SetFlash sets the timer to 1. The vignette starts at flashColor and returns to its
        /// resting tint as the timer drains. The clamp to 0 comes before the lerp, so the last
        /// frame sets the exact resting colour, and after that this branch stops running.
        /// </summary>
        void UpdateFlash()
        {
            if (flashTimer > 0)
            {
                flashTimer -= Scene.Elapsed * flashRate;
                if (flashTimer < 0)
                {
                    flashTimer = 0;
                }

                vignette.Color = Color.Lerp(VignetteColor, flashColor, flashTimer);
            }
        }
        void UpdateHud()
        {
            hud.Update();

            if (IsHidden)
            {
                hudDir = 1;
            }
            else if (hudDir > 0)
            {
                // A hidden bar returns only once it has fully retracted and the player's Y is at
                // least -2. It comes back at 0.25 per second, which gives a 1 s animation. Hiding
                // starts only below -2.3, so the gap between the two thresholds stops the bar from
                // flickering.
                if (hudTimer >= 1 && Session.Player.Y >= -2)
                {
                    hudDir = -0.25f;
                }
            }
            else
            {
                if (Session.Player.Y < -2.3f)
                {
                    // While shown, hudTimer keeps falling below 0.75 toward 0. Jumping back to
                    // 0.75 skips that idle range so the hide starts at once and takes 0.25 s.
                    if (hudTimer < 0.75f)
                        hudTimer = 0.75f;

                    hudDir = 1;
                }
            }

            hudTimer = MathHelper.Clamp(hudTimer + Scene.Elapsed * hudDir, 0, 1);
            // t is 1 when the bar is fully shown, at Y 0 px and opaque, and 0 when hidden, at -60
            // px and transparent. hudTimer 0.875 gives an elastic input of 0.5.
            var t = 1 - Easing.Transform(Ease.ElasticEaseOut, MathHelper.Clamp((hudTimer - 0.75f) / 0.25f, 0, 1));

            hud.Y = Global.PixelsToMeters((int)(-60 * (1 - t)));
            hud.Color = Color.White * t;

            if (powerTimer > 0)
            {
                // The value fades from red back to white over 0.5 s. When the timer finishes it is
                // set to exactly white and stops.
                powerTimer -= Scene.Elapsed * 2;
                if (powerTimer < 0)
                {
                    powerTimer = 0;
                    powerText.Color = Color.White;

                }
                else
                {
                    powerText.Color = Color.Lerp(Color.White, Color.Red, Easing.Transform(Ease.CircEaseIn, powerTimer));
                }
            }

            if (livesTimer > 0)
            {
                // Same fade as power, but it runs from plum to white.
                livesTimer -= Scene.Elapsed * 2;
                if (livesTimer < 0)
                {
                    livesTimer = 0;
                    livesText.Color = Color.White;
                }
                else
                {
                    livesText.Color = Color.Lerp(Color.White, Color.Plum, Easing.Transform(Ease.CircEaseIn, livesTimer));
                }
            }
        }

        /// <summary>
        /// A 7 s banner. The first 20% (1.4 s) animates in, the middle 4.2 s holds, and the last
        /// 20% animates out. On the way in the strip opens to 35, the title slides from 30 px
        /// before y 237, and the description springs in from 300 px to the left on an elastic ease.
        /// The outro mirrors this, with the title leaving 40 px past its line and the description
        /// leaving to the right.
        /// </summary>
        void UpdateStageID()
        {
            if (stageTimer < stageTimespan)
            {
                stageTimer += Scene.Elapsed;
                // At the end the four sprites are hidden rather than faded to zero, and the timer
                // is pinned to the span so this block stops running.
                if (stageTimer >= stageTimespan)
                {
                    stageTimer = stageTimespan;
                    stageIdentityBg.IsVisible = false;
                    stageTitleDescription.IsVisible = false;
                    stageTitleName.IsVisible = false;
                    stageTitleNumber.IsVisible = false;
                }
                else
                {
                    float elapsed = stageTimer / stageTimespan;
                    if (elapsed < 0.2f)
                    {
                        float t = elapsed / 0.2f;
                        stageIdentityBg.Color = Color.MidnightBlue * 0.5f * t;
                        stageIdentityBg.ScaleY = 35 * Easing.Transform(Ease.QuartEaseOut, t);
                        stageTitle.Color = Color.White * Easing.Transform(Ease.CircEaseIn, t);
                        stageTitle.Y = Global.PixelsToMeters(237) - Easing.Transform(Ease.CircEaseOut, 1 - t) * Global.PixelsToMeters(30);
                        stageTitleDescription.Color = new Color(1, 0.9f, 0.9f) * t;
                        stageTitleDescription.X = Global.PixelsToMeters(213) - Easing.Transform(Ease.ElasticEaseOut, 1 - t) * Global.PixelsToMeters(300);
                    }
                    else if (elapsed > 0.8f)
                    {
                        float t = 1 - (elapsed - 0.8f) / 0.2f;
                        stageIdentityBg.Color = Color.MidnightBlue * 0.5f * t;
                        stageIdentityBg.ScaleY = 35 * Easing.Transform(Ease.QuartEaseIn, t);
                        stageTitle.Color = Color.White * Easing.Transform(Ease.CircEaseOut, t);
                        stageTitle.Y = Global.PixelsToMeters(237) + Easing.Transform(Ease.CircEaseOut, 1 - t) * Global.PixelsToMeters(40);
                        stageTitleDescription.Color = new Color(1, 0.9f, 0.9f) * t;
                        stageTitleDescription.X = Global.PixelsToMeters(213) + Easing.Transform(Ease.ElasticEaseOut, 1 - t) * Global.PixelsToMeters(300);
                    }
                }
            }
        }
        /// <summary>
        /// Restores the bar and cancels the boss, extend, bonus and stage displays. The HUD numbers
        /// and any flash are left as they are.
        /// </summary>
        public static void ResetStage()
        {
            IsHidden = false;
            ClearBoss();
            ClearExtend();
            ClearBonus();
            ClearStage();
        }
        /// <summary>
        /// The label starts transparent so UpdateBonus can fade it in; calling this again restarts
        /// the 3 s animation with the new text.
        /// </summary>
        public static void SetBonus(string bonus)
        {
        	instance.bonusTimer = bonusTimespan;
            instance.bonusLabel.IsVisible = true;
            instance.bonusLabel.Color = Color.Transparent;
            instance.bonusLabel.SetText(bonus);
        }
        public static void ClearBonus()
        {
        	instance.bonusTimer = 0;
            instance.bonusLabel.IsVisible = false;
        }
        /// <summary>
        /// Resets the intro progress and hides the boss parts. bossHealthNorm and its velocity are
        /// kept, so the next fight's bar springs from the last displayed value.
        /// </summary>
        public static void ClearBoss()
        {
            instance.bossTime = 0;
            instance.bossName.Color = Color.Transparent;
            instance.bossHealth.Y = 746;
            instance.bossHealthBar.Color = Color.Transparent;
            instance.bossMarker.Color = Color.Transparent;
            instance.bossTimer.Color = Color.Transparent;
        }
        
        /// <summary>
        /// The rate sets the flash length. A rate of 0 would never drain the timer, so the flash
        /// colour would stay.
        /// </summary>
        public static void SetFlash(Color color, float rate)
        {
            instance.flashColor = color;
            instance.flashRate = rate;
            instance.flashTimer = 1;
        }
        public static void ClearStage()
        {
            instance.stageIdentityBg.IsVisible = false;
            instance.stageTitleDescription.IsVisible = false;
            instance.stageTitleName.IsVisible = false;
            instance.stageTitleNumber.IsVisible = false;
        }
        /// <summary>
        /// stage counts from 1. The number glyph is 33 px wide at x = 120 + 33·(stage-1), and
        /// description rows are 40 px tall from y 124. Stage 3 picks the glyph at x 186 and the
        /// description at y 204.
        /// </summary>
        public static void SetStage(int stage)
        {
            instance.stageTimer = 0;
            instance.stageIdentityBg.IsVisible = true;
            instance.stageIdentityBg.Color = Color.Transparent;
            instance.stageTitleDescription.IsVisible = true;
            instance.stageTitleDescription.Color = Color.Transparent;
            instance.stageTitle.Color = Color.Transparent;
            instance.stageTitleName.IsVisible = true;
            instance.stageTitleNumber.IsVisible = true;
            instance.stageTitleNumber.SourceRectangle = new Rectangle(120 + 33 * (stage - 1), 64, 33, 60);
            instance.stageTitleDescription.SourceRectangle = new Rectangle(0, 124 + (stage - 1) * 40, 512, 40);
        }
        public static void SetExtend()
        {
            // The popup is placed 300 px from the player. The label's local position is reset
            // because UpdateExtend only writes Y, so the rise starts from the entity's origin.
            instance.extend.Position = Session.Player.Position + Global.PixelsToMeters(0, 300);
            instance.extendLabel.Position = Vector2.Zero;
            instance.extendLabel.IsVisible = true;
            instance.extendLabel.Color = Color.Transparent;
            instance.extendTimer = extendTimespan;
        }
        public static void ClearExtend()
        {
            instance.extendLabel.IsVisible = false;
            instance.extendLabel.Color = Color.Transparent;
            instance.extendTimer = 0;
        }
        public static void SetBossName(string bossName)
        {
            // Only the text is set here; visibility and placement come from UpdateBoss.
            instance.bossName.SetText(bossName);
        }
        public static void SetPower(int power)
        {
            // Setting the timer to 1 makes the new value flash red and fade back over 0.5 s. Graze
            // and score updates have no highlight.
            instance.powerTimer = 1;
            instance.powerText.SetText(power);
        }
        public static void SetGraze(int graze)
        {
            instance.grazeText.SetText(graze);
        }
        public static void SetLives(int lives)
        {
            instance.livesTimer = 1;
            instance.livesText.SetText(lives);
        }
        public static void SetScore(long score)
        {
            // Passes a custom numeric pattern to SetText. Under .NET formatting it groups
            // thousands and the final 0 keeps "0" for a zero score, so 1234567 becomes "1,234,567"
            // with the culture's separator.
            instance.scoreText.SetText("{0:###,###,###,##0}", score);
        }
        public static void SetHiScore(long score)
        {
            instance.hiScoreText.SetText("{0:###,###,###,##0}", score);
        }
	}
}
