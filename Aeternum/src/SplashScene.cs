/*
 * Title splash scene that animates a press-start sprite and waits for any player to press. That
 * player's index becomes the scene's controlling player, and event handlers are registered for
 * storage and options. Selecting a device loads options and scores. Either the options load or a
 * declined device reselect prompt adds the main menu and exits this scene. The handlers
 * unsubscribe themselves once they have acted.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using EasyStorage;

using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class SplashScene : Scene
    {
        private Sprite pressStartText;

        public SplashScene()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);

            pressStartText = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Hud\titles"), new Vector2(128f, 56f))
            {
                Color = Color.Transparent,
                SourceRectangle = new Rectangle(0, 448, 256, 64),
            };
        }

        public override void Begin()
        {
            base.Begin();

            MainLayer.Add(pressStartText);
        }

        public override void HandleInput()
        {
            PlayerIndex playerIndex;
            if (InputManager.PollForControllingPlayer(out playerIndex))
            {
                Prompt(playerIndex);
            }
        }

        private void Prompt(PlayerIndex index)
        {
            PlayerIndex = index;

            AeternumGame.SetStorage(index);
            // Handlers are attached here and detached by the callbacks below rather than by this
            // scene ending.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(AeternumGame.OnGamerSignOut);

            Options.OnLoad += new EventHandler<EventArgs>(OnLoadOptions);

            AeternumGame.SaveDevice.DeviceSelected += new EventHandler<EventArgs>(OnDeviceSelected);
            AeternumGame.SaveDevice.DeviceReselectPromptClosed += new EventHandler<SaveDevicePromptEventArgs>(OnDeviceReselectPromptClosed);
        }

        private void OnLoadOptions(object sender, EventArgs e)
        {
            Engine.AddScene(new MainMenu(), PlayerIndex);
            ExitScene();

            Options.OnLoad -= OnLoadOptions;
        }

        private void OnDeviceSelected(object sender, EventArgs e)
        {
            // The main menu is added by the OnLoadOptions handler, not here.
            Options.Load();
            ScoreManager.Load();

            AeternumGame.SaveDevice.DeviceSelected -= OnDeviceSelected;
            AeternumGame.SaveDevice.DeviceReselectPromptClosed -= OnDeviceReselectPromptClosed;
        }

        private void OnDeviceReselectPromptClosed(object sender, SaveDevicePromptEventArgs e)
        {
            // When the player declines to pick a device again, the game goes straight on to the
            // main menu.
            if (!e.ShowDeviceSelector)
            {
                Engine.AddScene(new MainMenu(), PlayerIndex);
                ExitScene();

                AeternumGame.SaveDevice.DeviceReselectPromptClosed -= OnDeviceReselectPromptClosed;
            }
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene);

            // t is 0 while TransitionPosition is 0 and reaches 1 at 0.5. blinkT is 1 at 0 and
            // falls to 0 at 0.5. At a TransitionPosition of 0.25, both are 0.5.
            var t = MathHelper.Clamp(TransitionPosition * 2f, 0f, 1f);

            var blinkT = MathHelper.Clamp((1f - TransitionPosition - 0.5f) / 0.5f, 0f, 1f);

            pressStartText.Scale = Vector2.Lerp(new Vector2(0.6f, 1.5f), Vector2.One, Easing.Transform(Ease.BounceInOut, blinkT));
            // The sine of milliseconds times 0.005 cycles about every 1.26 seconds, shifting
            // between the two menu colors. Multiplying by 1 - t fades the text out as t rises.
            pressStartText.Color = Color.Lerp(Fonts.MenuColor, Fonts.MenuSelectedColor, (float)(Math.Sin(gameTime.TotalGameTime.TotalMilliseconds * 0.005))) * (1f - t);
            // The vertical position is 2.5 plus the bounced t times 1.5.
            pressStartText.Position = new Vector2(0f, 2.5f + Easing.Transform(Ease.BounceOut, t) * 1.5f);
        }
    }
}
