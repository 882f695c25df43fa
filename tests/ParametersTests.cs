/*
 * Tests ParametersManager's lookup tables and formulas by calling them directly, with no host or
 * scene. xUnit builds a new instance for each test, so each test gets its own manager. Lookups
 * that answer a pair return Invalid for ids or tiers outside their table, while single-value
 * lookups answer 0 or 1000 there. The tests pin the first and last valid entries and the first
 * invalid one on each side.
 */
using Client.Common;
using Xunit;

namespace Tests {
    /// <summary>ParametersManager's tables and formulas.</summary>
    public class ParametersTests {
        /// <summary>
        /// Holds two int.MaxValue entries. xUnit compares arrays element by element, so a lookup
        /// passes only if it gives exactly this pair.
        /// </summary>
        static readonly int[] Invalid = { int.MaxValue, int.MaxValue };

        readonly ParametersManager _params = new ParametersManager ();

        [Fact]
        public void LevelAndExpAreInverseAtEveryBoundary () {
            // Level 1 starts at 0 exp, and level 3 starts at 80.
            Assert.Equal (1, _params.GetLevelByExp (0));
            Assert.Equal (0, _params.GetExpByLevel (1));
            Assert.Equal (80, _params.GetExpByLevel (3));
            // For each level from 2 to 60, its threshold maps to that level and one exp less maps
            // to the level below. For level 3, 80 gives 3 and 79 gives 2.
            for (var level = 2; level <= 60; level++) {
                var exp = _params.GetExpByLevel (level);
                Assert.Equal (level, _params.GetLevelByExp (exp));
                Assert.Equal (level - 1, _params.GetLevelByExp (exp - 1));
            }
        }

        [Fact]
        public void HealthCannonPowerAndCooldownFollowTheirFormulas () {
            // Level 1 and hull 0: 20 + 50; level 3 and hull 2: floor (22.05) + floor (55.125).
            Assert.Equal (70, _params.GetFinalHealth (1, 0));
            Assert.Equal (77, _params.GetFinalHealth (3, 2));
            // Level 0 and hull -1 add nothing.
            Assert.Equal (0, _params.GetFinalHealth (0, -1));

            // Cannon 0 with no muzzle: 15; muzzle 1 adds its base 5.
            Assert.Equal (15, _params.GetFinalCannonPower (0, 0));
            Assert.Equal (20, _params.GetFinalCannonPower (0, 1));
            // Cannon 2 floors 21.6 to 21, muzzle 3 ceils 7.2 to 8.
            Assert.Equal (29, _params.GetFinalCannonPower (2, 3));
            // A negative cannon id gives no power.
            Assert.Equal (0, _params.GetCannonPower (-1));

            // 3 s, less 0.2 s a chamber; no chamber (or a negative id) leaves 3 s.
            Assert.Equal (2f, _params.GetFinalCannonCooldown (5), 3);
            Assert.Equal (3f, _params.GetFinalCannonCooldown (-1), 3);
        }

        [Fact]
        public void MuzzleAndChamberTablesAreOneBasedWithIdZeroInvalid () {
            // Muzzles and chambers run from 1 to 11. Id 1 costs 100 and 1, id 11 costs 700 and 7,
            // and ids 0 and 12 fall outside the table.
            Assert.Equal (new[] { 100, 1 }, _params.GetMuzzlePrice (1));
            Assert.Equal (new[] { 700, 7 }, _params.GetMuzzlePrice (11));
            Assert.Equal (Invalid, _params.GetMuzzlePrice (0));
            Assert.Equal (Invalid, _params.GetMuzzlePrice (12));
            Assert.Equal (new[] { 4, 0 }, _params.GetMuzzleRequires (1));
            Assert.Equal (Invalid, _params.GetMuzzleRequires (0));
            Assert.Equal (new[] { 8, 1 }, _params.GetChamberRequires (1));
            Assert.Equal (Invalid, _params.GetChamberRequires (12));
            Assert.Equal (new[] { 700, 7 }, _params.GetChamberPrice (11));
            Assert.Equal (Invalid, _params.GetChamberPrice (0));
        }

        [Fact]
        public void HullCannonSailAndPowerupPricesWithOutOfRangeIdsAndTiersInvalid () {
            // Hull 0 is free and hulls end at 20. Cannons end at 9, so id 10 is invalid for both
            // price and requirements.
            Assert.Equal (new[] { 0, 0 }, _params.GetHullPrice (0));
            Assert.Equal (new[] { 4500, 45 }, _params.GetHullPrice (20));
            Assert.Equal (Invalid, _params.GetHullPrice (21));
            Assert.Equal (Invalid, _params.GetHullRequires (-1));
            Assert.Equal (new[] { 58, 19 }, _params.GetCannonRequires (9));
            Assert.Equal (Invalid, _params.GetCannonPrice (10));
            Assert.Equal (Invalid, _params.GetCannonRequires (10));
            // Sail prices are single values, with 0 for sail 0.
            Assert.Equal (0, _params.GetSailPrice (0));
            Assert.Equal (50, _params.GetSailPrice (7));
            // Powerup prices take an id and a tier, and powerup 5 is past the table.
            Assert.Equal (new[] { 50, 4 }, _params.GetPowerupPrice (0, 2));
            Assert.Equal (Invalid, _params.GetPowerupPrice (5, 0));
            // Tier -1 (not yet available) and a tier past the last are invalid too.
            Assert.Equal (Invalid, _params.GetPowerupPrice (0, -1));
            Assert.Equal (Invalid, _params.GetPowerupPrice (0, 3));
        }

