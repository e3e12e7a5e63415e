// Stands in for the SWING sign-in service, which is outside the game: it keeps the accounts signed
// up (in a file, so they outlast a run), refuses a wrong password and keeps the scores sent to its
// boards. It listens on 127.0.0.1 only. One request a connection: a line of words, where names,
// passwords and messages go in base64; the reply is one line, "OK ..." or "NO message".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Swing.Stubs
{
    /// <summary>The sign-in service: accounts (login IDs id_1, id_2, ...), sessions and score boards.</summary>
    public sealed class SignInServer : IDisposable
    {
        readonly string _folder;
        readonly TcpListener _listener;
        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();   // token to login ID
        readonly object _lock = new object();
        Thread _thread;

        /// <summary>A service that keeps its accounts in folder and listens on port (0: any free one).</summary>
        public SignInServer(string folder, int port)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port it listens on.</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        string Accounts => Path.Combine(_folder, "accounts.txt");
        string Scores => Path.Combine(_folder, "scores.txt");

        /// <summary>Starts answering, on a thread of its own.</summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "sign-in" };
            _thread.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); } catch (SocketException) { return; } catch (ObjectDisposedException) { return; } catch (InvalidOperationException) { return; }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" })
                {
                    try
                    {
                        string line = reader.ReadLine();
                        if (line == null) continue;
                        string reply;
                        lock (_lock) reply = Answer(line.Split(' '));
                        writer.WriteLine(reply);
                        writer.Flush();
                    }
                    catch (IOException) { }
                }
            }
        }

        static string Text(string b64) => Encoding.UTF8.GetString(Convert.FromBase64String(b64));
        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        static string No(string why) => "NO " + B64(why);

        /// <summary>The reply to one request.</summary>
        string Answer(string[] w)
        {
            try
            {
                switch (w[0])
                {
                    case "HELLO":
                        return "OK";
                    case "SIGNUP":
                    {
                        string name = Text(w[1]).Trim(), pass = Text(w[2]);
                        if (name.Length == 0) return No("Type a name.");
                        if (pass.Length < 8 || !pass.Any(char.IsUpper) || !pass.Any(char.IsDigit) || pass.All(char.IsLetterOrDigit))
                            return No("The password needs 8 or more characters, with a capital, a number and a symbol.");
                        var lines = File.Exists(Accounts) ? File.ReadAllLines(Accounts) : new string[0];
                        string id = "id_" + (lines.Length + 1).ToString(CultureInfo.InvariantCulture);
                        string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(12));
                        File.AppendAllText(Accounts, id + "\t" + B64(name) + "\t" + salt + "\t" + Hash(salt, pass) + "\n");
                        Console.WriteLine("[sign-in] signed up " + id);
                        return "OK " + id + " " + Session(id);
                    }
                    case "SIGNIN":
                    {
                        string id = w[1].Trim(), pass = Text(w[2]);
                        var row = (File.Exists(Accounts) ? File.ReadAllLines(Accounts) : new string[0])
                            .Select(l => l.Split('\t')).FirstOrDefault(p => p.Length == 4 && p[0] == id);
                        if (row == null || row[3] != Hash(row[2], pass))
                            return No("That login ID and password don't match.");
                        Console.WriteLine("[sign-in] signed in " + id);
                        return "OK " + row[1] + " " + Session(id);
                    }
                    case "SCORE":
                    {
                        if (!_sessions.TryGetValue(w[1], out string id)) return No("Sign in again.");
                        float score = float.Parse(w[3], CultureInfo.InvariantCulture);
                        File.AppendAllText(Scores, Text(w[2]) + "\t" + id + "\t" + score.ToString("R", CultureInfo.InvariantCulture) + "\n");
                        return "OK";
                    }
                    default:
                        return No("Unknown request.");
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                return No("Bad request.");
            }
        }

        string Session(string id)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _sessions[token] = id;
            return token;
        }

        static string Hash(string salt, string pass)
            => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + pass)));

        /// <summary>Stops listening.</summary>
        public void Dispose() => _listener.Stop();

        static int Main(string[] args)
        {
            int port = 7451;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SwingSignIn");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                else if (args[i] == "--data") folder = args[i + 1];
                else { Console.Error.WriteLine("usage: SwingSignIn [--port N] [--data FOLDER]"); return 2; }
            }
            var server = new SignInServer(folder, port);
            server.Start();
            Console.WriteLine("[sign-in] listening on 127.0.0.1:" + server.Port + ", accounts in " + folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
