// Stand-in for XNA 4.0's Guide and GamerServicesComponent (Microsoft.Xna.Framework.GamerServices), which MonoGame lacks.
// Sign-in and billing services are not rebuilt: the local profile signs in here, and the game always answers unpaid.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // Only a test's own call may set this (visible to Aeternum.Tests alone).
        internal static bool Purchased { get; set; }

        public static bool IsTrialMode => !Purchased;

        // Simulated trial changes nothing: the stand-in is in trial anyway.
        public static bool SimulateTrialMode { set { } }

        public static void ShowSignIn(int paneCount, bool onlineOnly) => SignedInGamer.SignIn();

        // No store to open.
        public static void ShowMarketplace(PlayerIndex player) { }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
