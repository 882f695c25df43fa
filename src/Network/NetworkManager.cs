using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.Serialization;

namespace LeopotamGroup.Network {
    /// <summary>
    /// Client of the game server. HTTP gives the entry point and temporary accounts, one TCP
    /// connection carries NetworkMessage JSON, one message a line. Callbacks and events are raised
    /// on the main thread, from Update.
    /// </summary>
    sealed class NetworkManager : UnitySingleton<NetworkManager> {
        /// <summary>
        /// Answer of a request: err is null on success, else a localization key.
        /// </summary>
        public delegate void OnResultHandler (string err, string data);

        /// <summary>
        /// Address of the web service.
        /// </summary>
        const string ServerUrl = "http://pg.example:5000";

        const string NoConnectionError = "network.no-connection";

        const string MatchedTarget = "matched";

        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds (10) };

        /// <summary>
        /// Raised with the reason when an established connection is closed.
        /// </summary>
        public event Action<string> OnConnectionClosed;

        /// <summary>
        /// Raised with the whole NetworkMessage JSON when the server found an enemy.
        /// </summary>
        public event Action<string> OnClientMatched;

        /// <summary>
        /// Is logged in on the game server.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Work queued by background threads for the main thread.
        /// </summary>
        readonly ConcurrentQueue<Action> _mainThreadQueue = new ConcurrentQueue<Action> ();

        /// <summary>
        /// Callbacks of requests waiting for their answers, by request ID. Main thread only.
        /// </summary>
        readonly Dictionary<int, OnResultHandler> _pending = new Dictionary<int, OnResultHandler> ();

        TcpClient _client;

        StreamWriter _writer;

        int _lastID;

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        protected override void OnDestruct () {
            CloseConnection ();
        }

        void Update () {
            Action action;
            while (_mainThreadQueue.TryDequeue (out action)) {
                action ();
            }
        }

        /// <summary>
        /// Gets the address "host:port" of the game server.
        /// </summary>
        /// <param name="url">Web service address.</param>
        /// <param name="cb">Callback.</param>
        public void GetEntryPoint (string url, OnResultHandler cb) {
            HttpRequest (HttpMethod.Get, url + "/entry", cb);
        }

        /// <summary>
        /// Creates a temporary account, answers NetworkMessage JSON: Sender = login,
        /// Payload = password, Target = display name.
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void CreateTempAccount (OnResultHandler cb) {
            HttpRequest (HttpMethod.Post, ServerUrl + "/accounts/temp", cb);
        }

        /// <summary>
        /// Connects to the game server and logs in.
        /// </summary>
        /// <param name="address">Address "host:port".</param>
        /// <param name="login">Login.</param>
        /// <param name="password">Password.</param>
        /// <param name="cb">Callback.</param>
        public void Connect (string address, string login, string password, OnResultHandler cb) {
            CloseConnection ();
            var client = new TcpClient ();
            _client = client;
            Task.Run (async () => {
                var isOk = true;
                try {
                    var sep = address.LastIndexOf (':');
                    await client.ConnectAsync (address.Substring (0, sep), int.Parse (address.Substring (sep + 1)));
                } catch (Exception) {
                    isOk = false;
                }
                _mainThreadQueue.Enqueue (() => OnConnected (client, isOk, login, password, cb));
            });
        }

        /// <summary>
        /// Closes the connection and raises OnConnectionClosed.
        /// </summary>
        /// <param name="reason">Reason for the listeners.</param>
        public void Disconnect (string reason) {
            if (_client != null) {
                CloseConnection ();
                if (OnConnectionClosed != null) {
                    OnConnectionClosed (reason);
                }
            }
        }

        /// <summary>
        /// Gets the profile JSON.
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void GetProfile (OnResultHandler cb) {
            Send ("get-profile", null, cb);
        }

        /// <summary>
        /// Gets the server time: milliseconds since 1970.
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void GetServerTime (OnResultHandler cb) {
            Send ("get-server-time", null, cb);
        }

