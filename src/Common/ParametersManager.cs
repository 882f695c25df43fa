using LeopotamGroup.Common;
using UnityEngine;

namespace Client.Common {
    /// <summary>
    /// Balance tables and formulas for items, levels, power-ups and achievements. Hull and cannon
    /// ids start at 0, and id 0 is the starting item with a zero price. Muzzle and chamber ids
    /// start at 1, and id 0 means none fitted, so their tables are read at id - 1. Requirement and
    /// price rows hold two numbers, and the first number of a requirement row is the player level.
    /// </summary>
    sealed class ParametersManager : UnitySingleton<ParametersManager> {
        /// <summary>
        /// Базовое значение для расчета здоровья игрока от уровня прокачки.
        /// </summary>
        const int LevelHealthBase = 20;

        /// <summary>
        /// Процентный множитель к здоровью за уровень прокачки.
        /// </summary>
        const float LevelHealthFactor = 1.05f;

        /// <summary>
        /// Базовое значение для расчета здоровья игрока от корпуса.
        /// </summary>
        const int HullBase = 50;

        /// <summary>
        /// Процентный множитель к здоровью за корпуса.
        /// </summary>
        const float HullFactor = 1.05f;

        /// <summary>
        /// Базовое значение для расчета сили выстрела без дульного среза.
        /// </summary>
        const int CannonBase = 15;

        /// <summary>
        /// Процентный множитель к силе выстрела без дульного среза.
        /// </summary>
        const float CannonFactor = 1.2f;

        /// <summary>
        /// Базовое значение для расчета множителя увеличения урона.
        /// </summary>
        const int MuzzleBase = 5;

        /// <summary>
        /// Процентный множитель к множителю увеличения урона.
        /// </summary>
        const float MuzzleFactor = 1.2f;

        /// <summary>
        /// Базовое значение для расчета кулдауна стрельбы.
        /// </summary>
        const float ChamberBase = 3f;

        /// <summary>
        /// Процентный множитель к кулдауну улучшения урона.
        /// </summary>
        const float ChamberFactor = 0.2f;

        /// <summary>
        /// Стоимость паруса.
        /// </summary>
        const int SailPrice = 50;

        /// <summary>
        /// Базовое значение для расчета опыта, необходимого для перехода на следующий уровень.
        /// </summary>
        const int LevelExpBase = 20;

        /// <summary>
        /// Время на действие усиления дохода 2х монет на рум.
        /// </summary>
        const int Rum2xTime = 7;

        /// <summary>
        /// Время на действие усиления дохода 4х монет на рум.
        /// </summary>
        const int Rum4xTime = 7;

        /// <summary>
        /// Требования для получения корпусов.
        /// </summary>
        static readonly int[][] HullRequires = {
            new[] { 1, 0 },
            new[] { 3, 0 },
            new[] { 6, 1 },
            new[] { 9, 1 },
            new[] { 12, 2 },
            new[] { 15, 2 },
            new[] { 18, 3 },
            new[] { 21, 3 },
            new[] { 24, 4 },
            new[] { 27, 4 },
            new[] { 30, 5 },
            new[] { 33, 5 },
            new[] { 36, 6 },
            new[] { 39, 6 },
            new[] { 42, 7 },
            new[] { 45, 7 },
            new[] { 48, 7 },
            new[] { 51, 8 },
            new[] { 54, 8 },
            new[] { 57, 8 },
            new[] { 60, 9 }
        };

        /// <summary>
        /// Цены на корпуса.
        /// </summary>
        static readonly int[][] HullPrices = {
            new int[2],
            new[] { 150, 2 },
            new[] { 300, 4 },
            new[] { 550, 6 },
            new[] { 750, 8 },
            new[] { 1000, 10 },
            new[] { 1250, 12 },
            new[] { 1350, 14 },
            new[] { 1600, 16 },
            new[] { 1800, 18 },
            new[] { 2000, 20 },
            new[] { 2250, 22 },
            new[] { 2500, 24 },
            new[] { 2600, 26 },
            new[] { 2800, 28 },
            new[] { 3100, 31 },
            new[] { 3300, 33 },
            new[] { 3600, 36 },
            new[] { 3900, 39 },
            new[] { 4200, 42 },
            new[] { 4500, 45 }
        };

