// Stand-in for XNA's GamerServices (Xbox LIVE sign-in, Guide, marketplace):
// MonoGame has no GamerServices, so this keeps only what the game calls.
// - One gamer is signed in on PlayerIndex.One (the keyboard's player). The
//   gamer is signed in to LIVE and may purchase content, so the game's save
//   and buy paths run.
// - Billing answers "unpaid": Guide.IsTrialMode is true. SimulateTrialMode is
//   only remembered and changes nothing, no start option, setting, environment
//   variable or file changes it either; only a test's call to
//   Guide.SetPaidForTest does.
// - The Guide is never visible and ShowMarketplace opens nothing and buys
//   nothing.

using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    // An ordinary game component that does nothing.
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        private static readonly List<SignedInGamer> s_signed_in_gamers =
            new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One) };

        internal Gamer()
        {
        }

        public static List<SignedInGamer> SignedInGamers
        {
            get
            {
                return s_signed_in_gamers;
            }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        private readonly PlayerIndex m_player_index;
        private readonly GamerPrivileges m_privileges;

        internal SignedInGamer(PlayerIndex player_index)
        {
            m_player_index = player_index;
            m_privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex
        {
            get
            {
                return m_player_index;
            }
        }

        public bool IsSignedInToLive
        {
            get
            {
                return true;
            }
        }

        public GamerPrivileges Privileges
        {
            get
            {
                return m_privileges;
            }
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            get
            {
                return true;
            }
        }
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public static class Guide
    {
        private static bool s_paid = false;
        private static bool s_simulate_trial_mode = false;

        // True until a test marks the game paid; nothing else changes it.
        public static bool IsTrialMode
        {
            get
            {
                return !s_paid;
            }
        }

        // Remembered only: setting it (Game1 sets it to false) never makes the
        // game paid.
        public static bool SimulateTrialMode
        {
            get
            {
                return s_simulate_trial_mode;
            }
            set
            {
                s_simulate_trial_mode = value;
            }
        }

        // No Guide screen ever opens.
        public static bool IsVisible
        {
            get
            {
                return false;
            }
        }

        // Opens nothing and buys nothing: the game stays a trial.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        // Only tests call this, to check the paid paths. No code in the
        // program calls it.
        public static void SetPaidForTest(bool paid)
        {
            s_paid = paid;
        }
    }
}
