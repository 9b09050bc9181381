/*
 * Runs the game loop as a single Game instance that keeps a stack of scenes, the last one on top.
 * Each Update advances the timer and input, then updates scenes from the top down. Only the
 * topmost loaded or active scene gets input, and only while the window is active. Lower scenes
 * learn when a non-popup scene above them blocks. Draw renders scenes bottom up between
 * Screen.BeginFrame and EndFrame, skipping hidden ones. AddScene and RemoveScene call Begin and
 * End and may be used during an update pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Rendering;
using System.Collections.ObjectModel;

namespace IxteTia.Escapement {
    public class Engine : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Singleton engine instance.
        /// </summary>
        public static Engine Instance { get; private set; }

        public static int SceneCount {
            get { return Engine.Instance.scenes.Count; }
        }

        public static ReadOnlyCollection<Scene> Scenes {
            get { return Engine.Instance.scenesAsReadOnly; }
        }

        public static Scene TopScene {
            get { return Engine.Instance.scenes.Count == 0 ? null : Engine.Instance.scenes[Engine.Instance.scenes.Count - 1]; }
        }

        public GraphicsDeviceManager Graphics { get; private set; }
        public Screen Screen { get; private set; }

        internal readonly List<Scene> scenes;
        private readonly List<Scene> scenesToUpdate;

        private ReadOnlyCollection<Scene> scenesAsReadOnly;
        
        /// <summary>
        /// Constructs the engine.
        /// </summary>
        /// <param name="width">Width of the window.</param>
        /// <param name="height">Height of the window.</param>
        /// <param name="windowTitle">Initial window title.</param>
        public Engine(int width, int height, string windowTitle) {
            // The static accessors read this; constructing a second Engine replaces it.
            Instance = this;

            Content.RootDirectory = "Content";
            Graphics = new GraphicsDeviceManager(this);

            Screen = new Screen(this, width, height);

            // Initialize Scenes
            scenes = new List<Scene>();
            scenesToUpdate = new List<Scene>();
            scenesAsReadOnly = scenes.AsReadOnly();
        }

        /// <summary>
        /// Initializes engine and components.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();

            InputManager.Initialize();
            Screen.Initialize();
            Batcher.Initialize(Graphics);
        }

        /// <summary>
        /// Updates engine logic and components.
        /// </summary>
        protected override void Update(GameTime gameTime) {
            // Update timer
            Timer.Update(gameTime);

            // Update game
            base.Update(gameTime);

            // Update input manager
            InputManager.Update(gameTime);

            // Update scenes
            scenesToUpdate.Clear();
            // Updating a snapshot means scenes added during the pass wait until next frame, while
            // RemoveScene also drops a removed scene from the snapshot.
            foreach(Scene scene in scenes)
                scenesToUpdate.Add(scene);

            // isGameAsleep starts true for an inactive window and becomes true once the first
            // loaded or active scene from the top takes input. isSceneBlocking turns on below the
            // first such non-popup scene. E.g. with a popup over a level, the popup handles input
            // and the level updates asleep but unblocked.
            bool isGameAsleep = !IsActive;
            bool isSceneBlocking = false;

            while (scenesToUpdate.Count > 0) {
                Scene scene = scenesToUpdate[scenesToUpdate.Count - 1];
                scenesToUpdate.RemoveAt(scenesToUpdate.Count - 1);

                scene.Update(gameTime, isGameAsleep, isSceneBlocking);

                if (scene.SceneState == SceneState.Loaded || scene.SceneState == SceneState.Active) {
                    if (!isGameAsleep) {
                        scene.HandleInput();
                        isGameAsleep = true;
                    }

                    if (!scene.IsPopup)
                        isSceneBlocking = true;
                }
            }
        }

        /// <summary>
        /// Renders the scenes.
        /// </summary>
        protected override void Draw(GameTime gameTime) {
            base.Draw(gameTime);

            Screen.BeginFrame();
            // Index order draws the bottom scene first so later scenes paint over it.
            for (int i = 0; i < scenes.Count; ++i) {
                if (scenes[i].SceneState != SceneState.Hidden)
                    scenes[i].Draw();
            }

            Screen.EndFrame();
        }

        /// <summary>
        /// Begin runs before the scene is listed, so the scene becomes TopScene only afterwards.
        /// </summary>
        public static Scene AddScene(Scene scene, PlayerIndex? playerIndex = null) {
            scene.PlayerIndex = playerIndex;
            scene.Begin();
            Instance.scenes.Add(scene);
            return scene;
        }

        public static void RemoveScene(Scene scene) {
            scene.End();
            Instance.scenes.Remove(scene);
            Instance.scenesToUpdate.Remove(scene); 
        }

        internal static RenderTarget2D CreateRenderTarget(BackBufferFormat backBufferFormat) {
            switch (backBufferFormat) {
                // Sizes use integer division, e.g. a 1280 by 720 screen gives 640 by 360 for Half
                // and 320 by 180 for Quarter.
                case BackBufferFormat.Full: return new RenderTarget2D(Engine.Instance.GraphicsDevice, Engine.Instance.Screen.ScreenWidth, Engine.Instance.Screen.ScreenHeight);
                case BackBufferFormat.Half: return new RenderTarget2D(Engine.Instance.GraphicsDevice, Engine.Instance.Screen.ScreenWidth / 2, Engine.Instance.Screen.ScreenHeight / 2);
                case BackBufferFormat.Quarter: return new RenderTarget2D(Engine.Instance.GraphicsDevice, Engine.Instance.Screen.ScreenWidth / 4, Engine.Instance.Screen.ScreenHeight / 4);
                default: throw new ArgumentException("Invalid back buffer format");
            }
        }
    }
}
