// Stand-in for the game's server: the commands of a game connection, written for this project.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Common;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;

namespace GameServer {
    public sealed partial class Server {
        const string RequirementsError = "network.requirements-not-met";

        const long DayMs = 24L * 60 * 60 * 1000;

        const int BarrelMoney = 50;

        const int AchievementCount = 8;

        static readonly string[] BotNames = { "Red Hook", "Salty Meg", "One-Eyed Finn", "Captain Gullet", "Mad Morgana" };

        static long NowMs () {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
        }

        /// <summary>
        /// Does one request under the lock; the answer gets the profile on success unless the command answers something else.
        /// </summary>
        void Handle (Session session, NetworkMessage request, NetworkMessage answer) {
            if (request.Target == "login") {
                var credentials = JsonSerialization.Deserialize<string[]> (request.Payload);
                Account account;
                if (_accounts.TryGetValue (credentials[0], out account) && account.Password == credentials[1]) {
                    session.Account = account;
                    answer.Payload = account.Name;
                } else {
                    answer.Error = "network.invalid-credentials";
                }
                return;
            }
            if (session.Account == null) {
                answer.Error = "network.invalid-credentials";
                return;
            }
            var p = session.Account.Profile;
            switch (request.Target) {
                case "get-profile":
                    break;
                case "get-server-time":
                    answer.Payload = NowMs ().ToString ();
                    return;
                case "set-ship-config":
                    SetShip (p, JsonSerialization.Deserialize<ShipConfig> (request.Payload));
                    break;
                case "purchase-item":
                    answer.Error = Purchase (p, JsonSerialization.Deserialize<int[]> (request.Payload));
                    break;
                case "purchase-gems":
                    p.Gems += Math.Max (0, int.Parse (request.Payload));
                    break;
                case "purchase-rums":
                    var rums = JsonSerialization.Deserialize<bool[]> (request.Payload);
                    if (rums[0]) {
                        p.Rum2xEndTime = (NowMs () + _params.GetRum2xTime () * DayMs).ToString ();
                    }
                    if (rums[1]) {
                        p.Rum4xEndTime = (NowMs () + _params.GetRum4xTime () * DayMs).ToString ();
                    }
                    break;
                case "merge-account":
                    answer.Error = Merge (session.Account, JsonSerialization.Deserialize<string[]> (request.Payload));
                    break;
                case "set-tutorial-passed":
                    p.IsTutorialPassed = true;
                    break;
                case "get-leaderboard":
                    answer.Payload = Leaderboard (session.Account);
                    return;
                case "get-barrel-reward":
                    if (DateTimeOffset.FromUnixTimeMilliseconds (long.Parse (p.BarrelRewardTime)).UtcDateTime.Date == DateTime.UtcNow.Date) {
                        answer.Error = "network.not-available";
                    } else {
                        p.Money += BarrelMoney;
                        p.BarrelRewardTime = NowMs ().ToString ();
                    }
                    break;
                case "get-achievement-reward":
                    answer.Error = ClaimAchievement (p, int.Parse (request.Payload));
                    break;
                case "join-matcher":
                    StartMatch (session);
                    return;
                case "leave-matcher":
                    session.MatchTicket++;
                    return;
                case "end-battle":
                    answer.Payload = EndBattle (p, JsonSerialization.Deserialize<int[]> (request.Payload));
                    Save ();
                    return;
                case "use-powerup":
                    p.Ship.Powerup = 0;
                    break;
                default:
                    answer.Error = "network.unknown-error";
                    return;
            }
            if (answer.Error == null) {
                answer.Payload = JsonSerialization.Serialize (p);
            }
            Save ();
        }

        /// <summary>
        /// Fits owned hull, sail and cannon; -1 or an item not owned keeps the fitted one.
        /// </summary>
        static void SetShip (PlayerProfile p, ShipConfig ship) {
            if (ship.HullID >= 0 && ship.HullID <= p.AllowedHulls) {
                p.Ship.HullID = ship.HullID;
            }
            if (Array.IndexOf (p.AllowedSails, ship.SailID) >= 0) {
                p.Ship.SailID = ship.SailID;
            }
            if (ship.CannonID >= 0 && ship.CannonID <= p.AllowedCannons) {
                p.Ship.CannonID = ship.CannonID;
            }
        }