        /// <summary>
        /// Требования для получения пушек.
        /// </summary>
        static readonly int[][] CannonRequires = {
            new[] { 1, 0 },
            new[] { 5, 1 },
            new[] { 10, 3 },
            new[] { 16, 5 },
            new[] { 22, 7 },
            new[] { 28, 9 },
            new[] { 34, 11 },
            new[] { 40, 13 },
            new[] { 49, 16 },
            new[] { 58, 19 }
        };

        /// <summary>
        /// Цены на пушки.
        /// </summary>
        static readonly int[][] CannonPrices = {
            new int[2],
            new[] { 200, 2 },
            new[] { 500, 5 },
            new[] { 800, 8 },
            new[] { 1100, 11 },
            new[] { 1500, 15 },
            new[] { 2000, 20 },
            new[] { 2500, 25 },
            new[] { 3200, 32 },
            new[] { 4000, 40 }
        };

        /// <summary>
        /// Требования для получения дульных срезов.
        /// </summary>
        static readonly int[][] MuzzleRequires = {
            new[] { 4, 0 },
            new[] { 7, 1 },
            new[] { 13, 2 },
            new[] { 20, 3 },
            new[] { 23, 4 },
            new[] { 29, 5 },
            new[] { 35, 6 },
            new[] { 41, 7 },
            new[] { 50, 8 },
            new[] { 55, 8 },
            new[] { 59, 9 }
        };

        /// <summary>
        /// Цены на дульные срезы.
        /// </summary>
        static readonly int[][] MuzzlePrices = {
            new[] { 100, 1 },
            new[] { 150, 2 },
            new[] { 200, 2 },
            new[] { 250, 3 },
            new[] { 300, 3 },
            new[] { 350, 4 },
            new[] { 400, 4 },
            new[] { 450, 5 },
            new[] { 500, 5 },
            new[] { 600, 6 },
            new[] { 700, 7 }
        };

        /// <summary>
        /// Требования для получения перезарядки.
        /// </summary>
        static readonly int[][] ChamberRequires = {
            new[] { 8, 1 },
            new[] { 11, 2 },
            new[] { 17, 3 },
            new[] { 25, 4 },
            new[] { 31, 5 },
            new[] { 37, 6 },
            new[] { 43, 7 },
            new[] { 47, 7 },
            new[] { 52, 8 },
            new[] { 56, 8 },
            new[] { 60, 9 }
        };

        /// <summary>
        /// Цены на перезарядку.
        /// </summary>
        static readonly int[][] ChamberPrices = {
            new[] { 100, 1 },
            new[] { 150, 2 },
            new[] { 200, 2 },
            new[] { 250, 3 },
            new[] { 300, 3 },
            new[] { 350, 4 },
            new[] { 400, 4 },
            new[] { 450, 5 },
            new[] { 500, 5 },
            new[] { 600, 6 },
            new[] { 700, 7 }
        };

        /// <summary>
        /// Требования для получения усилений.
        /// </summary>
        static readonly int[][] PowerupRequires = {
            new[] { 4, 10, 20 },
            new[] { 6, 11, 17 },
            new[] { 5, 13, 23 },
            new[] { 7, 14, 24 },
            new[] { 8, 16, 26 }
        };

