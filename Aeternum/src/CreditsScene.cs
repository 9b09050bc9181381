/*
 * Credits screen that shows a fixed block of centered text lines and closes when the player
 * triggers the menu cancel action. The constructor builds each Text as a component of one
 * transparent holder entity and keeps them in a list. Begin adds that list to the main layer. Draw
 * sets the holder's color from the transition position on every frame, so the whole block fades
 * with the scene's half-second transitions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Input;

namespace IxteTia.Aeternum
{
    class CreditsScene : Scene
    {
        #region Fields

        private Entity credits;
        private List<Text> texts;
        #endregion

        #region Constructor

        public CreditsScene()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Every credit line is added to this holder, whose color Draw animates, so the lines
            // fade together.
            Add(credits = new Entity { Color = Color.Transparent });

            texts = new List<Text>();

            // Vertical offsets are in pixels, converted to world units by Global.PixelsToMeters;
            // the lines stack downward from 50 pixels above the center.
            texts.Add(credits.Add(new Text(Fonts.MenuFont, "A game by")
            {
                Position = Global.PixelsToMeters(0, -50),
                HorizontalAlign = HorizontalAlign.Center
            }));
            texts.Add(credits.Add(new Text(Fonts.TitleFont, "Alex Sample, Sam Example & Robin Sample")
            {
                Position = Global.PixelsToMeters(0, 0),
                Scale = new Vector2(0.9f),
                HorizontalAlign = HorizontalAlign.Center
            }));
            texts.Add(credits.Add(new Text(Fonts.MenuFont, "Soundtrack available at")
            {
                Position = Global.PixelsToMeters(0, 90),
                HorizontalAlign = HorizontalAlign.Center
            }));
            texts.Add(credits.Add(new Text(Fonts.TitleFont, "soundtrack-composer.example")
            {
                Position = Global.PixelsToMeters(0, 130),
                Scale = new Vector2(0.9f),
                HorizontalAlign = HorizontalAlign.Center
            }));
            texts.Add(credits.Add(new Text(Fonts.TitleFont, "game-homepage.example")
            {
                Position = Global.PixelsToMeters(0, 260),
                Scale = new Vector2(1f),
                HorizontalAlign = HorizontalAlign.Center
            }));
        }

        #endregion


        #region Methods

        public override void Begin()
        {
            base.Begin();

            // The texts go onto the layer here, after base.Begin, not in the constructor.
            foreach (Text text in texts)
                MainLayer.Add(text);
        }

        public override void HandleInput()
        {
            // PlayerIndex is read with .Value, so it must be set before input is handled.
            if (InputManager.IsActionTriggered("MenuCancel", PlayerIndex.Value))
            {
                ExitScene();
            }
        }

        public override void Draw()
        {
            // A TransitionPosition of 1 gives transparent and 0 gives full white; halfway, the
            // alpha is the SineIn curve evaluated at 0.5.
            credits.Color = Color.White * Easing.Transform(Ease.SineIn, 1 - TransitionPosition);

            base.Draw();
        }

        #endregion
    }
}
