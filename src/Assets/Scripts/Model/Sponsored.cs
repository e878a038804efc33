/*
 * Keeps per-profile state for temporarily lent heroes, gated by the SPONSORED_FEATURE global. The
 * state is a short list of sponsored units on profile.sponsored, each with canEquip and isEquipped
 * flags and levels copied from the player's strongest units. GetNewSponsoredHeroes draws the
 * heroes, either configured names or random level-0 champions. SetReadytoEquip and CanEquip then
 * control equipping against a use limit. The restore methods overwrite army hero lists from the
 * per-army snapshot in previous_army, so that snapshot must hold the army as it was before a
 * sponsored hero was placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;
using UnityEngine;
using Random = System.Random;

namespace Model
{
    public class Sponsored
    {
        /// <summary>
        /// String identifiers exposed for callers; nothing in this class reads them.
        /// </summary>
        public const string IS_SPONSORED = "isSponsored";
        public const string SPONSORED_RESTORE = "SponsoredRestore";
        public const string GET_NEW_SPONSORED = "GetNewSponsored";
        public const string IS_READY_TO_EQUIP = "IsReadyToEquip";
        public const string IS_READY_TO_EQUIP_NO_WAIT = "IsReadyToEquipNoWait";
        public const string SET_EQUIPPED = "setEquipped";
        public const string NEW_SPONSORED_READY = "NewSponsoredReady";
        public Sponsored(){}
        
        /// <summary>
        /// Creates the container if missing, then pads previous_army to Army.MAX_ARMIES entries and
        /// each entry's heroes to Army.ARMY_SIZE with "empty", keeping existing entries. The
        /// restore methods index previous_army by army index and slot, so this padding keeps those
        /// lookups in range. Repeat calls change nothing.
        /// </summary>
        public static void Validate(PlayerProfileData profile)
        {
            if (profile.sponsored == null)
            {
                profile.sponsored = new SponsoredHeroes();
            }
            for (int i = profile.sponsored.previous_army.Count; i < Army.MAX_ARMIES; i++)
            {
                profile.sponsored.previous_army.Add(new ServiceMessages.Army());
            }
            for (int i = 0; i < Army.MAX_ARMIES; i++)
            {
                for (int j = profile.sponsored.previous_army[i].heroes.Count; j < Army.ARMY_SIZE; j++)
                {
                    profile.sponsored.previous_army[i].heroes.Add("empty");
                }
            }
        }
        
        public static bool isFeatureActivated(PlayerProfileData profile, MetaContentParser content)
        {
            // Any non-zero value turns the feature on.
            var featureActivated = content.Globals.GetInt("SPONSORED_FEATURE") != 0;
            if (!featureActivated)
            {
                return false;
            }
            // Validate runs only when the container is absent, so a container with short
            // previous_army lists is not padded here. After a true result, callers may dereference
            // profile.sponsored.
            if (profile.sponsored == null)
            {
                Validate(profile);
            } 
            return true;
        }
        
        public static bool IsSponsored(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {
            if (!isFeatureActivated(profile, content))
            {
                return false;
            } 
            // Linear search by name; the first match returns true.
            foreach (var unit in profile.sponsored.units)
            {
                if (unit.name == unit_name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the public checks, this one skips the feature flag and expects profile.sponsored
        /// to exist; an unknown name gives false.
        /// </summary>
        public static bool IsEquipped(PlayerProfileData profile, string unit_name)
        {
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            if (unit == null)
            {
                return false;
            }
            return unit.isEquipped;
        }

        public static void setEquipped(PlayerProfileData profile, string unit_name, bool equipped)
        {
            // An unknown name is ignored without error.
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            if (unit == null)
            {
                return;
            }
            unit.isEquipped = equipped;
        }
        
        public static bool isAvailable(PlayerProfileData profile, MetaContentParser content)
        {
            if (!isFeatureActivated(profile, content))
            {
                return false;
            }
			bool advertAvailable = false;
			// On iOS and Android availability depends on the ads controller reporting an advert;
			// every other platform counts one as always present.
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				advertAvailable = AdsController.instance.isAdvertAvailable();
			}
			else
			{
				advertAvailable = true;
			}
			
            // Uses run out once timesUsed reaches the limit, e.g. limit 3 and timesUsed 3 makes
            // this false.
            var noTimesLeft = profile.sponsored.timesUsed >= Lanes.Content.Globals.GetInt("SPONSORED_LIMIT");
            return advertAvailable && !noTimesLeft;
        }

        public static void SetReadytoEquip(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {
            // Only a listed name with the feature on is flagged; the later lookup repeats the
            // search IsSponsored already made.
            if (!IsSponsored(profile, content, unit_name))
            {
                return;
            }
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            if (unit == null)
            {
                return;
            }
            
            unit.canEquip = true; 
        }

        public static void RestorePreviousArmies(PlayerProfileData profile)
        {
            // Only the currently selected army is restored; SpnosoredHardReset restores all of
            // them.
            RestoreArmyAtIndex(profile, profile.currentArmy);
        }

        private static void RestoreArmyAtIndex(PlayerProfileData profile, int index)
        {
            var anyRestored = false;
            // Each equipped sponsored hero found here is cleared and counts one use, so two
            // equipped heroes in one army add 2 to timesUsed. Because the flags are cleared, a
            // second call finds nothing equipped and leaves the army alone.
            foreach (var hero in profile.armies[index].heroes)
            {
                if (IsEquipped(profile, hero))
                {
                    var unit = profile.sponsored.units.Where((u) => u.name == hero).FirstOrDefault();
                    unit.canEquip = false;
                    unit.isEquipped = false;
                    profile.sponsored.timesUsed++;
                    anyRestored = true;
                }
            }
            if (anyRestored)
            {
                // The whole hero list is replaced by a copy of the snapshot, not only the
                // sponsored slots; the copy keeps the army from sharing a list with previous_army.
                profile.armies[index].heroes = new List<string>(profile.sponsored.previous_army[index].heroes);
            }

        }

        /// <summary>
        /// Equipping needs the feature on, timesUsed below SPONSORED_LIMIT and canEquip set by
        /// SetReadytoEquip; a restore clears canEquip again.
        /// </summary>
        public static bool CanEquip(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {
           
            if (!isFeatureActivated(profile, content))
            {
                return false;
            }    
            if (profile.sponsored.timesUsed >= content.Globals.GetInt("SPONSORED_LIMIT"))
            {
                return false;
            }
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            if (unit == null)
            {
                return false;
            }
            return unit.canEquip;
        }

        public static int GetLevel(PlayerProfileData profile, string unit_name)
        {
            // An unknown name yields level 0.
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            if (unit == null)
            {
                return 0;
            }
            return unit.level;
        }

        public static ServiceMessages.Unit GetUnit(PlayerProfileData profile, string unit_name)
        {
            // Callers pass a name in the sponsored list; the result carries level, power_level and
            // auto_level only, not the name.
            var returnUnit = new ServiceMessages.Unit();
            var unit = profile.sponsored.units.Where((u) => u.name == unit_name).FirstOrDefault();
            returnUnit.level = unit.level;
            returnUnit.power_level = unit.power_level;
            returnUnit.auto_level = unit.auto_level;
			return returnUnit;
        }

        public static void SpnosoredHardReset(PlayerProfileData profile)
        {
            if (profile.sponsored == null)
            {
                return;
            }
            // Armies are restored first, counting uses, because restoring looks up equipped units
            // in the list that is cleared next.
            for (int i = 0; i < Army.MAX_ARMIES; i++)
            {
                RestoreArmyAtIndex(profile, i);
            }

            profile.sponsored.units.Clear();

        }
        public static void GetNewSponsoredHeroes(PlayerProfileData profile, MetaContentParser content)
        {
            // With the feature off, all sponsored state is wiped.
            if (!isFeatureActivated(profile, content))
            {
                SpnosoredHardReset(profile);
                return;
            }
            // Current heroes stay while any exist and their period has not expired; an empty list
            // always triggers a new draw.
            if (profile.sponsored.units.Count > 0 && !ExpiredSponsoredHeroes(profile, content))
            {
                return;
            }
            var targetHero1 = content.Globals.GetString("SPONSORED_HERO_1");
            var targetHero2 = content.Globals.GetString("SPONSORED_HERO_2");
            var excluded_heroes = new List<string>();
            var unitsLevel1 = profile.units.Where((o) => o.level == 0).Count();

            // With at least four level-0 units, the previous heroes are excluded from random picks
            // so the new draw differs; with fewer they may be drawn again. Names are collected
            // here because the hard reset below clears the list.
            if (unitsLevel1 >= 4)
            {
                foreach (var unit in profile.sponsored.units)
                {
                    if (!string.IsNullOrEmpty(unit.name))
                    {
                        excluded_heroes.Add(unit.name);
                    }
                }
             }
            SpnosoredHardReset(profile);
            // One generator serves both picks, and GetRandomSponsoredHero adds each pick to
            // excluded_heroes, so two random slots never give the same name.
            var rnd = new System.Random();
            SetSponsoredHero(targetHero1, excluded_heroes, profile, content, rnd);
            SetSponsoredHero(targetHero2, excluded_heroes, profile, content, rnd);
            // Reset after the hard reset, which may have raised timesUsed through restores;
            // started marks the new period.
            profile.sponsored.timesUsed = 0;
            profile.sponsored.started = System.DateTime.UtcNow;
        }
        
        private static void SetSponsoredHero(string heroname, List<string> excluded_heroes, PlayerProfileData profile, MetaContentParser content, Random rnd)
        {
            // A configured name is added directly, without exclusion or tier checks; an empty name
            // falls back to a random champion.
            if (string.IsNullOrEmpty(heroname))
            {
                GetRandomSponsoredHero(excluded_heroes, profile, content, rnd);
                
            }
            else
            {
                AddNewUnit(heroname, profile);
            }
        }
        private static void GetRandomSponsoredHero(List<string> excluded_heroes, PlayerProfileData profile, MetaContentParser content, Random rnd)
        {
            // Candidates are level-0 champions not excluded. If none remain nothing is added, so
            // the list can hold fewer than two units. With 3 candidates, Next(0, 3) returns 0, 1
            // or 2.
            var champions = profile.units.Where((o) => o.level == 0 && Unit.GetTier(o.name, content) == Unit.Tier.Champion).Select(u => u.name).Except(excluded_heroes);
            if (champions.Any())
            {
                var targetIndex = rnd.Next(0, champions.Count());
                var selectedUnit = champions.ElementAt(targetIndex);
                AddNewUnit(selectedUnit, profile);
                excluded_heroes.Add(selectedUnit);
            }
            
        }
        private static void AddNewUnit(string selectedUnit, PlayerProfileData profile)
        {
            // A new unit cannot be equipped until SetReadytoEquip runs.
            var newUnit = new SponsoredUnit();
            newUnit.name = selectedUnit;
            newUnit.canEquip = false;
            SponsoredUnitLevel(profile, newUnit);
            profile.sponsored.units.Add(newUnit);
        }

        private static bool ExpiredSponsoredHeroes(PlayerProfileData profile, MetaContentParser content)
        {
            var duration = content.Globals.GetInt("SPONSORED_DURATION");
            var lastTime = profile.sponsored.started;
            // The duration is read as seconds: started 10:00:00 with duration 3600 expires once
            // the clock passes 11:00:00.
            var timeToAdd = new TimeSpan(0,0,duration);
            if (lastTime + timeToAdd < System.DateTime.UtcNow)
            {
                lastTime = DateTime.UtcNow;
                return true ;
            }
            return false;
        }

        private static void SponsoredUnitLevel(PlayerProfileData profile , SponsoredUnit sponsoredUnit) 
        {
            // Each maximum is taken separately over units with a non-zero level, so the three
            // values can come from different units. Units (level 5, auto 2, power 1) and (3, 4, 0)
            // give 5, 4, 1; with no such units all stay 0.
            IEnumerable<ServiceMessages.Unit> levelUnits = profile.units.Where((o) => o.level != 0);
            int maxLevel = 0;
            int maxAutoLevel = 0;
            int maxPowerLevel = 0;
            foreach (var unit in levelUnits)
            {
                if (unit.level > maxLevel)
                {
                    maxLevel = unit.level;
                }
                if (unit.auto_level > maxAutoLevel)
                {
                    maxAutoLevel = unit.auto_level;
                }
                if (unit.power_level > maxPowerLevel)
                {
                    maxPowerLevel = unit.power_level;
                }
            }
            sponsoredUnit.level = maxLevel;
            sponsoredUnit.auto_level = maxAutoLevel;
            sponsoredUnit.power_level = maxPowerLevel;
        }

        public static void removeSponsored(string unit, PlayerProfileData profile, MetaContentParser content)
        {
            if (!isFeatureActivated(profile, content))
            {
                return;
            }
            if (!IsSponsored(profile, content, unit)) 
            {
                return;
            }
            // An equipped hero's slot in each army is put back from the snapshot before the unit
            // leaves the list; unlike a restore, no use is counted.
            if (IsEquipped(profile, unit)) 
            {
                for (var i = 0; i < Army.MAX_ARMIES; i++)
                {
                    removeSponsoredInTeam(unit, i, profile);
                }
            }
            var removingUnit = profile.sponsored.units.Where((u) => u.name == unit).FirstOrDefault();
            profile.sponsored.units.Remove(removingUnit);
        }

        private static void removeSponsoredInTeam(string unit, int index, PlayerProfileData profile)
        {
            // Only the first occurrence is replaced, with the snapshot entry at the same slot,
            // which may be "empty".
            int arm_index = profile.armies[index].heroes.FindIndex(u => u == unit);
            if (arm_index != -1)
            {
                profile.armies[index].heroes[arm_index] = profile.sponsored.previous_army[index].heroes[arm_index];
            }
        }
    }
}
