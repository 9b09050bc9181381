/*
 * Holds the shared HUD textures, bitmap fonts and menu colours as statics. LoadContent fills the
 * texture and font fields from a ContentManager, and they stay null until it has run. The colours
 * are readonly and available at once.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Components;
using Microsoft.Xna.Framework;

namespace IxteTia.Aeternum
{
    static class Fonts
    {
        public static Texture2D ButtonTexture;
        public static Texture2D TextboxTexture;
        public static BitmapFont MenuFont;
        public static BitmapFont TitleFont;

        public static readonly Color WindowColor = new Color(85, 85, 105);
        public static readonly Color MenuColor = Color.LightBlue;
        public static readonly Color MenuSelectedColor = Color.DarkOrange;
        public static readonly Color MenuDisabledColor = Color.DarkRed;
        /// <summary>
        /// Mid grey at half alpha, built from float components in the 0 to 1 range.
        /// </summary>
        public static readonly Color MenuShadowColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public static void LoadContent(ContentManager content)
        {
            // Asset names are relative to the content root and use backslash separators.
            ButtonTexture = content.Load<Texture2D>("Textures\\Hud\\buttons");
            TextboxTexture = content.Load<Texture2D>("Textures\\Hud\\textbox");
            MenuFont = content.Load<BitmapFont>("Font\\orbitron");
            TitleFont = content.Load<BitmapFont>("Font\\knewave");
        }
    }
}
