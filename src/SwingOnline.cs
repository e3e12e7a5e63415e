using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His SWING account on the sign-in service: signing up, in and out, and the scores it keeps.
    /// The service is reached at the address under ServerKey (host:port); each request is one line
    /// and is answered off the main thread, so the state reads Connecting or Working meanwhile.
    /// </summary>
    public static class SwingOnline
    {
        /// <summary>Where the account stands with the service.</summary>
        public enum State { Offline, Connecting, SignedOut, Working, SignedIn }

        /// <summary>The PlayerPrefs key of the service's address, host:port.</summary>
        public const string ServerKey = "swing.online.server";
        const string DefaultServer = "localhost:7451";
        const int WaitMs = 5000;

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

        // The session the service gave at sign-in, for the scores.
        static string _token = "";

        /// <summary>Forgets the last error.</summary>
        public static void ClearError() { Error = ""; }

        /// <summary>A new run starts offline and signed out: clears the statics when the domain is not
        /// reloaded between play sessions, so the last session's account is not still up.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh()
        {
            Status = State.Offline;
            Name = "";
            LoginId = "";
            Error = "";
            Declined = false;
            _token = "";
        }

        /// <summary>Reaches for the service once at the start: signed out when it answers, offline when not.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Connect()
        {
            Status = State.Connecting;
            Request("HELLO", reply => Status = State.SignedOut, why => Status = State.SignedOut, State.Offline);
        }

        /// <summary>Signs in with a login ID and password.</summary>
        public static void SignIn(string user, string pass)
        {
            if (Status == State.Working || SignedIn) return;
            string id = (user ?? "").Trim();
            if (id.Length == 0 || id.Contains(" ")) { Error = "Type your login ID, like id_1."; return; }
            Status = State.Working;
            Error = "";
            Request("SIGNIN " + id + " " + B64(pass ?? ""), reply =>
            {
                Name = Text(reply[1]);
                LoginId = "";
                _token = reply[2];
                Status = State.SignedIn;
                Debug.Log("[SWING] online · signed in as " + Name);
            }, Refused, State.SignedOut);
        }

        /// <summary>Makes an account with a name and password, and signs in.</summary>
        public static void SignUp(string user, string pass)
        {
            if (Status == State.Working || SignedIn) return;
            string name = (user ?? "").Trim();
            Status = State.Working;
            Error = "";
            Request("SIGNUP " + B64(name) + " " + B64(pass ?? ""), reply =>
            {
                Name = name;
                LoginId = reply[1];
                _token = reply[2];
                Status = State.SignedIn;
                Debug.Log("[SWING] online · signed up as " + Name + ", login ID " + LoginId);
            }, Refused, State.SignedOut);
        }

        /// <summary>Signs out.</summary>
        public static void SignOut()
        {
            if (!SignedIn) return;
            Name = "";
            LoginId = "";
            _token = "";
            Error = "";
            Status = State.SignedOut;
            Debug.Log("[SWING] online · signed out");
        }

        /// <summary>Sends a score to a board, when he is signed in.</summary>
        public static void Submit(string board, float score)
        {
            if (!SignedIn) return;
            Request("SCORE " + _token + " " + B64(board ?? "") + " " + score.ToString("R", CultureInfo.InvariantCulture),
                reply => { }, why => Debug.Log("[SWING] online · score for " + board + " not kept: " + why), State.SignedIn);
        }

        /// <summary>A refusal from the service: the form stays open, with why.</summary>
        static void Refused(string why)
        {
            Error = why;
            Status = State.SignedOut;
        }

        /// <summary>
        /// Sends line to the service and hands its reply's words to ok, or its reason to no. When
        /// it can't be reached the state goes to unreached (the page then offers to play offline).
        /// </summary>
        static void Request(string line, Action<string[]> ok, Action<string> no, State unreached)
        {
            string address = PlayerPrefs.GetString(ServerKey, DefaultServer);
            Task.Run(() =>
            {
                string reply;
                try { reply = Send(address, line); }
                catch (Exception e) when (e is SocketException || e is IOException || e is TimeoutException || e is FormatException || e is AggregateException)
                {
                    Debug.Log("[SWING] online · the sign-in service can't be reached at " + address);
                    if (Status == State.Working) Error = "The SWING servers can't be reached.";
                    Status = unreached;
                    return;
                }
                string[] words = (reply ?? "").Split(' ');
                if (words[0] == "OK") ok(words);
                else no(words.Length > 1 ? Text(words[1]) : "The service said no.");
            });
        }

        static string Send(string address, string line)
        {
            int colon = address.LastIndexOf(':');
            if (colon <= 0) throw new FormatException("no port in " + address);
            using (var client = new TcpClient())
            {
                if (!client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture)).Wait(WaitMs))
                    throw new TimeoutException();
                client.ReceiveTimeout = WaitMs;
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                    return reader.ReadLine();
                }
            }
        }

        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        static string Text(string b64) => Encoding.UTF8.GetString(Convert.FromBase64String(b64));
    }
}