        /// <summary>
        /// Buys an item: args are item type, id and currency. Returns the error key or null.
        /// </summary>
        string Purchase (PlayerProfile p, int[] args) {
            var type = (PurchaseItemType) args[0];
            var id = args[1];
            var currency = args[2] == (int) PurchaseCurrencyType.Gems ? 1 : 0;
            var level = _params.GetLevelByExp (p.Exp);
            int[] price;
            int[] requires;
            bool isAllowed;
            switch (type) {
                case PurchaseItemType.Hull:
                    price = _params.GetHullPrice (id);
                    isAllowed = id == p.AllowedHulls + 1 && level >= _params.GetHullRequires (id)[0];
                    break;
                case PurchaseItemType.Cannon:
                    price = _params.GetCannonPrice (id);
                    isAllowed = id == p.AllowedCannons + 1 && level >= _params.GetCannonRequires (id)[0];
                    break;
                case PurchaseItemType.Sail:
                    currency = 0;
                    price = new[] { _params.GetSailPrice (id), 0 };
                    isAllowed = id >= 0 && Array.IndexOf (p.AllowedSails, id) < 0;
                    break;
                case PurchaseItemType.CannonMuzzle:
                    price = _params.GetMuzzlePrice (id + 1);
                    requires = _params.GetMuzzleRequires (id + 1);
                    isAllowed = id == p.Ship.MuzzleID && level >= requires[0] && p.AllowedCannons >= requires[1];
                    break;
                case PurchaseItemType.CannonChamber:
                    price = _params.GetChamberPrice (id + 1);
                    requires = _params.GetChamberRequires (id + 1);
                    isAllowed = id == p.Ship.ChamberID && level >= requires[0] && p.AllowedCannons >= requires[1];
                    break;
                default:
                    isAllowed = level >= _params.GetPowerupMinPlayerLevel (id);
                    price = isAllowed ? _params.GetPowerupPrice (id, _params.GetPowerupLevel (id, level)) : null;
                    break;
            }
            if (!isAllowed) {
                return RequirementsError;
            }
            if ((currency == 0 ? p.Money : p.Gems) < price[currency]) {
                return "network.not-enough-funds";
            }
            if (currency == 0) {
                p.Money -= price[0];
            } else {
                p.Gems -= price[1];
            }
            switch (type) {
                case PurchaseItemType.Hull:
                    p.AllowedHulls = p.Ship.HullID = id;
                    break;
                case PurchaseItemType.Cannon:
                    p.AllowedCannons = p.Ship.CannonID = id;
                    break;
                case PurchaseItemType.Sail:
                    AddSail (p, id);
                    p.Ship.SailID = id;
                    break;
                case PurchaseItemType.CannonMuzzle:
                    p.Ship.MuzzleID = id + 1;
                    break;
                case PurchaseItemType.CannonChamber:
                    p.Ship.ChamberID = id + 1;
                    break;
                default:
                    p.Ship.Powerup = id + 1;
                    break;
            }
            return null;
        }

        static void AddSail (PlayerProfile p, int sail) {
            Array.Resize (ref p.AllowedSails, p.AllowedSails.Length + 1);
            p.AllowedSails[p.AllowedSails.Length - 1] = sail;
        }

        /// <summary>
        /// Moves a temporary account (credentials: login, password) into the signed-in one.
        /// </summary>
        string Merge (Account into, string[] credentials) {
            Account temp;
            if (credentials[0] == into.Login) {
                return null;
            }
            if (!_accounts.TryGetValue (credentials[0], out temp) || temp.Password != credentials[1]) {
                return "network.invalid-credentials";
            }
            PlayerProfile p = into.Profile, t = temp.Profile;
            p.Exp += t.Exp;
            p.Money += t.Money;
            p.Gems += t.Gems;
            p.Wins += t.Wins;
            p.PureWins += t.PureWins;
            p.Escapes += t.Escapes;
            p.TotalMoney += t.TotalMoney;
            p.IsTutorialPassed |= t.IsTutorialPassed;
            p.AllowedHulls = Math.Max (p.AllowedHulls, t.AllowedHulls);
            p.AllowedCannons = Math.Max (p.AllowedCannons, t.AllowedCannons);
            p.Ship.MuzzleID = Math.Max (p.Ship.MuzzleID, t.Ship.MuzzleID);
            p.Ship.ChamberID = Math.Max (p.Ship.ChamberID, t.Ship.ChamberID);
            foreach (var sail in t.AllowedSails) {
                if (Array.IndexOf (p.AllowedSails, sail) < 0) {
                    AddSail (p, sail);
                }
            }
            for (var i = 0; i < p.Achievements.Length && i < t.Achievements.Length; i++) {
                p.Achievements[i] = Math.Max (p.Achievements[i], t.Achievements[i]);
            }
            _accounts.Remove (temp.Login);
            return null;
        }

