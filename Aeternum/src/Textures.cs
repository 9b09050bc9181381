namespace IxteTia.Aeternum
{
    /// <summary>
    /// Asset names of the textures the interface scenes load by name (DialogueScene, MainMenuBackgroundScene)
    /// </summary>
    static class Textures
    {
        /// <summary>
        /// Paths are relative to the content root and use backslash separators. Renaming an asset
        /// means changing the constant here.
        /// </summary>
        public static class Hud
        {
            public const string Titles = "Textures\\Hud\\titles";
            public const string Vignette = "Textures\\Hud\\vignette";
        }

        public static class Menu
        {
            public const string MainMenuBg = "Textures\\Menu\\mainmenu-bg";
            public const string Overlay = "Textures\\Menu\\overlay";
        }

        public static class Backgrounds
        {
            public const string CompassRose = "Textures\\Backgrounds\\compass-rose";
        }
    }
}
