// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices, written for this game: only what the game
// calls. Signing in makes a local gamer named after this machine's user and the pad number; the game
// stays in trial mode (unpaid).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Difficulty of the computer player.
    /// </summary>
    public enum GameDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    /// <summary>
    /// Added to the game's components as XNA required; it has no work of its own.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    /// <summary>
    /// Thrown when no signed-in gamer can take part in a session.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() : base("No signed-in gamer may take part in this session.")
        {
        }
    }

    /// <summary>
    /// What a gamer may do: every gamer here may play online.
    /// </summary>
    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return true; }
        }
    }

    /// <summary>
    /// A gamer's profile; its picture is a blank placeholder.
    /// </summary>
    public sealed class GamerProfile
    {
        /// <summary>
        /// A 1x1 grey PNG image.
        /// </summary>
        private static readonly byte[] picture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg==");

        public Stream GetGamerPicture()
        {
            return new MemoryStream(picture, false);
        }
    }

    /// <summary>
    /// A gamer known to the sign-in service.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();
        private readonly GamerProfile profile = new GamerProfile();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The gamers signed in on this machine, in the order they signed in.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }

        /// <summary>
        /// Free for the game's own use.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Completes at once: the callback runs before this returns, on the caller's thread.
        /// </summary>
        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            TaskCompletionSource<GamerProfile> source = new TaskCompletionSource<GamerProfile>(asyncState);
            source.SetResult(profile);
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return ((Task<GamerProfile>)result).Result;
        }

        public GamerProfile GetProfile()
        {
            return profile;
        }
    }

    /// <summary>
    /// A gamer signed in on one of this machine's pads, signed in to the online service.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        private readonly GamerPrivileges privileges = new GamerPrivileges();

        public static event EventHandler<SignedInEventArgs> SignedIn;

        /// <summary>
        /// Never raised: nothing signs a gamer out.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex playerIndex, string gamertag) : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        public bool IsGuest
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            EventHandler<SignedInEventArgs> handler = SignedIn;
            if (handler != null)
                handler(null, new SignedInEventArgs(gamer));
        }
    }

    /// <summary>
    /// The signed-in gamers; indexing by pad gives null when none is signed in there.
    /// </summary>
    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection() : base(new List<SignedInGamer>())
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return this.FirstOrDefault(gamer => gamer.PlayerIndex == index); }
        }

        internal void Add(SignedInGamer gamer)
        {
            Items.Add(gamer);
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// The system's overlay. It never shows: sign-in happens at once, and there is no store.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// Whether the game counts as unpaid. True; only a test sets it false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>
        /// The game's purchase check: true while <see cref="SimulateTrialMode"/> is.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in the pad that asked: the connected pad without a gamer whose button is down, else
        /// the first connected pad without a gamer, else pad One when nobody is signed in yet.
        /// Raises <see cref="SignedInGamer.SignedIn"/> before returning.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            PlayerIndex? pressed = null;
            PlayerIndex? free = null;
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] != null)
                    continue;
                GamePadState state = GamePad.GetState(index);
                if (!state.IsConnected)
                    continue;
                if (pressed == null && (state.Buttons != new GamePadButtons() || state.DPad != new GamePadDPad()))
                    pressed = index;
                if (free == null)
                    free = index;
            }
            PlayerIndex? chosen = pressed ?? free;
            if (chosen == null && Gamer.SignedInGamers.Count == 0)
                chosen = PlayerIndex.One;
            if (chosen == null)
                return;

            SignedInGamer gamer = new SignedInGamer(chosen.Value, MachineGamertag(chosen.Value));
            Gamer.SignedInGamers.Add(gamer);
            SignedInGamer.RaiseSignedIn(gamer);
        }

        /// <summary>
        /// Returns without a purchase.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// The user's name in ASCII letters and digits (at most 12, "Player" if none) followed by
        /// the pad number, e.g. "alice1": the same on every run.
        /// </summary>
        private static string MachineGamertag(PlayerIndex index)
        {
            string name = new string(Environment.UserName.Where(c => c < 128 && char.IsLetterOrDigit(c)).Take(12).ToArray());
            if (name.Length == 0)
                name = "Player";
            return name + ((int)index + 1);
        }
    }
}
