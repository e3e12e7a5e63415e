using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The room: other players in one city with him, through the game's room server. It knocks on
    /// a room's door, lets him in, keeps the other players in step and leaves. The server is
    /// reached at the address under ServerKey (host:port) on one connection kept open while he is
    /// in the room; it is read off the main thread and its news is taken in on Update.
    /// </summary>
    public sealed class SwingNet : MonoBehaviour
    {
        /// <summary>Another player in the room, as last heard.</summary>
        public sealed class Peer
        {
            /// <summary>Where he is now, in source units.</summary>
            public Vector3 cur;
        }

        /// <summary>The live room, or null when there is none.</summary>
        public static SwingNet Instance { get; private set; }

        /// <summary>The other players in the room, by their number.</summary>
        public readonly Dictionary<int, Peer> Peers = new Dictionary<int, Peer>();

        /// <summary>True while the room runs.</summary>
        public static bool On => Instance != null && Instance.isActiveAndEnabled;
        /// <summary>True while he is in a room.</summary>
        public static bool InRoom { get; private set; }
        /// <summary>True once the room has let him in after a knock.</summary>
        public static bool Inside { get; private set; }
        /// <summary>Why the door didn't open ("full", "gone", ...), empty while nothing is wrong.</summary>
        public static string DoorProblem { get; private set; } = "";
        /// <summary>True while this machine follows another's city (a guest), so it runs no crimes
        /// or police of its own.</summary>
        public static bool Following { get; private set; }
        /// <summary>True while the gunman being aimed is shooting at another player rather than at him.</summary>
        public static bool TargetIsPeer { get; private set; }
        /// <summary>True while the players in a room can hurt each other.</summary>
        public static bool HurtEachOther = true;

        /// <summary>The name he goes by in rooms; empty until he types one. Kept between runs.</summary>
        public static string PlayerName
        {
            get => PlayerPrefs.GetString(NameKey, "");
            set { PlayerPrefs.SetString(NameKey, value ?? ""); PlayerPrefs.Save(); }
        }

        /// <summary>The PlayerPrefs key of the room server's address, host:port.</summary>
        public const string ServerKey = "swing.net.server";
        const string DefaultServer = "localhost:7452";
        const string NameKey = "swing.net.name";
        // How often his place goes to the room, seconds.
        const float SendEvery = 0.2f;

        TcpClient _client;
        StreamWriter _writer;
        Thread _reader;
        readonly ConcurrentQueue<string> _news = new ConcurrentQueue<string>();
        volatile bool _dropped, _left;
        bool _created;
        int _number;
        float _sendT;

        /// <summary>A typed room code in its one form: letters and digits only, in capitals.</summary>
        public static string NormalRoom(string typed)
        {
            if (string.IsNullOrEmpty(typed)) return "";
            var sb = new System.Text.StringBuilder(typed.Length);
            foreach (char ch in typed)
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToUpperInvariant(ch));
            return sb.ToString();
        }

        /// <summary>Knocks on the door of room code, making it when create is set.</summary>
        public static void Knock(string code, bool create)
        {
            Leave();
            var go = new GameObject("~SwingNet");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<SwingNet>();
            Instance._created = create;
            string name = Convert.ToBase64String(Encoding.UTF8.GetBytes(SwingOnline.SignedIn ? SwingOnline.Name : PlayerName));
            string knock = (create ? "CREATE " : "JOIN ") + NormalRoom(code) + " " + Version + " " + name;
            string address = PlayerPrefs.GetString(ServerKey, DefaultServer);
            var me = Instance;
            me._reader = new Thread(() => me.Talk(address, knock)) { IsBackground = true, Name = "room" };
            me._reader.Start();
            Debug.Log("[SWING] room · " + (create ? "making" : "knocking on") + " room " + NormalRoom(code) + " at " + address);
        }

        /// <summary>Tells the room he is in and playing.</summary>
        public static void Entered()
        {
            if (Instance == null || !Inside) return;
            InRoom = true;
            // A guest follows the city of the one who made the room.
            Following = !Instance._created;
            Debug.Log("[SWING] room · in, as player " + Instance._number + (Following ? ", a guest" : ", the host"));
        }

        /// <summary>The game's version: only the same version shares a room.</summary>
        static string Version => typeof(SwingNet).Assembly.GetName().Version.ToString();

        /// <summary>On its own thread: connects, knocks, then hands each line the room sends to Update.</summary>
        void Talk(string address, string knock)
        {
            try
            {
                int colon = address.LastIndexOf(':');
                var client = new TcpClient();
                client.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture));
                _client = client;
                // Dropped while still connecting: the room never hears of him.
                if (_left) { client.Close(); return; }
                var stream = client.GetStream();
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                _writer.WriteLine(knock);
                var reader = new StreamReader(stream, Encoding.UTF8);
                for (string line; (line = reader.ReadLine()) != null;) _news.Enqueue(line);
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException || e is FormatException || e is ArgumentException)
            {
                if (_client == null) _news.Enqueue("NO net");
            }
            _dropped = true;
        }

        void Update()
        {
            while (_news.TryDequeue(out string line))
            {
                string[] w = line.Split(' ');
                if (w[0] == "OK" && !Inside)
                {
                    _number = int.Parse(w[1], CultureInfo.InvariantCulture);
                    Inside = true;
                }
                else if (w[0] == "NO" && !Inside) DoorProblem = w.Length > 1 && w[1].Length > 0 ? w[1] : "other";
                else if (w[0] == "AT" && w.Length == 5 && int.TryParse(w[1], out int n))
                {
                    if (!Peers.TryGetValue(n, out Peer p)) Peers[n] = p = new Peer();
                    p.cur = new Vector3(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture),
                        float.Parse(w[4], CultureInfo.InvariantCulture));
                }
                else if (w[0] == "GONE" && int.TryParse(w[1], out int gone)) Peers.Remove(gone);
                else if (w[0] == "FIRE" && w.Length == 8 && SwingBullets.Instance != null)
                {
                    var f = new float[6];
                    for (int i = 0; i < 6; i++) f[i] = float.Parse(w[2 + i], CultureInfo.InvariantCulture);
                    SwingBullets.Instance.FireGhost(null, new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5]));
                }
                // A round the host answered struck this player.
                else if (w[0] == "HIT" && w.Length == 4 && w[2] == _number.ToString(CultureInfo.InvariantCulture) && SwingPlayerDamage.Instance != null)
                    SwingPlayerDamage.Instance.Round(w[3] == "rifle");
            }

            if (_dropped && _news.IsEmpty && Inside)
            {
                Debug.Log("[SWING] room · the room server closed the room");
                Leave();
                return;
            }

            if (!InRoom || _writer == null) return;
            _sendT -= Time.unscaledDeltaTime;
            var motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (_sendT > 0f || !motor) return;
            _sendT = SendEvery;
            Vector3 at = motor.transform.position * SwingPlayerMotor.SourceUnitsPerMetre;
            Send(string.Format(CultureInfo.InvariantCulture, "AT {0:R} {1:R} {2:R}", at.x, at.y, at.z));
        }

        void OnDestroy()
        {
            _left = true;
            _client?.Close();
            if (Instance == this) Instance = null;
        }

        /// <summary>Leaves the room, or drops the knock; nothing happens when he is in none.</summary>
        public static void Leave()
        {
            if (!InRoom && !Inside && Instance == null) { DoorProblem = ""; return; }
            if (InRoom) Debug.Log("[SWING] room · left");
            InRoom = Inside = Following = TargetIsPeer = false;
            DoorProblem = "";
            var it = Instance;
            Instance = null;
            if (it == null) return;
            // Closing the connection tells the room he went; the reading thread ends with it.
            it._left = true;
            it._client?.Close();
            it.Peers.Clear();
            Destroy(it.gameObject);
        }

        /// <summary>Tells the room a gunman o fired from origin along dir. Only the host's city has
        /// gunmen; the guests draw the round as a ghost (SwingBullets.FireGhost).</summary>
        public static void ManFired(SwingOpponent o, Vector3 origin, Vector3 dir)
        {
            if (!InRoom) return;
            if (Following) return;
            Instance.Send(string.Format(CultureInfo.InvariantCulture, "FIRE {0:R} {1:R} {2:R} {3:R} {4:R} {5:R}",
                origin.x, origin.y, origin.z, dir.x, dir.y, dir.z));
        }

        /// <summary>True when a gunman's round flying from a to b along dir struck another player
        /// (the host answers it). loud is a rifle's round; hole its size.</summary>
        public static bool ManRoundAlong(Vector3 a, Vector3 b, Vector3 dir, bool loud, float hole)
        {
            if (!InRoom) return false;
            if (Following) return false;
            foreach (var kv in Instance.Peers)
            {
                // His body as a ball round his middle, in metres.
                Vector3 body = kv.Value.cur / SwingPlayerMotor.SourceUnitsPerMetre + Vector3.up * 0.9f;
                Vector3 ab = b - a;
                float t = ab.sqrMagnitude > 1e-8f ? Mathf.Clamp01(Vector3.Dot(body - a, ab) / ab.sqrMagnitude) : 0f;
                if ((a + ab * t - body).sqrMagnitude > BodyRadius * BodyRadius) continue;
                Instance.Send("HIT " + kv.Key + (loud ? " rifle" : " gun"));
                return true;
            }
            return false;
        }

        /// <summary>How near a round must pass another player's middle to strike him, metres.</summary>
        const float BodyRadius = 0.9f;

        /// <summary>Sends a line to the room; a lost connection is found by the reading thread.</summary>
        void Send(string line)
        {
            if (_writer == null) return;
            try { lock (_writer) _writer.WriteLine(line); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { _dropped = true; }
        }
    }
}
