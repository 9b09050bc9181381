/*
 * Runs the in-game scene. The constructor creates the named world, bullet, hit-view and tutorial
 * layers, and adds the shared powerup and HUD layers among them. Begin builds two cameras and then
 * starts the game session: a main camera whose compositor chain holds world-layer passes and bloom
 * passes, and a HUD camera. Each frame, Update advances the HUD and session only while the scene
 * is active and not leaving, and moves a fade value that Draw turns into the main compositor's
 * tint. End closes the session.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Rendering;
namespace IxteTia.Aeternum
{
    /// <summary>
    /// The scene in which the game itself takes place.
    /// </summary>
    internal class GameplayScene : Scene
    {
        /// <summary>
        /// Kept from construction until Begin, which hands it to Session.StartNewSession.
        /// </summary>
        private GameStartDescription gameStartDescription;

        #region Attributes

        /// <summary>
        /// Each layer gets a name here, and the compositors built in Begin list layers by these
        /// same strings, so renaming a layer means updating the matching LayerNames entry.
        /// </summary>
        public readonly ComponentLayer BackgroundLayer; // Background
        public readonly ComponentLayer OverlayLayer; // Overlay
        public readonly ComponentLayer SpriteLayer; // Sprites, Enemies
        public readonly BulletLayer BulletLayer; // Bullets
        public readonly ComponentLayer HitviewLayer; // HitView
        public readonly ComponentLayer TutorialLayer; // Tutorial check guide

        /// <summary>
        /// Created disabled in the constructor and placed in the main compositor chain after the
        /// Background pass and before the sprite pass.
        /// </summary>
        public TransitionComposite BossBgComposite;

        /// <summary>
        /// Second camera, at the same position as the main camera, with its own compositor that
        /// lists only the HUD and tutorial layers.
        /// </summary>
        public Camera HudCamera;

        #endregion

        #region Fields

        /// <summary>
        /// Current fade level, clamped to 0..1 in Update; Draw maps 0 to a black tint and 1 to
        /// white. Because it starts at 0, the scene is drawn fully black until FadeIn is called.
        /// </summary>
        private float fadeAmount = 0f;

        /// <summary>
        /// Change per unit of Elapsed, so a full fade from 0 to 1 takes 1 / 0.75 ≈ 1.33 units.
        /// </summary>
        private float fadeSpeed = 0.75f;

        /// <summary>
        /// +1 fades in and -1 fades out; the initial 0 holds fadeAmount still.
        /// </summary>
        private float fadeDirection;

        #endregion

        #region Constructors

        public GameplayScene(GameStartDescription gameStartDescription)
        {
            this.gameStartDescription = gameStartDescription;

            TransitionOnTime = System.TimeSpan.FromSeconds(2); 
            TransitionOffTime = System.TimeSpan.FromSeconds(1);

            AddLayer(BackgroundLayer = new ComponentLayer("Background", 20));
            AddLayer(OverlayLayer = new ComponentLayer("Overlay", 10));
            AddLayer(SpriteLayer = new ComponentLayer("Sprites", 200, DepthComparer.Instance));
            AddLayer(PowerupManager.Instance);
            AddLayer(BulletLayer = new BulletLayer("Bullets"));
            AddLayer(HitviewLayer = new ComponentLayer("Hitview", 2 ));
            BossBgComposite = new TransitionComposite { IsEnabled = false };
            AddLayer(HudLayer.Instance);
            AddLayer(TutorialLayer = new ComponentLayer("Tutorial", 10));
        }

        #endregion

        #region Scene overrides

        public override void Begin()
        {
            this.MainLayer = SpriteLayer;

            this.MainCamera = new Camera() { Position = Global.PixelsToMeters(640, 360) };
            // The outer composite nests three children: a composite holding the world-layer
            // passes, a composite with a bright pass (threshold 0.75) and a Gaussian blur, and a
            // Bloom pass with its intensity and saturation settings.
            this.MainCamera.Compositor = new Composite
            {
                UseBackbuffer = true,
                Compositors = new System.Collections.Generic.List<Compositor>
                {
                    new Composite
                    {
                        IsVisible = false,
                        UseBackbuffer = true,
                        SetBackbuffer = true,
                        Compositors = new System.Collections.Generic.List<Compositor>
                        {
                            new LayerCompositor
                            {
                                // The world passes are listed as Overlay, then Background cleared
                                // to black, then the boss backdrop, then Sprites, Powerups,
                                // Bullets and Hitview over a transparent clear.
                                IsVisible = false, 
                                SetBackbuffer = true, 
                                UseBackbuffer = true, 
                                ClearColor=Color.Transparent,
                                LayerNames = new System.Collections.Generic.List<string> { "Overlay" }
                            },
                            new LayerCompositor { 
                                UseBackbuffer = true,
                                ClearColor = Color.Black,
                                LayerNames = new System.Collections.Generic.List<string> { "Background" }
                            },
                            BossBgComposite,
                            new LayerCompositor 
                            {
                                UseBackbuffer = false, 
                                ClearColor = Color.Transparent, 
                                LayerNames = new System.Collections.Generic.List<string>
                                {
                                    "Sprites",
                                    "Powerups",
                                    "Bullets",
                                    "Hitview"
                                }
                            }
                        },
                    },
                    new Composite
                    {
                        IsVisible = false,
                        Compositors = new System.Collections.Generic.List<Compositor>
                        {
                            new BrightPass 
                            { 
                                IsVisible = false, 
                                Threshold = 0.75f
                            },
                            new GaussianBlur { IsVisible = false },
                        }
                    }, 
                    new Bloom
                    {
                        BloomIntensity = 1.6f,
                        BloomSaturation = 1.0f,
                        BaseSaturation = 1.05f,
                        BaseIntensity = 1.05f
                    }
                }
            };

            AddCamera(MainCamera);

            // HUD Camera & Layer
            HudCamera = new Camera
            { 
                Position = Global.PixelsToMeters(640, 360), 
                Compositor = new LayerCompositor 
                { 
                    UseBackbuffer = true, 
                    ClearColor = Color.Transparent,
                    LayerNames = new System.Collections.Generic.List<string> { "Hud", "Tutorial" }
                }, 
            };

            AddCamera(HudCamera);

            // The session starts only after both cameras exist; End makes the matching call that
            // closes it.
            Session.StartNewSession(gameStartDescription, this);
            Engine.Instance.ResetElapsedTime();
        }

        public override void End()
        {
            base.End();

            Session.EndSession();
        }

        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered("Menu", PlayerIndex.Value))
            {
                Engine.AddScene(new PauseScene(), PlayerIndex.Value);
            }

            // Also pauses when this player's gamepad had been connected but its current state
            // reports it disconnected.
            if (InputManager.GamePadWasConnected[(int)PlayerIndex.Value])
            {
                if (!InputManager.CurrentGamePadStates[(int)PlayerIndex.Value].IsConnected)
                {
                    Engine.AddScene(new PauseScene(), PlayerIndex.Value);
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            // coveredByOtherScene is replaced with false, so the base update never sees this scene
            // as covered.
            base.Update(gameTime, otherSceneHasFocus, false);

            if (IsActive && SceneState != SceneState.TransitionOff) // not while leaving: the session ends when the scene is removed
            {
                HudLayer.Update();
                Session.Update();
            }

            // Example: with fadeDirection 1 and Elapsed 0.5, each update adds 0.375, so starting
            // from 0 the value reaches 1 on the third update (1.125, clamped).
            this.fadeAmount += fadeDirection * fadeSpeed * this.Elapsed;
            if (fadeAmount < 0f) { fadeAmount = 0f; }
            if (fadeAmount > 1f) { fadeAmount = 1f; }
        }

        public override void Draw()
        {
            // A fadeAmount of 0.5 gives a mid-grey tint halfway between black and white.
            MainCamera.Compositor.DrawColor = Color.Lerp(Color.Black, Color.White, fadeAmount);

            base.Draw();
        }

        #endregion

        #region Methods

        public void FadeIn()
        {
            this.fadeDirection = 1f;
        }

        public void FadeOut()
        {
            this.fadeDirection = -1f;
        }

        /// <summary>
        /// Snaps to black and keeps the direction at fade-out, so Update holds the value at 0 until
        /// FadeIn is called.
        /// </summary>
        public void SetFade()
        {
            this.fadeAmount = 0f;
            this.fadeDirection = -1f;
        }

        #endregion
    }
}
