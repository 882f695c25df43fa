// Stand-in for the game's server and the social sign-in service (Facebook, Twitter), written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Client.Common;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;

namespace GameServer {
    /// <summary>
    /// An account kept by the server.
    /// </summary>
    sealed class Account {
        [JsonName ("l")]
        public string Login;

        [JsonName ("pw")]
        public string Password;

        [JsonName ("n")]
        public string Name;

        [JsonName ("p")]
        public PlayerProfile Profile;
    }

    /// <summary>
    /// One game connection.
    /// </summary>
    sealed class Session {
        public StreamWriter Writer;

        public Account Account;

        /// <summary>
        /// Bumped by every join and leave of the matcher; a match is pushed only for the current one.
        /// </summary>
        public int MatchTicket;

        public void Send (NetworkMessage msg) {
            lock (Writer) {
                Writer.WriteLine (JsonSerialization.Serialize (msg));
            }
        }
    }

    /// <summary>
    /// Game server run in-process: HTTP on 127.0.0.1:httpPort (entry point, temporary accounts,
    /// sign-in pages), game connections on a free port (NetworkMessage JSON lines).
    /// </summary>
    public sealed partial class Server {
        readonly string _dataFolder;

        readonly int _httpPort;

        /// <summary>
        /// Guards every account.
        /// </summary>
        readonly object _lock = new object ();

        readonly ParametersManager _params = new ParametersManager ();

        readonly List<TcpClient> _connections = new List<TcpClient> ();

        Dictionary<string, Account> _accounts;

        TcpListener _http;

        TcpListener _game;

        /// <summary>
        /// Server keeping its accounts in dataFolder/accounts.json.
        /// </summary>
        public Server (string dataFolder, int httpPort = 5000) {
            _dataFolder = dataFolder;
            _httpPort = httpPort;
        }

        string AccountsPath {
            get { return Path.Combine (_dataFolder, "accounts.json"); }
        }

