// Stand-in for XNA 4.0's gamer types (Microsoft.Xna.Framework.GamerServices), which MonoGame lacks:
// one local profile named after the operating system user, signed in on PlayerIndex.One from the start.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        /// <summary>
        /// The operating system user name is used here, where XNA gives the profile's gamertag.
        /// </summary>
        public string Gamertag { get; } = Environment.UserName;
    }

    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index] => index == PlayerIndex.One && SignedInGamer.IsSignedIn ? SignedInGamer.Local : null;
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Always true in this stub, whereas XNA reads this privilege from the signed-in profile.
        /// </summary>
        public bool AllowPurchaseContent => true;
    }

    public class SignedInGamer : Gamer
    {
        internal static readonly SignedInGamer Local = new SignedInGamer();
        internal static bool IsSignedIn = true;

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>
        /// Fixed at One in this stub, unlike XNA, which gives the controller the profile signed in
        /// on.
        /// </summary>
        public PlayerIndex PlayerIndex => PlayerIndex.One;
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        internal static void SignIn()
        {
            if (IsSignedIn) return;
            IsSignedIn = true;
            SignedIn?.Invoke(null, new SignedInEventArgs(Local));
        }

        // For tests: the local profile signs out.
        internal static void SignOut()
        {
            IsSignedIn = false;
            SignedOut?.Invoke(null, new SignedOutEventArgs(Local));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }
}