        [Fact]
        public void PowerupLevelTiersAndData () {
            // Powerup 0 unlocks its tiers at 4, 10 and 20.
            Assert.Equal (-1, _params.GetPowerupLevel (0, 3));
            Assert.Equal (0, _params.GetPowerupLevel (0, 4));
            Assert.Equal (1, _params.GetPowerupLevel (0, 19));
            Assert.Equal (2, _params.GetPowerupLevel (0, 60));
            // An unknown powerup: 0, not -1.
            Assert.Equal (0, _params.GetPowerupLevel (5, 60));
            Assert.Equal (0, _params.GetPowerupLevel (-1, 60));

            // The minimum and maximum player levels answer 1000 for an unknown powerup on either
            // side of the table.
            Assert.Equal (6, _params.GetPowerupMinPlayerLevel (1));
            Assert.Equal (1000, _params.GetPowerupMinPlayerLevel (5));
            Assert.Equal (20, _params.GetPowerupMaxPlayerLevel (0));
            Assert.Equal (1000, _params.GetPowerupMaxPlayerLevel (-1));
            // Requirements and data take a tier. Tier 3 of powerup 1 and tier -1 both give 0.
            Assert.Equal (17, _params.GetPowerupRequires (1, 2));
            Assert.Equal (0, _params.GetPowerupRequires (1, 3));
            Assert.Equal (4, _params.GetPowerupData (1, 2));
            Assert.Equal (0, _params.GetPowerupData (1, -1));
        }

        [Fact]
        public void AchievementTiersAreClampedAndUnknownIdsGiveZero () {
            // Tiers are clamped into the table. Achievement 0 needs 1 at tier 0 and 10 at tier 1.
            // Tier 5 is clamped to the last tier's 50, and tier -1 is clamped to tier 0's 1.
            Assert.Equal (10, _params.GetAchievementRequires (0, 1));
            Assert.Equal (50, _params.GetAchievementRequires (0, 5));
            Assert.Equal (1, _params.GetAchievementRequires (0, -1));
            // Achievement 8 and id -1 are past the table and give 0. Tier 9, clamped, gives
            // achievement 7's reward of 2000.
            Assert.Equal (0, _params.GetAchievementRequires (8, 0));
            Assert.Equal (2000, _params.GetAchievementReward (7, 9));
            Assert.Equal (0, _params.GetAchievementReward (-1, 0));
            // Only achievement 2 rewards gems.
            Assert.Equal (1, _params.GetAchievementRewardType (2));
            Assert.Equal (0, _params.GetAchievementRewardType (3));
            Assert.Equal (0, _params.GetAchievementRewardType (8));
        }

        [Fact]
        public void LevelUpRewardsStartAtLevelThree () {
            // Reaching level 2 gives no reward. Level 3 gives 200 money and 2 gems.
            Assert.Equal (new[] { 0, 0 }, new[] { _params.GetLevelUpMoney (2), _params.GetLevelUpGems (2) });
            Assert.Equal (new[] { 200, 2 }, new[] { _params.GetLevelUpMoney (3), _params.GetLevelUpGems (3) });
        }

        [Fact]
        public void UnlocksByLevel () {
            // Each unlock lookup returns the id unlocked at exactly that level, or -1 when that
            // level unlocks nothing.
            Assert.Equal (0, _params.GetHullUnlockByLevel (1));
            Assert.Equal (1, _params.GetHullUnlockByLevel (3));
            Assert.Equal (-1, _params.GetHullUnlockByLevel (2));
            Assert.Equal (1, _params.GetCannonUnlockByLevel (5));
            Assert.Equal (-1, _params.GetCannonUnlockByLevel (4));
            // Muzzles and chambers answer their 1-based ids.
            Assert.Equal (1, _params.GetMuzzleUnlockByLevel (4));
            Assert.Equal (-1, _params.GetMuzzleUnlockByLevel (5));
            Assert.Equal (11, _params.GetChamberUnlockByLevel (60));
            Assert.Equal (-1, _params.GetChamberUnlockByLevel (9));

            // Powerup 2's tier 1 unlocks at 13; a level with none leaves the tier as it was.
            var tier = -5;
            // The starting values -5 and 7 are ones the call would not write, so the assertions
            // can tell a write from no write.
            Assert.Equal (2, _params.GetPowerupUnlockByLevel (13, ref tier));
            Assert.Equal (1, tier);
            tier = 7;
            Assert.Equal (-1, _params.GetPowerupUnlockByLevel (9, ref tier));
            Assert.Equal (7, tier);
        }
    }
}
