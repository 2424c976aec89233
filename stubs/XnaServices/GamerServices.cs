// Stands in for Microsoft.Xna.Framework.GamerServices of XNA 4.0, which MonoGame lacks. There is no
// online service here: profiles are local and offline, and the game always runs as a trial.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool signInRequested;

        /// <summary>
        /// Always true: nothing here can buy the full version.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Asks for one local, offline profile to sign in. GamerServicesComponent.Update signs it
        /// in and raises SignedInGamer.SignedIn, as the system guide did.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            signInRequested = true;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        internal static void CompleteSignIn()
        {
            if (!signInRequested)
                return;
            signInRequested = false;
            // The requesting pad is the first one not signed in that holds A or Start; with none,
            // the first pad not signed in.
            PlayerIndex? chosen = null;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (Gamer.SignedInGamers[i] != null)
                    continue;
                GamePadState state = GamePad.GetState(i);
                if (state.IsButtonDown(Buttons.A) || state.IsButtonDown(Buttons.Start))
                {
                    chosen = i;
                    break;
                }
                if (chosen == null)
                    chosen = i;
            }
            if (chosen != null)
                SignedInGamer.SignIn(chosen.Value);
        }
    }

    /// <summary>
    /// Pumps the guide: a requested sign-in completes on the next update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Guide.CompleteSignIn();
            base.Update(gameTime);
        }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; internal set; }

        public object Tag { get; set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        private readonly GamerPrivileges privileges = new GamerPrivileges();

        private SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Gamertag = "Player " + ((int)playerIndex + 1);
        }

        public PlayerIndex PlayerIndex { get; private set; }

        /// <summary>
        /// Always false: profiles here are offline.
        /// </summary>
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        internal static void SignIn(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = new SignedInGamer(playerIndex);
            SignedInGamers.Add(gamer);
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    /// <summary>
    /// Answers as for an offline local profile.
    /// </summary>
    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(List<T> list)
            : base(list)
        {
        }
    }

    /// <summary>
    /// Signed-in gamers in pad order.
    /// </summary>
    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(List<SignedInGamer> list)
            : base(list)
        {
        }

        /// <summary>
        /// The gamer signed in on the pad, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }

        internal void Add(SignedInGamer gamer)
        {
            int i = 0;
            while (i < Count && this[i].PlayerIndex < gamer.PlayerIndex)
                i++;
            Items.Insert(i, gamer);
        }
    }

    public sealed class GamerProfile : IDisposable
    {
        // A blank 64x64 grey PNG stands in for every gamer picture.
        private static readonly byte[] blankPicture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAIAAAAlC+aJAAAAS0lEQVR42u3PMQ0AAAwDoEqv9ErYvQQckD4XAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAYHLAB8+AWnmfUycAAAAAElFTkSuQmCC");

        internal GamerProfile()
        {
        }

        public Stream GetGamerPicture()
        {
            return new MemoryStream(blankPicture, false);
        }

        public void Dispose()
        {
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerPrivilegeException : Exception
    {
    }
}
