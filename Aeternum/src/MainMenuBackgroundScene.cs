/*
 * Draws the animated main-menu backdrop: a tiled background that scrolls and turns, a turning
 * compass rose, a multiplied blue overlay and a dark vignette. It starts the title music once the
 * scene first becomes active. The textures come from a ContentManager created in Begin and
 * unloaded in End, except the vignette, which is loaded from the game's global content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Aeternum
{
    class MainMenuBackgroundScene : Scene
    {
        private ContentManager content;

        private Entity background;
        private ScrollingSprite backgroundScroll;
        private Sprite overlay;
        private Sprite rose;
        private Sprite vignette;

        private bool isPlayingMusic = false;

        public MainMenuBackgroundScene()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }

        public override void Begin()
        {
            base.Begin();
            AudioManager.SetVal("MenuLowPass", 0.0f);

            // A separate ContentManager lets End unload these menu textures as a group while
            // leaving the global content alone.
            content = new ContentManager(Engine.Instance.Services, "Content");

            Add(background = new Entity());
            // LinearWrap sampling lets the 1500 by 1500 source rectangle repeat the texture, and
            // the centred origin makes the rotation below pivot on the middle of the background.
            background.Add(backgroundScroll = new ScrollingSprite(content.Load<Texture2D>(Textures.Menu.MainMenuBg)) { SamplerState = SamplerState.LinearWrap, ScrollRate = new Vector2(0.1f, 0.05f), SourceRectangle = new Rectangle(0, 0, 1500, 1500), Origin = new Vector2(750, 750) });
            background.Add(overlay = new Sprite(content.Load<Texture2D>(Textures.Menu.Overlay), new Vector2(640, 360)) { Color = Color.MidnightBlue * 0.9f, BlendState = BlendStates.Multiply });
            background.Add(rose = new Sprite(content.Load<Texture2D>(Textures.Backgrounds.CompassRose), new Vector2(256, 256)) { Position = Global.PixelsToMeters(260, -160), Scale = new Vector2(1.5f, 1.5f) });
            background.Add(vignette = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(Textures.Hud.Vignette), new Vector2(640, 360)) { Color = Color.Black * 0.85f });
 
            // Each interpolator ping-pongs a value from 0 to 1 into a full-turn rotation, so the
            // sprite turns one way and then back; the background's first argument is twenty times
            // the rose's.
            background.Add(new Interpolator(60.0f, InterpolatorMode.PingPong, i => rose.Rotation = i.Value * MathHelper.TwoPi));
            background.Add(new Interpolator(1200.0f, InterpolatorMode.PingPong, i => backgroundScroll.Rotation = i.Value * MathHelper.TwoPi));
 
            MainLayer.Add(backgroundScroll);
            MainLayer.Add(rose);
            MainLayer.Add(overlay);
            MainLayer.Add(vignette);

        }

        public override void End()
        {
            base.End();
            // Only textures loaded through this manager are released; the vignette's texture
            // belongs to global content.
            content.Unload();
            content = null;
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            base.Update(gameTime, false, false);

            // isPlayingMusic is never cleared, so the cue plays once per scene instance, on the
            // first Active frame rather than during the transition in.
            if (!isPlayingMusic && SceneState == SceneState.Active)
            {
                AudioManager.PlayCue("TitleScreen");
                isPlayingMusic = true;
            }
        }
    }
}