        /// <summary>
        /// Place, name, exp and wins of the best ten accounts by exp, then the player's own row with place + 100.
        /// </summary>
        string Leaderboard (Account me) {
            var list = new List<Account> (_accounts.Values);
            list.Sort ((a, b) => a.Profile.Exp != b.Profile.Exp ? b.Profile.Exp.CompareTo (a.Profile.Exp) : string.CompareOrdinal (a.Login, b.Login));
            var rows = new List<string> ();
            Action<int, Account> addRow = (place, account) =>
                rows.AddRange (new[] { place.ToString (), account.Name, account.Profile.Exp.ToString (), account.Profile.Wins.ToString () });
            for (var i = 0; i < list.Count && i < 10; i++) {
                addRow (i + 1, list[i]);
            }
            addRow (list.IndexOf (me) + 101, me);
            return JsonSerialization.Serialize (rows.ToArray ());
        }

        /// <summary>
        /// Takes the reward of the achievement's current level when its requirement is met.
        /// </summary>
        string ClaimAchievement (PlayerProfile p, int id) {
            if (id < 0 || id >= AchievementCount || id >= p.Achievements.Length || p.Achievements[id] < 0 || p.Achievements[id] >= 3) {
                return RequirementsError;
            }
            var level = p.Achievements[id];
            var need = _params.GetAchievementRequires (id, level);
            int value;
            switch (id) {
                case 0:
                    value = p.Wins;
                    break;
                case 1:
                    value = p.AllowedCannons;
                    break;
                case 2:
                    value = p.TotalMoney;
                    break;
                case 5:
                    value = p.PureWins;
                    break;
                case 6:
                    value = p.Escapes;
                    break;
                case 7:
                    value = p.AllowedHulls;
                    break;
                default:
                    value = _params.GetLevelByExp (p.Exp);
                    break;
            }
            // counting achievements need the requirements of every level so far.
            if (id == 0 || id == 2 || id == 5 || id == 6) {
                for (var i = 0; i < level; i++) {
                    need += _params.GetAchievementRequires (id, i);
                }
            }
            if (value < need) {
                return RequirementsError;
            }
            var reward = _params.GetAchievementReward (id, level);
            if (_params.GetAchievementRewardType (id) == 1) {
                p.Gems += reward;
            } else {
                p.Money += reward;
            }
            p.Achievements[id]++;
            return null;
        }

        /// <summary>
        /// Pushes a pirate bot near the player's level after a second, unless the matcher was left.
        /// </summary>
        void StartMatch (Session session) {
            var ticket = ++session.MatchTicket;
            Task.Delay (1000).ContinueWith (t => {
                NetworkMessage push;
                lock (_lock) {
                    if (session.MatchTicket != ticket) {
                        return;
                    }
                    var p = session.Account.Profile;
                    var level = Math.Max (1, _params.GetLevelByExp (p.Exp) + Random.Shared.Next (-1, 2));
                    var ship = new ShipConfig {
                        HullID = Math.Max (0, p.Ship.HullID - Random.Shared.Next (2)),
                        SailID = p.Ship.SailID,
                        CannonID = Math.Max (0, p.Ship.CannonID - Random.Shared.Next (2)),
                        MuzzleID = p.Ship.MuzzleID,
                        ChamberID = p.Ship.ChamberID
                    };
                    push = new NetworkMessage {
                        ID = _params.GetExpByLevel (level),
                        Target = "matched",
                        Sender = JsonSerialization.Serialize (ship),
                        Payload = BotNames[Random.Shared.Next (BotNames.Length)]
                    };
                }
                try {
                    session.Send (push);
                } catch (Exception) {
                    // connection closed.
                }
            });
        }

        /// <summary>
        /// Adds the battle reward (args: isLost 0/1, health percent) and answers "[exp,money]".
        /// </summary>
        string EndBattle (PlayerProfile p, int[] args) {
            var isLost = args[0] != 0;
            var level = _params.GetLevelByExp (p.Exp);
            var exp = 30 + level * 5;
            var money = 50 + level * 10;
            if (isLost) {
                exp /= 3;
                money /= 3;
            }
            var now = NowMs ();
            if (long.Parse (p.Rum4xEndTime) > now) {
                money *= 4;
            } else if (long.Parse (p.Rum2xEndTime) > now) {
                money *= 2;
            }
            p.Exp += exp;
            p.Money += money;
            p.TotalMoney += money;
            if (!isLost) {
                p.Wins++;
                p.PureWins++;
            } else if (args[1] > 0) {
                p.Escapes++;
            }
            for (var l = level + 1; l <= _params.GetLevelByExp (p.Exp); l++) {
                p.Money += _params.GetLevelUpMoney (l);
                p.Gems += _params.GetLevelUpGems (l);
            }
            return JsonSerialization.Serialize (new[] { exp, money });
        }
    }
}