        /// <summary>
        /// Fits hull, sail and cannon (-1 keeps the fitted one), answers the profile.
        /// </summary>
        /// <param name="ship">Ship config.</param>
        /// <param name="cb">Callback.</param>
        public void SetShipConfig (ShipConfig ship, OnResultHandler cb) {
            Send ("set-ship-config", JsonSerialization.Serialize (ship), cb);
        }

        /// <summary>
        /// Buys an item, answers the profile.
        /// </summary>
        /// <param name="type">Item type.</param>
        /// <param name="id">Item ID.</param>
        /// <param name="currency">Currency to pay with.</param>
        /// <param name="cb">Callback.</param>
        public void PurchaseItem (PurchaseItemType type, int id, PurchaseCurrencyType currency, OnResultHandler cb) {
            Send ("purchase-item", JsonSerialization.Serialize (new[] { (int) type, id, (int) currency }), cb);
        }

        /// <summary>
        /// Adds gems bought in the store, answers the profile.
        /// </summary>
        /// <param name="amount">Amount of gems.</param>
        /// <param name="cb">Callback.</param>
        public void PurchaseGems (int amount, OnResultHandler cb) {
            Send ("purchase-gems", amount.ToString (), cb);
        }

        /// <summary>
        /// Starts rum boosters bought in the store, answers the profile.
        /// </summary>
        /// <param name="rum2x">Start 2x rum.</param>
        /// <param name="rum4x">Start 4x rum.</param>
        /// <param name="cb">Callback.</param>
        public void PurchaseRums (bool rum2x, bool rum4x, OnResultHandler cb) {
            Send ("purchase-rums", JsonSerialization.Serialize (new[] { rum2x, rum4x }), cb);
        }

        /// <summary>
        /// Moves the progress of a temporary account into the current one.
        /// </summary>
        /// <param name="login">Login of temporary account.</param>
        /// <param name="password">Password of temporary account.</param>
        /// <param name="cb">Callback.</param>
        public void MergeAccount (string login, string password, OnResultHandler cb) {
            Send ("merge-account", JsonSerialization.Serialize (new[] { login, password }), cb);
        }

        /// <summary>
        /// Marks the tutorial passed.
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void SetTutorialPassed (OnResultHandler cb) {
            Send ("set-tutorial-passed", null, cb);
        }

        /// <summary>
        /// Gets the leaderboard: JSON string array, four strings a record (place, name, exp, score).
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void GetLeaderboard (OnResultHandler cb) {
            Send ("get-leaderboard", null, cb);
        }

        /// <summary>
        /// Takes the daily barrel, answers the profile.
        /// </summary>
        /// <param name="cb">Callback.</param>
        public void GetBarrelReward (OnResultHandler cb) {
            Send ("get-barrel-reward", null, cb);
        }

        /// <summary>
        /// Takes the reward of an achievement, answers the profile.
        /// </summary>
        /// <param name="id">Achievement ID.</param>
        /// <param name="cb">Callback.</param>
        public void GetAchievementReward (int id, OnResultHandler cb) {
            Send ("get-achievement-reward", id.ToString (), cb);
        }

        /// <summary>
        /// Reports the battle result, answers the reward "[exp,money]".
        /// </summary>
        /// <param name="isLost">Is player lost.</param>
        /// <param name="healthPercent">Health left, in percents.</param>
        /// <param name="cb">Callback.</param>
        public void EndBattle (bool isLost, int healthPercent, OnResultHandler cb) {
            Send ("end-battle", JsonSerialization.Serialize (new[] { isLost ? 1 : 0, healthPercent }), cb);
        }

        /// <summary>
        /// Starts looking for an enemy; OnClientMatched is raised when found.
        /// </summary>
        public void JoinToMatcher () {
            Send ("join-matcher", null, null);
        }

        /// <summary>
        /// Stops looking for an enemy.
        /// </summary>
        public void LeaveMatcher () {
            Send ("leave-matcher", null, null);
        }

        /// <summary>
        /// Spends the fitted powerup.
        /// </summary>
        public void UsePowerup () {
            Send ("use-powerup", null, null);
        }

