// Stands in for the game's room server: players in one city together. A room is made with a code
// and joined by it; an unknown code, a code already taken, a full room or another version of the
// game is refused. It listens on 127.0.0.1 only. Each player keeps one connection: the first line
// knocks ("CREATE code version name" or "JOIN code version name", the name in base64) and is
// answered "OK number" or "NO reason"; after that each line a player sends ("AT x y z", "FIRE ...",
// "HIT ...") is passed to the others in the room with the sender's number after its first word
// ("AT number x y z"), and a player who goes is told to them as "GONE number". A room ends when its
// last player goes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Swing.Stubs
{
    /// <summary>The room server: rooms by code, each with its players.</summary>
    public sealed class RoomServer : IDisposable
    {
        sealed class Room
        {
            public string code, version;
            public int next = 1;
            public readonly List<Player> players = new List<Player>();
        }

        sealed class Player
        {
            public int number;
            public Room room;
            public StreamWriter writer;
        }

        readonly TcpListener _listener;
        readonly int _most;
        readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
        readonly object _lock = new object();

        /// <summary>A server on port (0: any free one) whose rooms hold at most most players.</summary>
        public RoomServer(int port, int most)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _most = most;
        }

        /// <summary>The port it listens on.</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>How many rooms are open now.</summary>
        public int Rooms { get { lock (_lock) return _rooms.Count; } }

        /// <summary>Starts answering, on threads of its own.</summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "rooms" }.Start();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; } catch (InvalidOperationException) { return; }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "room player" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            Player me = null;
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true })
            {
                try
                {
                    string[] knock = (reader.ReadLine() ?? "").Split(' ');
                    string refused;
                    lock (_lock) refused = Knock(knock, writer, out me);
                    writer.WriteLine(refused ?? "OK " + me.number);
                    if (refused != null) return;
                    Console.WriteLine("[rooms] player " + me.number + " in room " + me.room.code);
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        int sp = line.IndexOf(' ');
                        if (sp > 0) Tell(me, line.Substring(0, sp) + " " + me.number + line.Substring(sp));
                    }
                }
                catch (IOException) { }
                finally
                {
                    if (me != null) Go(me);
                }
            }
        }

        /// <summary>Lets a player in, or says why not.</summary>
        string Knock(string[] w, StreamWriter writer, out Player me)
        {
            me = null;
            if (w.Length < 3 || w[1].Length == 0) return "NO other";
            bool create = w[0] == "CREATE";
            if (!create && w[0] != "JOIN") return "NO other";
            _rooms.TryGetValue(w[1], out Room room);
            if (create)
            {
                if (room != null) return "NO taken";
                room = _rooms[w[1]] = new Room { code = w[1], version = w[2] };
            }
            else if (room == null) return "NO noroom";
            else if (room.version != w[2]) return "NO version";
            else if (room.players.Count >= _most) return "NO full";
            me = new Player { number = room.next++, room = room, writer = writer };
            room.players.Add(me);
            return null;
        }

        void Go(Player me)
        {
            lock (_lock)
            {
                me.room.players.Remove(me);
                if (me.room.players.Count == 0) _rooms.Remove(me.room.code);
            }
            Tell(me, "GONE " + me.number);
            Console.WriteLine("[rooms] player " + me.number + " left room " + me.room.code);
        }

        void Tell(Player from, string line)
        {
            Player[] others;
            lock (_lock) others = from.room.players.ToArray();
            foreach (var p in others)
                if (p != from)
                    try { lock (p.writer) p.writer.WriteLine(line); } catch (IOException) { } catch (ObjectDisposedException) { }
        }

        /// <summary>Stops listening.</summary>
        public void Dispose() => _listener.Stop();

        static int Main(string[] args)
        {
            int port = 7452, most = 4;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                else if (args[i] == "--most") most = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                else { Console.Error.WriteLine("usage: SwingRoomServer [--port N] [--most N]"); return 2; }
            }
            var server = new RoomServer(port, most);
            server.Start();
            Console.WriteLine("[rooms] listening on 127.0.0.1:" + server.Port + ", " + most + " players a room");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
