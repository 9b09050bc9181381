/*
 * Shows a logo over a translucent white band and animates both each Update from the scene's
 * transition position. The scene owns a ContentManager, which it creates in Begin and unloads and
 * drops in End.
 */
namespace IxteTia.Aeternum
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using IxteTia.Escapement;
    using IxteTia.Escapement.Components;
    using IxteTia.Escapement.Utility;

    internal class LogoScene : Scene
    {
        ContentManager content;

        Entity logo;
        Sprite background;
        Sprite logoSprite;

        public LogoScene()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void Begin()
        {
            base.Begin();

            content = new ContentManager(Engine.Instance.Services, "Content");

            Add(logo = new Entity { Position = Global.PixelsToMeters(0, -180) });

            // The band starts with a Y scale of 0 and the logo starts transparent, so neither
            // shows until Update sets them.
            logo.Add(background = new Sprite(Screen.WhiteBox, new Vector2(1.0f, 0.75f)) { Color = Color.White * 0.5f, Scale = new Vector2(640.0f, 0.0f)});
            logo.Add(logoSprite = new Sprite(content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Textures\Menu\logo"), new Vector2(320.0f, 180.0f)) { Color = Color.Transparent });
            MainLayer.Add(background);
            MainLayer.Add(logoSprite);
        }

        public override void End()
        {
            base.End();

            content.Unload();
            content = null;
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            // The scene is passed on as covered only when the top scene is one of these five
            // types.
            base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene && (Engine.TopScene.GetType() == typeof(RecordsScene) || Engine.TopScene.GetType() == typeof(OptionsScene) || Engine.TopScene.GetType() == typeof(ButtonConfigScene) || Engine.TopScene.GetType() == typeof(FirstRunScene) || Engine.TopScene.GetType() == typeof(ExitConfirmScene)));
            // With t = 1 - TransitionPosition, the band's Y scale runs from 0 at t = 0 to 56 at t
            // = 1. Over the same range the logo fades in and grows from a 1.5 by 0.5 scale to
            // normal size.
            background.ScaleY = 56.0f * Easing.Transform(Ease.EaseInExpo, 1.0f - TransitionPosition);
            // Bobs the logo by up to 0.1 around its base height; one full swing takes about 6283
            // units of Timer.Total.
            logoSprite.Y = (float)Math.Sin(Timer.Total * 0.001) * 0.1f + Global.PixelsToMeters(32);
            logoSprite.Color = Color.White * Easing.Transform(Ease.InQuad, 1.0f - TransitionPosition);
            logoSprite.Scale = Vector2.Lerp(new Vector2(1.5f, 0.5f), Vector2.One, Easing.Transform(Ease.EaseInExpo, 1.0f - TransitionPosition));
        }
    }
}