        /// <summary>
        /// Цены на усиления.
        /// </summary>
        static readonly int[][][] PowerupPrices = {
            new[] {
                new[] { 20, 2 },
                new[] { 30, 3 },
                new[] { 50, 4 }
            },
            new[] {
                new[] { 30, 3 },
                new[] { 60, 4 },
                new[] { 90, 5 }
            },
            new[] {
                new[] { 40, 3 },
                new[] { 70, 4 },
                new[] { 100, 5 }
            },
            new[] {
                new[] { 10, 1 },
                new[] { 20, 2 },
                new[] { 30, 3 }
            },
            new[] {
                new[] { 30, 3 },
                new[] { 40, 3 },
                new[] { 50, 4 }
            }
        };

        /// <summary>
        /// Значения для использования усилений.
        /// </summary>
        static readonly int[][] PowerupDatas = {
            new[] { 15, 30, 50 },
            new[] { 1, 2, 4 },
            new[] { 10, 25, 50 },
            new[] { 10, 25, 50 },
            new[] { 10, 25, 50 }
        };

        /// <summary>
        /// Требования для выполнения достижений.
        /// </summary>
        static readonly int[][] AchievementRequires = {
            new[] { 1, 10, 50 },
            new[] { 1, 5, 9 },
            new[] { 200, 1000, 5000 },
            new[] { 7, 14, 24 },
            new[] { 8, 16, 26 },
            new[] { 1, 10, 50 },
            new[] { 1, 5, 10 },
            new[] { 3, 10, 20 }
        };

        /// <summary>
        /// Получаемые награды за выполнение достижений.
        /// </summary>
        static readonly int[][] AchievementRewards = {
            new[] { 25, 50, 100 },
            new[] { 100, 300, 700 },
            new[] { 5, 25, 50 },
            new[] { 150, 350, 700 },
            new[] { 100, 250, 500 },
            new[] { 50, 200, 800 },
            new[] { 20, 50, 100 },
            new[] { 200, 1000, 2000 }
        };

        /// <summary>
        /// Типы получаемых наград за выполнение достижений: 0 - монеты, 1 - гемы.
        /// </summary>
        static readonly int[] AchievementRewardTypes = {
            0,
            0,
            1,
            0,
            0,
            0,
            0,
            0
        };

        /// <summary>
        /// Некорректное значение требования для получения.
        /// </summary>
        static readonly int[] InvalidRequirements = { int.MaxValue, int.MaxValue };

        /// <summary>
        /// Некорректное значение стоимости.
        /// </summary>
        static readonly int[] InvalidPrices = { int.MaxValue, int.MaxValue };