        void HttpRequest (HttpMethod method, string url, OnResultHandler cb) {
            Task.Run (async () => {
                string err = null;
                string data = null;
                try {
                    using (var answer = await Http.SendAsync (new HttpRequestMessage (method, url))) {
                        data = await answer.Content.ReadAsStringAsync ();
                        if (!answer.IsSuccessStatusCode) {
                            err = "network.unknown-error";
                            data = null;
                        }
                    }
                } catch (TaskCanceledException) {
                    err = "network.timeout";
                } catch (Exception) {
                    err = NoConnectionError;
                }
                Post (cb, err, data);
            });
        }

        /// <summary>
        /// Queues the callback for the main thread.
        /// </summary>
        void Post (OnResultHandler cb, string err, string data) {
            if (cb != null) {
                _mainThreadQueue.Enqueue (() => cb (err, data));
            }
        }

        void OnConnected (TcpClient client, bool isOk, string login, string password, OnResultHandler cb) {
            if (client != _client || !isOk) {
                if (client == _client) {
                    CloseConnection ();
                }
                Post (cb, NoConnectionError, null);
                return;
            }
            _writer = new StreamWriter (client.GetStream (), new UTF8Encoding (false)) { AutoFlush = true, NewLine = "\n" };
            new Thread (() => ReadLoop (client)) { IsBackground = true }.Start ();
            Send ("login", JsonSerialization.Serialize (new[] { login, password }), (err, data) => {
                if (err != null) {
                    CloseConnection ();
                } else {
                    IsConnected = true;
                }
                if (cb != null) {
                    cb (err, data);
                }
            });
        }

        /// <summary>
        /// Background thread: queues every received line, then the loss of the connection.
        /// </summary>
        void ReadLoop (TcpClient client) {
            try {
                var reader = new StreamReader (client.GetStream (), new UTF8Encoding (false));
                string line;
                while ((line = reader.ReadLine ()) != null) {
                    var text = line;
                    _mainThreadQueue.Enqueue (() => OnReceived (client, text));
                }
            } catch (Exception) {
                // connection closed.
            }
            _mainThreadQueue.Enqueue (() => OnLost (client));
        }

        void OnReceived (TcpClient client, string line) {
            if (client != _client) {
                return;
            }
            NetworkMessage msg;
            try {
                msg = JsonSerialization.Deserialize<NetworkMessage> (line);
            } catch {
                return;
            }
            if (msg.Target == MatchedTarget) {
                if (OnClientMatched != null) {
                    OnClientMatched (line);
                }
                return;
            }
            OnResultHandler cb;
            if (msg.ID.HasValue && _pending.TryGetValue (msg.ID.Value, out cb)) {
                _pending.Remove (msg.ID.Value);
                if (cb != null) {
                    cb (msg.IsError ? msg.Error : null, msg.Payload);
                }
            }
        }

        void OnLost (TcpClient client) {
            if (client == _client) {
                var wasConnected = IsConnected;
                CloseConnection ();
                if (wasConnected && OnConnectionClosed != null) {
                    OnConnectionClosed (NoConnectionError);
                }
            }
        }

        /// <summary>
        /// Closes the connection silently, failing the requests that wait for answers.
        /// </summary>
        void CloseConnection () {
            if (_client == null) {
                return;
            }
            _client.Close ();
            _client = null;
            _writer = null;
            IsConnected = false;
            foreach (var cb in _pending.Values) {
                Post (cb, NoConnectionError, null);
            }
            _pending.Clear ();
        }

        /// <summary>
        /// Sends a request; the answer comes to cb.
        /// </summary>
        /// <param name="command">Command name.</param>
        /// <param name="payload">Argument JSON.</param>
        /// <param name="cb">Callback, may be null.</param>
        void Send (string command, string payload, OnResultHandler cb) {
            if (_writer == null || (!IsConnected && command != "login")) {
                Post (cb, NoConnectionError, null);
                return;
            }
            var id = ++_lastID;
            _pending[id] = cb;
            try {
                _writer.WriteLine (JsonSerialization.Serialize (new NetworkMessage { ID = id, Target = command, Payload = payload }));
            } catch (Exception) {
                var client = _client;
                _mainThreadQueue.Enqueue (() => OnLost (client));
            }
        }
    }
}
