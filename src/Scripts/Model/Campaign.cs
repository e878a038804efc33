/*
 * Tracks progress through the PVE campaign as a profile list of per-battle statuses, indexed by
 * the numeric battle id from content. Fight moves a battle from Fight to Claim and unlocks the
 * next one. Claim pays the reward, marks the battle Completed and, for hero battles, queues a
 * guaranteed gacha for that hero. Validate repairs the list so it covers every content battle and
 * leaves at most one battle in Fight.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;
using System;

namespace Model
{
	public class Campaign
	{

		public const string FIGHT = "Campaign.Fight";
		public const string CLAIM = "Campaign.Claim";

		public enum Status : int
		{
			Locked = 0,
			Fight = 1,
			Claim = 2,
			Completed = 3,
			Hidden = 4
		}

		/// <summary>
		/// battleId must be a content key and must also parse as an integer index into the profile
		/// list.
		/// </summary>
		public static void Fight(string battleId, PlayerProfileData  profile, MetaContentParser content) {
			if (!content.campaignPVE.ContainsKey(battleId))
				return;
			int id = int.Parse(battleId);

			CampaignBattle battle = profile.campaignBattles [id];

			if (battle.status == Status.Fight)
				battle.status = Status.Claim;

			// Unlocks only the next battle, and only while it is still Locked; this runs whatever
			// status the current battle had.
			if (id + 1 < profile.campaignBattles.Count && profile.campaignBattles [id + 1].status == Status.Locked)
				profile.campaignBattles [id + 1].status = Status.Fight;


		}

		/// <summary>
		/// The reward is paid only from Claim status, and the status then becomes Completed, so a
		/// repeated call returns early.
		/// </summary>
		public static void Claim(string battleId, PlayerProfileData  profile, MetaContentParser content) {
			if (!content.campaignPVE.ContainsKey(battleId))
				return;
			int id = int.Parse(battleId);

			CampaignBattle record = profile.campaignBattles [id];
			if (record.status != Campaign.Status.Claim)
				return;					
	
			MetaContentParser.CampaignBattle battle = content.campaignPVE [battleId];
			Profile.Reward (battle.reward,profile,content);

			record.status = Status.Completed;

			if (!string.IsNullOrEmpty(battle.hero)) {
				// Finds the guaranteed box whose token equals the battle's hero; First throws if
				// none matches.
				var gacha = new ServiceMessages.Gacha() 
				{
					type = "Guaranteed",
					guaranteed_id = content.guaranteedboxes.Values.Where(b => b.token == battle.hero).First().id,
					guaranteed_tier = 0
				};
				profile.gachas.Add(gacha);
			}
		}

		/// <summary>
		/// Returns -1 when no battle is in Fight status.
		/// </summary>
		public static int getCurrentMission(PlayerProfileData profile) {
			return profile.campaignBattles.FindIndex(x => x.status == Status.Fight);
		}

		public static bool isHero(int num, MetaContentParser content) {
			string num2 = num.ToString ();
			return !string.IsNullOrEmpty (content.campaignPVE [num2].hero);
		}
		public static bool isLocked(PlayerProfileData profile, int num) {
			return profile.campaignBattles [num].status==Status.Locked;
		}

		public static void Validate(PlayerProfileData profile, MetaContentParser content) {
			if (profile.campaignBattles == null) {
				profile.campaignBattles = new List<CampaignBattle>();
			}

			while (profile.campaignBattles.Count < content.campaignPVE.Count) {
				CampaignBattle cb = new CampaignBattle ();
				cb.status = Status.Locked;
				profile.campaignBattles.Add (cb);
			}

			// With 3 or more battles played, the first three campaign battles in Locked or Fight
			// become Completed; ones in Claim or Hidden keep their status.
			if (profile.numBattles >= 3) {
				for (int i = 0; i < 3; i++) {
					if (profile.campaignBattles [i].status == Status.Locked || profile.campaignBattles [i].status == Status.Fight)
						profile.campaignBattles [i].status = Status.Completed;
				}
			}

			// Battle 0 is always Completed.
			profile.campaignBattles [0].status = Status.Completed;

			// If nothing is in Fight, the first Locked battle becomes the one to fight.
			if (profile.campaignBattles.Where (b => b.status == Status.Fight).Count () == 0) {
				CampaignBattle reset = profile.campaignBattles.FirstOrDefault (p => p.status == Status.Locked);
				if (reset != null)
					reset.status = Campaign.Status.Fight;
			}
			// Keeps only the first Fight battle; e.g. [Completed, Fight, Locked, Fight] becomes
			// [Completed, Fight, Locked, Locked].
			profile.campaignBattles.SkipWhile (b => b.status != Status.Fight).Skip (1)
				.Where (b => b.status == Status.Fight)
				.ToList ().ForEach (b => b.status = Status.Locked);

			// numBattles never decreases and is at least the number of battles in Claim or
			// Completed.
			profile.numBattles = Math.Max (profile.numBattles,
				profile.campaignBattles.Where (c => (c.status == Status.Claim || c.status == Status.Completed)).Count ());
				
		}
	}
}
