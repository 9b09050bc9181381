/*
 * Transitional scene that asks every existing scene to exit, then waits until it is the only scene
 * left and is active. At that point it removes itself and adds the queued scenes under its own
 * player index. Load is the entry point. Draw sets the flag that the next Update acts on, and End
 * forces a garbage collection. When loading is flagged slow, a loading sprite is shown while the
 * old scenes leave.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class LoadingScene : Scene
    {
        private bool loadingIsSlow;
        private bool otherScenesAreGone;
        private Scene[] scenesToLoad;
        private Sprite loadingText;

        private LoadingScene(bool loadingIsSlow, Scene[] scenesToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.scenesToLoad = scenesToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Scenes are asked to exit rather than removed at once, so they can play their transition
        /// off while this scene waits for them.
        /// </summary>
        public static void Load(PlayerIndex? controllingPlayer, bool loadingIsSlow, params Scene[] scenesToLoad)
        {
            foreach (Scene scene in Engine.Scenes)
            {
                scene.ExitScene();
            }

            LoadingScene loadingScreen = new LoadingScene(loadingIsSlow, scenesToLoad);
            Engine.AddScene(loadingScreen, controllingPlayer);
        }

        public override void Begin()
        {
            base.Begin();

            MainCamera.Compositor.ClearColor = Color.Transparent;

            if (loadingIsSlow)
            {
                loadingText = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Hud\titles"))
                {
                    Position = Global.PixelsToMeters(600, 320),
                    SourceRectangle = new Rectangle(320, 69, 192, 55),
                    Origin = new Vector2(192, 55)
                };

                MainLayer.Add(loadingText);
            }
        }

        public override void End()
        {
            base.End();

            GC.Collect();
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene);

            // Fades the clear color from black to transparent as TransitionPosition goes from 0 to
            // 1. At 0.25 the clear color is black at 75% strength.
            MainCamera.Compositor.ClearColor = Color.Black * (1f - TransitionPosition);

            if (otherScenesAreGone)
            {
                Engine.RemoveScene(this);

                foreach (Scene scene in scenesToLoad)
                {
                    // Null entries in the params array are skipped.
                    if (scene != null)
                    {
                        Engine.AddScene(scene, PlayerIndex);
                    }
                }
            }
        }

        public override void Draw()
        {
            // Loading starts only when this scene is fully active and is the only scene left.
            // Because the check is in Draw, the switch happens on the Update after a frame has
            // been drawn.
            if (SceneState == SceneState.Active && Engine.SceneCount == 1)
            {
                otherScenesAreGone = true;
            }

            base.Draw();
        }
    }
}
