/*
 * Static rules over a player profile's unit records, read against meta content: finding units and
 * upgrade-table entries, recording a timed upgrade, buying level, power and auto steps, unlocking
 * units and reconciling the profile when content changes. Each purchase method asks FindUpgrade
 * for the unit's current cost entry and checks it with Profile.Have. It then subtracts that cost,
 * credits the same amount as XP and raises a counter. Every level change fires a trigger that
 * reports to Quests and Achievements and chains into a generic upgrade trigger. The profile's
 * single unit_upgrade field holds the in-progress upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using InGame.Utils;
using Lanes;
using ServiceMessages;

namespace Model
{
    [Serializable]
    public partial class Unit
    {
        public enum Tier { Totem, Champion, Titan }

        public const string UPGRADE = "UnitUpgrade";
        public const string IS_UPGRADE_READY = "UnitIsUpgradeReady";
        public const string FINISH_UPGRADE = "UnitFinishUpgrade";
        public const string LEVEL_UP_POWERUP = "UnitLevelUpPowerup";
        public const string LEVEL_UP_AUTO = "UnitLevelUpAuto";
        public const string LEVEL_UP_MINIONS = "LevelUpMinions";
        public const string LEVEL_UP_TOWERS = "LevelUpTowers";
        public const string UNLOCK_UNIT = "UnlockUnit";
        public const string UNLOCK_TOTEM_UNITS = "UnlockTotemUnits";
        public const string UNIT_IS_NOT_NEW = "UnitIsNotNew";

        public static bool CanUpgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            // Always allow player to upgrade unit
            return true;
        }

        public static bool AnyUpgradeAvailable(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            // Always allow player to upgrade unit
            return true;
        }

        public static bool isUpgradeUnitReady(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            // Always allow player to upgrade unit
            return true;
        }
        public static bool isUpgradePowerReady(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            // Always allow player to upgrade unit
            return true;
        }

        /// <summary>
        /// Any earlier unit_upgrade is replaced, not queued. The cost is subtracted only after the
        /// record of unit, upgrade id and start time is written, and CostToFinishUpgrade and
        /// ValidateProfileUnits read that record back.
        /// </summary>
        public static void Upgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent, DateTime now)
        {
            if (!CanUpgrade(unitName, playerProfile, metacontent)) return;
            Upgrade upgrade = FindUpgrade(unitName, playerProfile, metacontent);
            if (upgrade == null) return;
            playerProfile.unit_upgrade = new UnitUpgrade();
            playerProfile.unit_upgrade.unit = unitName;
            playerProfile.unit_upgrade.upgrade_id = upgrade.id;
            playerProfile.unit_upgrade.started = now;

            Profile.Subtract(upgrade.cost, playerProfile, metacontent);
        }

        /// <summary>
        /// Builds one entry from three tracks: cost and time from the entry one level above
        /// unit.level, powerup_cost from the entry above power_level, and auto_cost from the entry
        /// above auto_level. At MAX_UNIT_LEVEL a track reuses its own level instead of stepping
        /// past the table. Example with MAX_UNIT_LEVEL 10: level 5, power 2 and auto 10 take the
        /// level-6 entry, the level-3 powerup_cost and the level-10 auto_cost. Returns null when
        /// the unit is not in profile.units.
        /// </summary>
        public static Upgrade FindUpgrade(string unitName, PlayerProfileData playerProfile, MetaContentParser metacontent)
        {
            ServiceMessages.Unit unit = FindUnit(unitName, playerProfile);
            if(unit == null) return null;

            Upgrade upgrade = null;
            Upgrade upgradePower = null;
            Upgrade upgradeAuto = null;

            var allUpgrades = metacontent.upgrades.Values.ToList();

            if (unit.level == metacontent.Globals.GetInt("MAX_UNIT_LEVEL"))
            {
                // last upgrade to level MAX available is always the last one
                upgrade = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.level).FirstOrDefault().Copy();
            }
            else
            {
                // goes directly to next upgrade
                upgrade = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.level + 1).FirstOrDefault().Copy();
            }
            // The base entry goes through Copy() before its two cost fields are overwritten; the
            // power and auto entries are only read.
            if (upgrade != null)
            {
                if (unit.power_level == metacontent.Globals.GetInt("MAX_UNIT_LEVEL"))
                    upgradePower = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.power_level).FirstOrDefault();
                else
                    upgradePower = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.power_level + 1).FirstOrDefault();

                if (upgradePower != null)
                {
                    upgrade.powerup_cost = upgradePower.powerup_cost;
                }

                if (unit.auto_level == metacontent.Globals.GetInt("MAX_UNIT_LEVEL"))
                    upgradeAuto = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.auto_level).FirstOrDefault();
                else
                    upgradeAuto = allUpgrades.Where(u => u.unit_id == unit.name && u.level == unit.auto_level + 1).FirstOrDefault();

                if (upgradeAuto != null)
                {
                    upgrade.auto_cost = upgradeAuto.auto_cost;

                }
            }
            return upgrade;
        }

        /// <summary>
        /// Returns the first unit with a matching name, or null when none matches; callers pass
        /// isTotemUnit true for a totem's tower and minion entries.
        /// </summary>
        public static ServiceMessages.Unit FindUnit(string name, PlayerProfileData playerProfile, bool isTotemUnit = false)
        {
            return (isTotemUnit ? playerProfile.totem_units : playerProfile.units).Where(u => u.name == name).FirstOrDefault();
        }

        /// <summary>
        /// Returns 0 when no upgrade is running. The duration comes from FindUpgrade for the unit's
        /// current levels, not from the stored upgrade_id. Example: time 300, started 200.7 seconds
        /// ago, leaves 99.3 seconds. The cast passes 99 to Economy.Cost with the two globals. Once
        /// the finish time has passed the value is negative.
        /// </summary>
        public static int CostToFinishUpgrade(PlayerProfileData profile, MetaContentParser metacontent, DateTime now)
        {
            if (profile.unit_upgrade == null) return 0;
            // load upgrade duration
            Upgrade upgrade = FindUpgrade(profile.unit_upgrade.unit, profile, metacontent);

            // Calculate time left
            DateTime finishTime = profile.unit_upgrade.started.AddSeconds(upgrade.time);
            double secondsLeft = (finishTime - now).TotalSeconds;

            // Calculate cost using params from globals
            return Economy.Cost((int)secondsLeft, 
                metacontent.Globals.GetFloat("TIME_COST_MULTIPLIER"),
                metacontent.Globals.GetFloat("TIME_COST_EXPONENT"));
        }

        /// <summary>
        /// Buys one power step: powerup_cost is subtracted and also credited as XP, then
        /// power_level rises and the power trigger fires. A call that fails either check spends
        /// nothing.
        /// </summary>
        public static void LevelUpPowerup(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            Upgrade upgrade = FindUpgrade(unitName, profile, metacontent);
            if (Profile.Have(upgrade.powerup_cost, profile) == false) return;

            ServiceMessages.Unit unit = FindUnit(unitName, profile);

            // Power may not pass the unit's level: at level 3 with power 2 one purchase raises
            // power to 3, and later calls return here.
            if (unit.level <= unit.power_level) return;

            Profile.Subtract(upgrade.powerup_cost, profile, metacontent);
            Profile.AddXP(upgrade.powerup_cost, profile, metacontent);
            unit.power_level += 1;
            OnTriggerLevelUpPower(unit, profile, metacontent);

        }

        /// <summary>
        /// Raises the totem's minion, the totem_units entry named in metacontent.totems, by one
        /// level, paid with the totem's auto_cost.
        /// </summary>
        public static void LevelUpMinions(string totemName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            Upgrade upgrade = FindUpgrade(totemName, profile, metacontent);
            if (Profile.Have(upgrade.auto_cost, profile) == false) return;

            ServiceMessages.Unit totem = FindUnit(totemName, profile);
            string minionName = metacontent.totems[totem.name].minion;
            ServiceMessages.Unit minion = FindUnit(minionName, profile, true);

            // The minion can reach only the totem's own level: totem 4 and minion 4 return here
            // without spending.
            if (totem.level <= minion.level) return;

            Profile.Subtract(upgrade.auto_cost, profile, metacontent);
            Profile.AddXP(upgrade.auto_cost, profile, metacontent); 
            // minion.level and totem.auto_level rise together, and the trigger reports the minion,
            // not the totem.
            minion.level += 1;
            totem.auto_level += 1;
            OnTriggerLevelUpUnit(minion, profile, metacontent);
        }

        /// <summary>
        /// Tower counterpart of LevelUpMinions, paid with powerup_cost and counted on the totem as
        /// power_level.
        /// </summary>
        public static void LevelUpTowers(string totemName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            Upgrade upgrade = FindUpgrade(totemName, profile, metacontent);
            if (Profile.Have(upgrade.powerup_cost, profile) == false) return;

            ServiceMessages.Unit totem = FindUnit(totemName, profile);
            string towerName = metacontent.totems[totem.name].tower;
            ServiceMessages.Unit tower = FindUnit(towerName, profile, true);

            // The tower is capped at the totem's level.
            if (totem.level <= tower.level) return;

            Profile.Subtract(upgrade.powerup_cost, profile, metacontent);
            Profile.AddXP(upgrade.powerup_cost, profile, metacontent);
            tower.level += 1;
            totem.power_level += 1;
            OnTriggerLevelUpUnit(tower, profile, metacontent);
        }

        /// <summary>
        /// Auto counterpart of LevelUpPowerup: auto_cost is spent and credited as XP, and
        /// auto_level may not pass level.
        /// </summary>
        public static void LevelUpAuto(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            Upgrade upgrade = FindUpgrade(unitName, profile, metacontent);
            if (Profile.Have(upgrade.auto_cost, profile) == false) return;

            ServiceMessages.Unit unit = FindUnit(unitName, profile);

            if (unit.level <= unit.auto_level) return;

            Profile.Subtract(upgrade.auto_cost, profile, metacontent);
            Profile.AddXP(upgrade.auto_cost, profile, metacontent);
            unit.auto_level += 1;
            OnTriggerLevelUpAuto(unit, profile, metacontent);
        }

        /// <summary>
        /// XP is credited while the unit still has its old level, so FindUpgrade picks the entry
        /// above it (level 1 for a locked unit at 0) and that entry's cost becomes the XP. Only
        /// then is level set to 1. Nothing is subtracted here.
        /// </summary>
        public static void UnlockUnit(string unitName, PlayerProfileData profile, MetaContentParser metacontent)
        {
            ServiceMessages.Unit unit = FindUnit(unitName, profile);

            AddXP(profile, metacontent, unit.name);

            Sponsored.removeSponsored(unitName, profile, metacontent);
            unit.level = 1;
            unit.isNew = true;
            // When unlocked_heroes is null the name is not recorded.
            if (profile.pub.unlocked_heroes != null) profile.pub.unlocked_heroes.Add(unitName);
            // Must follow the level assignment, since UnlockTotemUnits returns early for a totem
            // still at level 0.
            if (metacontent.unitsData[unitName].category == Category.Invoker)
                UnlockTotemUnits(unitName,profile,metacontent);
            OnTriggerLevelUpUnit(unit, profile, metacontent);
        }

        /// <summary>
        /// Sets the tower and minion entries named in metacontent.totems to level 1 and fires a
        /// level trigger for each; does nothing for a totem at level 0.
        /// </summary>
        public static void UnlockTotemUnits(string unitName, PlayerProfileData profile, MetaContentParser metacontent){
            ServiceMessages.Unit totem = FindUnit(unitName, profile);
            if(totem.level == 0) return;
            
            // Unlock tower unit
            string towerName = metacontent.totems[totem.name].tower;
            ServiceMessages.Unit tower = FindUnit(towerName, profile, true);
            tower.level = 1;
            OnTriggerLevelUpUnit(tower, profile, metacontent);

            // Unlock minion unit
            string minionName = metacontent.totems[totem.name].minion;
            ServiceMessages.Unit minion = FindUnit(minionName, profile, true);
            minion.level = 1;
            OnTriggerLevelUpUnit(minion, profile, metacontent);
        }

        /// <summary>
        /// The XP equals the cost of the entry FindUpgrade picks for the unit's current levels.
        /// </summary>
        private static void AddXP(PlayerProfileData profile, MetaContentParser metacontent, string unit_name)
        {
            Upgrade upgrade = FindUpgrade(unit_name, profile, metacontent);
            Profile.AddXP(upgrade.cost, profile, metacontent);
        }

        /// <summary>
        /// Clears the isNew flag that UnlockUnit sets.
        /// </summary>
        public static void UnitIsNotNew(string unitName, PlayerProfileData profile)
        {
            ServiceMessages.Unit unit = FindUnit(unitName, profile);
            unit.isNew = false;
        }

        public static bool IsUpgradeReady(PlayerProfileData profile, MetaContentParser metacontent)
        {
            return true;
        }

        #region Triggers

        /// <summary>
        /// Generic "upgrade" event with value 1, the unit's three levels and a units snapshot from
        /// the profile. Each level trigger below ends by calling it, so every level change sends
        /// two events.
        /// </summary>
        static void OnTriggerUpgrade(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {

            TriggerContext context = new TriggerContext();
            context.trigger = "upgrade";
            context.value = 1;
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("auto_level", unit.auto_level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent);

            Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
        }

        /// <summary>
        /// The level is reported under "level" and under the unit's own name as well, so a quest
        /// can match one specific unit.
        /// </summary>
        static void OnTriggerLevelUpUnit(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            
            TriggerContext context = new TriggerContext();
            context.trigger = "upgrade_level";
            context.value = unit.level;
            context.contextValues.Add(unit.name, unit.level);
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("auto_level", unit.auto_level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent);

            Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
            OnTriggerUpgrade(unit, profile, metacontent);
        }

        /// <summary>
        /// Same shape, with auto_level as the value.
        /// </summary>
        static void OnTriggerLevelUpAuto(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = "upgrade_auto";
            context.value = unit.auto_level;
            context.contextValues.Add(unit.name, unit.auto_level);
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("auto_level", unit.auto_level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent);

            Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
            OnTriggerUpgrade(unit, profile, metacontent);
        }

        /// <summary>
        /// Same shape, with power_level as the value.
        /// </summary>
        static void OnTriggerLevelUpPower(ServiceMessages.Unit unit, PlayerProfileData profile, MetaContentParser metacontent)
        {
            TriggerContext context = new TriggerContext();
            context.trigger = "upgrade_power";
            context.value = unit.power_level;
            context.contextValues.Add(unit.name, unit.power_level);
            context.contextValues.Add("level", unit.level);
            context.contextValues.Add("auto_level", unit.auto_level);
            context.contextValues.Add("power_level", unit.power_level);
            context.with = TriggerContext.UnitsFromProfile(profile, metacontent);

            Quests.OnTrigger(EGameMode.None, profile, metacontent, context);
            Achievements.OnTrigger(EGameMode.None, profile, metacontent, context);
            OnTriggerUpgrade(unit, profile, metacontent);
        }

        #endregion

        /// <summary>
        /// Runs in order: drops units missing from content and moves disabled ones to
        /// disabled_units, then moves re-enabled ones back. Next it prunes orphan totem units and
        /// calls Fill. Last, it clears a pending upgrade whose unit is not present at level above
        /// zero. Each loop walks backwards so RemoveAt does not shift indices not yet visited.
        /// </summary>
        internal static void ValidateProfileUnits(PlayerProfileData profile, MetaContentParser content)
        {
            var unitsData = content.unitsData.Select(p => p.Value);

            //delete units that have been disabled while we were not playing from profile
            for (int i = profile.units.Count - 1; i >= 0; i--)
            {
                var data = unitsData.FirstOrDefault(d => d.id == profile.units[i].name);
                if (data == null)
                    profile.units.RemoveAt(i);
                else if (data.disabled == true) {
                    // A unit moved here is visited again by the next loop but stays, since its
                    // data is still disabled.
                    profile.disabled_units.Add(profile.units[i]);
                    profile.units.RemoveAt(i);
                }
            }

            //recover units that have been enabled while we were not playing
            for (int i = profile.disabled_units.Count - 1; i >= 0; i--)
            {
                UnitData data = unitsData.FirstOrDefault(d => d.id == profile.disabled_units[i].name);

                if (data == null)
                    profile.disabled_units.RemoveAt(i);
                else if (data.disabled == false) {
                    profile.units.Add(profile.disabled_units[i]);
                    profile.disabled_units.RemoveAt(i);
                }
            }
            //delete the totem units without their totem
            var current = profile.units.Union(profile.disabled_units).Select(u => u.name).Where(u => content.unitsData[u].category == Category.Invoker);
            // current is a lazy query, so it is re-run for every totem unit examined.
            for (int i = profile.totem_units.Count - 1; i >= 0; i--)
            {
                var data = unitsData.FirstOrDefault(d => d.id == profile.totem_units[i].name);
                var name = profile.totem_units[i].name;
                // A totem unit survives only if its own data exists and some Invoker in units or
                // disabled_units lists it as minion or tower.
                if (data == null || !current.Select(u => content.totems[u]).Where(t => t.minion == name || t.tower == name).Any())
                    profile.totem_units.RemoveAt(i);
            }
            Fill(profile, content);
            //delete upgrade if not available
            var availableUnits = profile.units.Where(u => u.level > 0).Select(u => u.name);
            if (profile.unit_upgrade != null)
            {
                // Only units above level zero count, so an upgrade on a locked or removed unit is
                // dropped.
                if (!availableUnits.Contains(profile.unit_upgrade.unit))
                {
                    if (!string.IsNullOrEmpty(profile.unit_upgrade.upgrade_id))
                    {
                        var upgrade = content.upgrades.ContainsKey(profile.unit_upgrade.upgrade_id) ? content.upgrades[profile.unit_upgrade.upgrade_id] : null;
                        // The bundle is looked up under the upgrade's id. When both exist it is
                        // rewarded before the pending upgrade is cleared; otherwise nothing is
                        // given.
                        var bundle = upgrade == null ? null : content.bundles.ContainsKey(upgrade.id) ? content.bundles[upgrade.id] : null;
                        if (bundle != null) Profile.Reward(bundle, profile, content);
                    }
                    profile.unit_upgrade = null;
                }
            }

        }

        /// <summary>
        /// Dps, Support and Tank give Champion, the three Titan categories give Titan, Invoker
        /// gives Totem, and any other category falls back to Champion.
        /// </summary>
        public static Tier GetTier(string unit, MetaContentParser content)
        {
            switch (content.unitsData[unit].category)
            {
                case Category.Dps:
                case Category.Support:
                case Category.Tank:
                    return Tier.Champion;
                case Category.TitanDps:
                case Category.TitanSupport:
                case Category.TitanTank:
                    return Tier.Titan;
                case Category.Invoker:
                    return Tier.Totem;
            }
            return Tier.Champion;
        }

        /// <summary>
        /// Lazily yields, for each unlockOrder entry with throws of 0, its token at index
        /// unlock_preset, so the preset selects which token of each entry is used.
        /// </summary>
        internal static IEnumerable<string> StartingUnits(PlayerProfileData profile, MetaContentParser metacontent)
        {
            return metacontent.unlockOrder.Where(r => r.throws == 0).Select(r => r.tokens.ElementAtChecked(profile.unlock_preset));
        }

        /// <summary>
        /// Sorts by each unit's order in unitsData, ascending; List.Sort is not stable, so equal
        /// orders may swap.
        /// </summary>
        static void Sort(PlayerProfileData profile, MetaContentParser content)
        {
            profile.units.Sort((a, b) => content.unitsData[a.name].order.CompareTo(content.unitsData[b.name].order));
        }
    }
}