        /// <summary>
        /// Loads the accounts and starts listening.
        /// </summary>
        public void Start () {
            Directory.CreateDirectory (_dataFolder);
            _accounts = File.Exists (AccountsPath)
                ? JsonSerialization.Deserialize<Dictionary<string, Account>> (File.ReadAllText (AccountsPath))
                : new Dictionary<string, Account> ();
            _game = new TcpListener (IPAddress.Loopback, 0);
            _game.Start ();
            _http = new TcpListener (IPAddress.Loopback, _httpPort);
            _http.Start ();
            StartThread (() => AcceptLoop (_game, ServeGame));
            StartThread (() => AcceptLoop (_http, ServeHttp));
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop () {
            _http.Stop ();
            _game.Stop ();
            DropConnections ();
        }

        /// <summary>
        /// Cuts every game connection.
        /// </summary>
        public void DropConnections () {
            lock (_connections) {
                foreach (var client in _connections) {
                    client.Close ();
                }
                _connections.Clear ();
            }
        }

        static void StartThread (ThreadStart work) {
            new Thread (work) { IsBackground = true }.Start ();
        }

        static void AcceptLoop (TcpListener listener, Action<TcpClient> serve) {
            try {
                while (true) {
                    var client = listener.AcceptTcpClient ();
                    StartThread (() => serve (client));
                }
            } catch (Exception) {
                // listener stopped.
            }
        }

        void Save () {
            File.WriteAllText (AccountsPath, JsonSerialization.Serialize (_accounts));
        }

        Account NewAccount (string login, string name) {
            var account = new Account {
                Login = login,
                Password = Guid.NewGuid ().ToString ("N"),
                Name = name,
                Profile = new PlayerProfile { Ship = new ShipConfig (), Money = 100, Gems = 5, Achievements = new int[8] }
            };
            _accounts[login] = account;
            Save ();
            return account;
        }

        /// <summary>
        /// Account credentials as the client reads them: Sender = login, Payload = password, Target = name.
        /// </summary>
        static string Credentials (Account account) {
            return JsonSerialization.Serialize (new NetworkMessage { Sender = account.Login, Payload = account.Password, Target = account.Name });
        }

        /// <summary>
        /// The one account of a social network, made on first sign-in.
        /// </summary>
        Account SocialAccount (string network) {
            foreach (var account in _accounts.Values) {
                if (account.Login.StartsWith (network + "-")) {
                    return account;
                }
            }
            return NewAccount (network + "-1", char.ToUpperInvariant (network[0]) + network.Substring (1) + " Captain");
        }

        void ServeHttp (TcpClient client) {
            using (client) {
                try {
                    var stream = client.GetStream ();
                    var reader = new StreamReader (stream, Encoding.ASCII);
                    var target = reader.ReadLine ().Split (' ')[1];
                    string host = null;
                    var length = 0;
                    string line;
                    while (!string.IsNullOrEmpty (line = reader.ReadLine ())) {
                        var colon = line.IndexOf (':');
                        var name = colon > 0 ? line.Substring (0, colon).Trim ().ToLowerInvariant () : "";
                        if (name == "host") {
                            host = line.Substring (colon + 1).Trim ();
                        } else if (name == "content-length") {
                            length = int.Parse (line.Substring (colon + 1).Trim ());
                        }
                    }
                    reader.ReadBlock (new char[length], 0, length);
                    if (target.StartsWith ("http://")) {
                        var uri = new Uri (target);
                        host = uri.Authority;
                        target = uri.AbsolutePath;
                    }
                    var path = target.Split ('?')[0];
                    string status = "200 OK", type = "text/plain", body = "", location = null;
                    var social = Regex.Match (path, "^/socials/(facebook|twitter)(/valid)?$");
                    if (path == "/entry") {
                        body = "127.0.0.1:" + ((IPEndPoint) _game.LocalEndpoint).Port;
                    } else if (path == "/accounts/temp") {
                        type = "application/json";
                        lock (_lock) {
                            body = Credentials (NewAccount ("guest-" + Guid.NewGuid ().ToString ("N").Substring (0, 8), "Sailor " + Random.Shared.Next (1000, 10000)));
                        }
                    } else if (social.Success && !social.Groups[2].Success) {
                        status = "302 Found";
                        location = "http://" + host + path + "/valid";
                    } else if (social.Success) {
                        type = "text/html";
                        lock (_lock) {
                            body = "<html><body>\n" + Credentials (SocialAccount (social.Groups[1].Value)) + "\n</body></html>";
                        }
                    } else {
                        status = "404 Not Found";
                    }
                    var bytes = Encoding.UTF8.GetBytes (body);
                    var head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "; charset=utf-8\r\nContent-Length: " + bytes.Length +
                        "\r\nConnection: close\r\n" + (location != null ? "Location: " + location + "\r\n" : "") + "\r\n";
                    stream.Write (Encoding.ASCII.GetBytes (head));
                    stream.Write (bytes);
                } catch (Exception) {
                    // broken request.
                }
            }
        }

        void ServeGame (TcpClient client) {
            lock (_connections) {
                _connections.Add (client);
            }
            var session = new Session ();
            try {
                var encoding = new UTF8Encoding (false);
                session.Writer = new StreamWriter (client.GetStream (), encoding) { AutoFlush = true, NewLine = "\n" };
                var reader = new StreamReader (client.GetStream (), encoding);
                string line;
                while ((line = reader.ReadLine ()) != null) {
                    var request = JsonSerialization.Deserialize<NetworkMessage> (line);
                    var answer = new NetworkMessage { ID = request.ID, Target = request.Target };
                    lock (_lock) {
                        try {
                            Handle (session, request, answer);
                        } catch (Exception) {
                            answer.Error = "network.unknown-error";
                        }
                    }
                    session.Send (answer);
                }
            } catch (Exception) {
                // connection closed.
            }
            lock (_lock) {
                session.MatchTicket++;
            }
            lock (_connections) {
                _connections.Remove (client);
            }
            client.Close ();
        }
    }
}
