namespace Swing.UnityPort
{
    /// <summary>
    /// His SWING account on the sign-in service: signing up, in and out, and the scores it keeps.
    /// </summary>
    public static class SwingOnline
    {
        /// <summary>Where the account stands with the service.</summary>
        public enum State { Offline, Connecting, SignedOut, Working, SignedIn }

        /// <summary>Where the account stands now.</summary>
        public static State Status { get; private set; } = State.Offline;
        /// <summary>True while he is signed in.</summary>
        public static bool SignedIn => Status == State.SignedIn;
        /// <summary>His account name; empty while signed out.</summary>
        public static string Name { get; private set; } = "";
        /// <summary>The login ID the service gave him; empty until it has.</summary>
        public static string LoginId { get; private set; } = "";
        /// <summary>What went wrong last, for the account page; empty while nothing has.</summary>
        public static string Error { get; private set; } = "";
        /// <summary>True once he said no to signing in, so he isn't asked again.</summary>
        public static bool Declined;

        /// <summary>Forgets the last error.</summary>
        public static void ClearError() { Error = ""; }

        /// <summary>Signs in with a login ID and password.</summary>
        public static void SignIn(string user, string pass) => throw new System.NotImplementedException("gap");

        /// <summary>Makes an account with a name and password, and signs in.</summary>
        public static void SignUp(string user, string pass) => throw new System.NotImplementedException("gap");

        /// <summary>Signs out.</summary>
        public static void SignOut() => throw new System.NotImplementedException("gap");

        /// <summary>Sends a score to a board, when he is signed in.</summary>
        public static void Submit(string board, float score)
        {
            if (!SignedIn) return;
            throw new System.NotImplementedException("gap");
        }
    }
}