        /// <summary>
        /// Инициализация.
        /// </summary>
        protected override void OnConstruct() {
            // Keeps this object alive across scene loads so that the tables stay reachable from
            // every scene.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Получение стоимости корпуса.
        /// </summary>
        /// <param name="hullID">ID корпуса.</param>
        public int[] GetHullPrice(int hullID) {
            // The arrays returned here and by the other table getters are the stored rows
            // themselves, so callers must only read them. Writing to one would change the table,
            // and writing to InvalidPrices or InvalidRequirements would change every out-of-range
            // result. Both invalid arrays hold int.MaxValue so that any level or balance check
            // against them fails.
            return hullID >= 0 && hullID < HullPrices.Length ? HullPrices[hullID] : InvalidPrices;
        }

        /// <summary>
        /// Получение стоимости паруса.
        /// </summary>
        /// <param name="sailID">ID паруса.</param>
        public int GetSailPrice(int sailID) {
            // Sail 0 is free, and every other id costs SailPrice.
            return sailID == 0 ? 0 : SailPrice;
        }

        /// <summary>
        /// Получение стоимости пушки.
        /// </summary>
        /// <param name="cannonID">ID пушки.</param>
        public int[] GetCannonPrice(int cannonID) {
            return cannonID >= 0 && cannonID < CannonPrices.Length ? CannonPrices[cannonID] : InvalidPrices;
        }

        /// <summary>
        /// Получение стоимости дульного среза.
        /// </summary>
        /// <param name="muzzleID">ID дульного среза.</param>
        public int[] GetMuzzlePrice(int muzzleID) {
            // The id is 1-based, so muzzle 1 reads row 0 and muzzle 0 gets InvalidPrices.
            return muzzleID > 0 && muzzleID <= MuzzlePrices.Length ? MuzzlePrices[muzzleID - 1] : InvalidPrices;
        }

        /// <summary>
        /// Получение стоимости перезарядки.
        /// </summary>
        /// <param name="chamberID">ID перезарядки.</param>
        public int[] GetChamberPrice(int chamberID) {
            // The id is 1-based, so chamber 1 reads row 0 and chamber 0 gets InvalidPrices.
            return chamberID > 0 && chamberID <= ChamberPrices.Length ? ChamberPrices[chamberID - 1] : InvalidPrices;
        }

        /// <summary>
        /// Получение требований для покупки корпуса.
        /// </summary>
        /// <param name="hullID">ID корпуса.</param>
        public int[] GetHullRequires(int hullID) {
            return hullID >= 0 && hullID < HullRequires.Length ? HullRequires[hullID] : InvalidRequirements;
        }

        /// <summary>
        /// Получение силы пушки с учетом дульного среза.
        /// </summary>
        /// <param name="cannonID">ID пушки.</param>
        /// <param name="muzzle">ID дульного среза.</param>
        public int GetFinalCannonPower(int cannonID, int muzzle) {
            // Cannon 0 with no muzzle gives 15, and cannon 0 with muzzle 1 gives 15 + 5 = 20.
            return GetCannonPower(cannonID) + GetMuzzlePower(muzzle);
        }

        /// <summary>
        /// Получение силы пушки без учета дульного среза.
        /// </summary>
        /// <param name="cannonID">ID пушки.</param>
        public int GetCannonPower(int cannonID) {
            // Cannon 0 gives 15, and cannon 2 gives 15 * 1.44 = 21.6, floored to 21. A negative id
            // gives 0.
            return cannonID >= 0 ? Mathf.FloorToInt(CannonBase * Mathf.Pow(CannonFactor, cannonID)) : 0;
        }

        /// <summary>
        /// Получение требований для покупки пушки.
        /// </summary>
        /// <param name="cannonID">ID пушки.</param>
        public int[] GetCannonRequires(int cannonID) {
            return cannonID >= 0 && cannonID < CannonRequires.Length ? CannonRequires[cannonID] : InvalidRequirements;
        }

        /// <summary>
        /// Получение множителя улучшения урона без учета дульного среза.
        /// </summary>
        /// <param name="muzzleID">ID дульного среза.</param>
        public int GetMuzzlePower(int muzzleID) {
            // This rounds up, while the other power formulas round down. Muzzle 1 gives 5, and
            // muzzle 3 gives 5 * 1.44 = 7.2, rounded up to 8. Muzzle 0 or a negative id adds
            // nothing.
            return muzzleID > 0 ? Mathf.CeilToInt(MuzzleBase * Mathf.Pow(MuzzleFactor, muzzleID - 1)) : 0;
        }

        /// <summary>
        /// Получение требований для покупки дульного среза.
        /// </summary>
        /// <param name="muzzleID">ID дульного среза.</param>
        public int[] GetMuzzleRequires(int muzzleID) {
            // Same 1-based indexing as GetMuzzlePrice.
            return muzzleID > 0 && muzzleID <= MuzzleRequires.Length ? MuzzleRequires[muzzleID - 1] : InvalidRequirements;
        }

        /// <summary>
        /// Получение требований для покупки перезарядки.
        /// </summary>
        /// <param name="chamberID">ID перезарядки.</param>
        public int[] GetChamberRequires(int chamberID) {
            // Same 1-based indexing as GetChamberPrice.
            return chamberID > 0 && chamberID <= ChamberRequires.Length ? ChamberRequires[chamberID - 1] : InvalidRequirements;
        }

        /// <summary>
        /// Получение кулдауна стрельбы с учетом перезарядки.
        /// </summary>
        /// <param name="chamberID">ID перезарядки.</param>
        public float GetFinalCannonCooldown(int chamberID) {
            // Chamber 0 gives 3. Chamber 5 gives 3 - 1.0 = 2, and the last table chamber, 11,
            // gives 3 - 2.2, about 0.8.
            return ChamberBase + GetChamberCooldown(chamberID);
        }

        /// <summary>
        /// Получение кулдауна улучшения урона.
        /// </summary>
        /// <param name="chamberID">ID перезарядки.</param>
        public float GetChamberCooldown(int chamberID) {
            // The chamber bonus is negative and shortens the cooldown by 0.2 per chamber id.
            // Chamber 0 or a negative id gives 0.
            return chamberID > 0 ? -ChamberFactor * chamberID : 0;
        }

        /// <summary>
        /// Получение здоровья игрока.
        /// </summary>
        /// <param name="levelID">ID уровня прокачки игрока.</param>
        /// <param name="hullID">ID корпуса игрока.</param>
        public int GetFinalHealth(int levelID, int hullID) {
            // Level 1 with hull 0 gives 20 + 50 = 70 health.
            return GetLevelHealth(levelID) + GetHullHealth(hullID);
        }

        /// <summary>
        /// Получение здоровья игрока от корпуса.
        /// </summary>
        /// <param name="id">ID корпуса игрока.</param>
        public int GetHullHealth(int id) {
            // Hull 0 gives 50, hull 1 gives 52.5, floored to 52, and hull 2 gives 55.125, floored
            // to 55.
            return id >= 0 ? Mathf.FloorToInt(HullBase * Mathf.Pow(HullFactor, id)) : 0;
        }

        /// <summary>
        /// Получение уровня прокачки по переданному количеству заработанного опыта.
        /// </summary>
        /// <param name="exp">Количество заработанного опыта.</param>
        public int GetLevelByExp(int exp) {
            // This is the inverse of GetExpByLevel. 80 exp gives 80 / 20 = 4, sqrt is 2, so the
            // level is 3, and 79 exp gives level 2. Zero exp gives level 1. exp is expected to be
            // zero or more.
            return Mathf.FloorToInt(Mathf.Sqrt(exp / (float) LevelExpBase)) + 1;
        }

        /// <summary>
        /// Получение количества опыта, необходимого для достижения уровня прокачки.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetExpByLevel(int level) {
            // Levels start at 1, so level 1 needs 0 exp. Level 3 needs 2 * 2 * 20 = 80 and level 4
            // needs 180, which matches GetLevelByExp at each boundary.
            level--;
            return level * level * LevelExpBase;
        }

