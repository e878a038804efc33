/*
 * Maintains the player's hero line-ups: MAX_ARMIES armies, each with ARMY_SIZE slots. OnArmyUpdate
 * applies a requested line-up, equipping sponsored heroes and backing up the army's previous
 * non-sponsored heroes; OnArmySelect switches the active army. CreateNew and Validate normalise
 * the list to exactly three armies of five slots and clear duplicates. lastArmyValidation then
 * refills each slot with an owned hero of the tier the slot demands: slot 0 Totem, slot 4 Titan,
 * the rest Champion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Common;
using ServiceMessages;
using InGame.Utils;

namespace Model
{
    public class Army
    {
        public const int MAX_ARMIES = 3;
        public const int ARMY_SIZE = 5;

		public const string UPDATE = "ArmyUpdate";
		public const string SELECT = "ArmySelect"; 

		/// <summary>
		/// A non-sponsored unit below level 1 aborts the whole update without saving the line-up,
		/// though sponsored heroes handled earlier in the loop stay equipped.
		/// </summary>
		public static void OnArmyUpdate(Message m, PlayerProfileData playerProfile, MetaContentParser content)
		{
			ArmyUpdate request = new ArmyUpdate();
			request.ParseFromMessage(m);

			foreach (string id in request.heroes) {
				var unit = Model.Unit.FindUnit (id, playerProfile);
				if (Sponsored.CanEquip (playerProfile, content, unit.name)) {
					Sponsored.setEquipped (playerProfile, unit.name, true);
					// Runs before the stored line-up is replaced below, so the backup captures the
					// army's previous heroes.
					BackupArmy (request.index, playerProfile, content);
				} else if (unit.level < 1) {
					return;
				}
			}

			playerProfile.armies [request.index].heroes = new List<string> (request.heroes);
		}

		/// <summary>
		/// Copies each non-sponsored hero of the stored army into the same slot of previous_army;
		/// slots holding sponsored heroes keep what the backup already had.
		/// </summary>
		private static  void BackupArmy(int army, PlayerProfileData playerProfile, MetaContentParser content ){
			int i = 0;
			foreach(var heroID in playerProfile.armies[army].heroes){
				if (!Sponsored.IsSponsored (playerProfile, content, heroID)){
					playerProfile.sponsored.previous_army [army].heroes [i] = heroID;
				}

				i++;
			}
		}

		public static void OnArmySelect(Message m, PlayerProfileData  playerProfile)
		{
			// The first integer argument of the message becomes the current army index.
			var index=m.GetInt(0);
			playerProfile.currentArmy=index;
		}

        /// <summary>
        /// Every army starts as a copy of the first ARMY_SIZE starting units, each in its own list
        /// so editing one army leaves the others unchanged; Validate then fixes tiers.
        /// </summary>
        internal static void CreateNew(PlayerProfileData profile, MetaContentParser metacontent)
        {
            var units = Unit.StartingUnits(profile, metacontent);
            var pack = new ServiceMessages.Army() {
                heroes = units.Take(ARMY_SIZE).ToList()
            };
            profile.armies = Enumerable.Range(0, MAX_ARMIES).Select(_ => new ServiceMessages.Army() { heroes = new List<string>(pack.heroes) }).ToList();
            Validate(profile, metacontent);
        }

        internal static void Validate(PlayerProfileData profile, MetaContentParser metacontent)
        {
            if (profile.armies == null) {
                profile.armies = new List<ServiceMessages.Army>();
            }

            // New armies get an empty heroes list with capacity only; the padding loop below fills
            // it with nulls.
            for (int i = profile.armies.Count; i < MAX_ARMIES; i++) {
                profile.armies.Add(new ServiceMessages.Army {
                    heroes = new List<string>(ARMY_SIZE)
                });
            }

            while (profile.armies.Count > MAX_ARMIES) {
                profile.armies.RemoveAt(profile.armies.Count - 1);
            }

            foreach (var army in profile.armies) {
                // Duplicate clearing keeps the last occurrence: e.g. [A,B,A] becomes [null,B,A],
                // and the null slot is refilled during tier validation.
                for (int i = 0; i < army.heroes.Count - 1; ++i) {
                    if (army.heroes.Skip(i + 1).Contains(army.heroes[i])) {
                        army.heroes[i] = null;
                    }
                }
                // Pads with nulls, then trims, so each army has exactly ARMY_SIZE slots before
                // tier validation.
                for (int i = army.heroes.Count; i < ARMY_SIZE; i++) {
                    army.heroes.Add(null);
                }
                while (army.heroes.Count > ARMY_SIZE) {
                    army.heroes.RemoveAt(army.heroes.Count - 1);
                }
                army.heroes = lastArmyValidation(army.heroes, profile, metacontent);

            }
        }

        /// <summary>
        /// Changes the given list in place and returns that same list.
        /// </summary>
        internal static List<string> lastArmyValidation(List<string> heroes, PlayerProfileData profile, MetaContentParser metacontent)
        {
            // Only units above level 0 count as owned candidates; the query is lazy and
            // re-evaluated at each use.
            var units=profile.units.Where(u => u.level>0);
            for (int i=0;i<heroes.Count;i++)
            {
                Unit.Tier tier;
                switch (i)
                {
                    case 0:
                        tier = Unit.Tier.Totem;
                        break;
                    case 4:
                        tier = Unit.Tier.Titan;
                        break;
                    default:
                        tier = Unit.Tier.Champion;
                        break;
                }
                var hero=heroes[i];
                // A slot is replaced when it is empty, when its hero is neither owned nor an
                // equippable sponsored unit, or when the hero's tier doesn't match the slot.
                if (hero == null || (!units.Any(u => u.name == hero) && !profile.sponsored.units.Any(s => s.canEquip && s.name == hero)
                        || Unit.GetTier(profile.units.Find(o => o.name == hero).name, metacontent) != tier))
                {
                    var filteredUnits = units.Where(u => Model.Unit.GetTier(u.name, metacontent) == tier);
                    // Prefers a unit of the right tier not already in the line-up, else the first
                    // of that tier even if duplicated; with no unit of that tier the slot keeps
                    // its old value.
                    var changedUnit = (filteredUnits.FirstOrDefault(u => !heroes.Contains(u.name)) ?? filteredUnits.FirstOrDefault());
                    if (changedUnit != null) heroes[i] = changedUnit.name;
                }
            }
            return heroes;
        }
    }
}