        /// <summary>
        /// Получение здоровья игрока от уровня прокачки.
        /// </summary>
        /// <param name="id">ID уровня прокачки игрока.</param>
        int GetLevelHealth(int id) {
            // Level 1 gives the base 20, and level 3 gives 20 * 1.1025 = 22.05, floored to 22. A
            // level of 0 or below gives 0.
            return id > 0 ? Mathf.FloorToInt(LevelHealthBase * Mathf.Pow(LevelHealthFactor, id - 1)) : 0;
        }

        /// <summary>
        /// Получение количества доступных усилений.
        /// </summary>
        public int GetPowerupTypesAmount() {
            return PowerupRequires.Length;
        }

        /// <summary>
        /// Получение минимального уровня прокачки для использования усиления.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        public int GetPowerupMinPlayerLevel(int powerupID) {
            // An unknown powerup returns 1000, which is above every level in the tables, so it
            // never counts as reachable.
            return powerupID >= 0 && powerupID < PowerupRequires.Length ? PowerupRequires[powerupID][0] : 1000;
        }

        /// <summary>
        /// Получение максимального уровня прокачки для использования усиления.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        public int GetPowerupMaxPlayerLevel(int powerupID) {
            // This is the level of the last tier, such as 20 for powerup 0. An unknown id returns
            // 1000, as above.
            return powerupID >= 0 && powerupID < PowerupRequires.Length ? PowerupRequires[powerupID][PowerupRequires[powerupID].Length - 1] : 1000;
        }

        /// <summary>
        /// Получение уровня усиления по переданному уровню прокачки.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        /// <param name="playerLevel">Уровень прокачки игрока.</param>
        public int GetPowerupLevel(int powerupID, int playerLevel) {
            if (powerupID < 0 || powerupID >= PowerupRequires.Length) {
                return 0;
            }
            var a = 0;
            for (; a < PowerupRequires[powerupID].Length; a++) {
                if (PowerupRequires[powerupID][a] > playerLevel) {
                    break;
                }
            }
            // This returns the index of the last requirement that is less than or equal to
            // playerLevel, so each powerup's row must stay in ascending order. Powerup 0 has {4,
            // 10, 20}: level 12 stops at index 2 and gives 1, level 25 gives 2, and level 3 gives
            // -1, meaning not yet available. An unknown powerupID returns 0, not -1.
            return a - 1;
        }

        /// <summary>
        /// Получение стоимости улучшения усиления.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        /// <param name="powerupLevel">Уровень усиления.</param>
        public int[] GetPowerupPrice(int powerupID, int powerupLevel) {
            return powerupID >= 0 && powerupID < PowerupPrices.Length && powerupLevel >= 0 && powerupLevel < PowerupPrices[powerupID].Length ? PowerupPrices[powerupID][powerupLevel] : InvalidPrices;
        }

        /// <summary>
        /// Получение необходимого уровня прокачки для улучшения усиления.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        /// <param name="powerupLevel">Уровень усиления после улучшения.</param>
        public int GetPowerupRequires(int powerupID, int powerupLevel) {
            // powerupLevel here is the tier after the upgrade. An out-of-range id or tier returns
            // 0.
            return powerupID >= 0 && powerupID < PowerupRequires.Length && powerupLevel >= 0 && powerupLevel < PowerupRequires[powerupID].Length
                ? PowerupRequires[powerupID][powerupLevel]
                : 0;
        }

        /// <summary>
        /// Получение значения для использования усиления.
        /// </summary>
        /// <param name="powerupID">ID усиления.</param>
        /// <param name="powerupLevel">Уровень усиления.</param>
        public int GetPowerupData(int powerupID, int powerupLevel) {
            // An out-of-range id or tier returns 0.
            return powerupID >= 0 && powerupID < PowerupDatas.Length && powerupLevel >= 0 && powerupLevel < PowerupDatas[powerupID].Length
                ? PowerupDatas[powerupID][powerupLevel]
                : 0;
        }

        /// <summary>
        /// Получение требований для выполнения достижения.
        /// </summary>
        /// <param name="achievementID">ID достижения.</param>
        /// <param name="level">Уровень достижения.</param>
        public int GetAchievementRequires(int achievementID, int level) {
            // The level is clamped to the row's tiers, so any level past the last tier keeps
            // returning the last target and a negative level returns the first. An unknown
            // achievement returns 0.
            return achievementID >= 0 && achievementID < AchievementRequires.Length
                ? AchievementRequires[achievementID][Mathf.Clamp(level, 0, AchievementRequires[achievementID].Length - 1)]
                : 0;
        }

        /// <summary>
        /// Получение награды за выполнение достижения.
        /// </summary>
        /// <param name="achievementID">ID достижения.</param>
        /// <param name="level">Уровень достижения.</param>
        public int GetAchievementReward(int achievementID, int level) {
            // The same clamping applies here. Level 5 of achievement 0 gives 100, the last tier.
            return achievementID >= 0 && achievementID < AchievementRewards.Length
                ? AchievementRewards[achievementID][Mathf.Clamp(level, 0, AchievementRewards[achievementID].Length - 1)]
                : 0;
        }

        /// <summary>
        /// Получение тип награды за выполнение достижения.
        /// </summary>
        /// <param name="achievementID">ID достижения.</param>
        public int GetAchievementRewardType(int achievementID) {
            // The bound comes from AchievementRequires while the index goes into
            // AchievementRewardTypes, so all three achievement tables must keep the same number of
            // rows (8).
            return achievementID >= 0 && achievementID < AchievementRequires.Length
                ? AchievementRewardTypes[achievementID]
                : 0;
        }

        /// <summary>
        /// Получение времени действия усиления усиления дохода 2х монет на рум.
        /// </summary>
        public int GetRum2xTime() {
            return Rum2xTime;
        }

        /// <summary>
        /// Получение времени действия усиления усиления дохода 4х монет на рум.
        /// </summary>
        public int GetRum4xTime() {
            return Rum4xTime;
        }

        /// <summary>
        /// Получение денежной награды за переход на указанный уровень.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetLevelUpMoney(int level) {
            // Levels 1 and 2 give nothing. Level 3 gives (3 - 1) * 100 = 200, and level 10 gives
            // 900.
            return level > 2 ? (level - 1) * 100 : 0;
        }

        /// <summary>
        /// Получение игровой награды за переход на указанный уровень.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetLevelUpGems(int level) {
            // This follows the same threshold as GetLevelUpMoney: 2 gems from level 3 on.
            return level > 2 ? 2 : 0;
        }

        /// <summary>
        /// Получение ID корпуса, который открывается на переданном уровне прокачки.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetHullUnlockByLevel(int level) {
            for (int i = 0, iMax = HullRequires.Length; i < iMax; i++) {
                // Hull 0 is listed for level 1, so level 1 returns 0 rather than -1.
                if (HullRequires[i][0] == level) {
                    return i;
                }
            }
            // Returns -1 when no hull unlocks at this level.
            return -1;
        }

        /// <summary>
        /// Получение ID пушки, которая открывается на переданном уровне прокачки.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetCannonUnlockByLevel(int level) {
            for (int i = 0, iMax = CannonRequires.Length; i < iMax; i++) {
                if (CannonRequires[i][0] == level) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Получение ID дульного среза, который открывается на переданном уровне прокачки.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetMuzzleUnlockByLevel(int level) {
            for (int i = 0, iMax = MuzzleRequires.Length; i < iMax; i++) {
                if (MuzzleRequires[i][0] == level) {
                    // This adds 1 to turn the table index into a 1-based muzzle id, the same id
                    // GetMuzzlePrice and GetMuzzleRequires take.
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Получение ID перезарядки, которая открывается на переданном уровне прокачки.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        public int GetChamberUnlockByLevel(int level) {
            for (int i = 0, iMax = ChamberRequires.Length; i < iMax; i++) {
                if (ChamberRequires[i][0] == level) {
                    // This adds 1 to turn the table index into a 1-based chamber id, matching the
                    // chamber getters.
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Получение ID усиления, которое открывается на переданном уровне прокачки.
        /// Также получается уровень этого усиления.
        /// </summary>
        /// <param name="level">Уровень прокачки.</param>
        /// <param name="pwpLevel">Переменная для записи уровеня усиления.</param>
        public int GetPowerupUnlockByLevel(int level, ref int pwpLevel) {
            // Only the first match in table order is reported, and pwpLevel is left unchanged when
            // -1 is returned. The current rows share no level between powerups or tiers, so each
            // level unlocks at most one powerup tier.
            for (int p = 0, pMax = PowerupRequires.Length; p < pMax; p++) {
                for (int l = 0, lMax = PowerupRequires[p].Length; l < lMax; l++) {
                    if (PowerupRequires[p][l] == level) {
                        pwpLevel = l;
                        return p;
                    }
                }
            }
            return -1;
        }
    }
}
