/*
 * Keeps the profile's per-player achievement records in step with the achievement definitions in
 * content, and moves them from progress to completion to claim. FillNew and
 * ValidateProfileAchievements build or repair the list so each content definition has a record,
 * sorted by id. OnTrigger advances incomplete records through the quest condition logic and caps
 * them at their goal. Claim pays a completed, unclaimed record's reward. Claim, CanClaim and
 * MarkAsSeen address records by list index, so callers rely on the order Fill sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Common;
using ServiceMessages;

namespace Model{
	public class Achievements
	{
		public const string CLAIM = "AchievementsClaim";
		public const string MARK_SEEN = "AchievementsMarkSeen";

		/// <summary>
		/// Pre-sizes the list to the number of definitions, then Fill adds a zero-valued record for
		/// each and sorts them by id.
		/// </summary>
		public static void FillNew(PlayerProfileData profile, MetaContentParser content){
			profile.achievements = new List<ServiceMessages.Achievement>(content.achievements.Count);
			Fill(profile, content);
		}



		/// <summary>
		/// An index at or beyond the number of content definitions returns false; otherwise the
		/// profile record in that slot decides.
		/// </summary>
		public static bool CanClaim(PlayerProfileData profile, MetaContentParser content, int index)
		{
			var total = content.achievements.Count;
			if (index >= total)
				return false;
			return CanClaim(profile.achievements[index]);
		}
		/// <summary>
		/// Claimable means completed but not yet claimed, so a record pays out at most once.
		/// </summary>
		public static bool CanClaim(ServiceMessages.Achievement achievement)
		{
			return (!achievement.claimed) && achievement.completed;
		}
		public static int GetGoal(ServiceMessages.Achievement achievement, MetaContentParser content)
		{
			return GetGoal(content.achievements[achievement.id], content);
		}
		/// <summary>
		/// The goal is the repeat count of the achievement's condition; a null definition or a
		/// condition missing from content gives 0, which OnTrigger reaches on the next trigger once
		/// the value is at least 0.
		/// </summary>
		public static int GetGoal(Model.Achievement achievement, MetaContentParser content)
		{
			return (achievement != null && content.conditions.ContainsKey(achievement.condition)) ? content.conditions[achievement.condition].repeat : 0;
		}

		/// <summary>
		/// Sets claimed before paying, and takes the reward from the content definition looked up
		/// by the record's id rather than by index.
		/// </summary>
		public static void Claim(PlayerProfileData profile, MetaContentParser content, int index)
		{	
			if (!CanClaim(profile, content, index)){
				return;
			}

			ServiceMessages.Achievement record = profile.achievements[index];
			record.claimed = true;
			Model.Profile.Reward(content.achievements[record.id].reward, profile, content);
		}

		/// <summary>
		/// Each incomplete record has its value advanced by Quests.UpdateCondition with an empty
		/// quest parameter list, then is capped and completed; e.g. goal 10 and value rising to 12
		/// stores 10 and sets completed.
		/// </summary>
		public static void OnTrigger(EGameMode gameMode, PlayerProfileData profile, MetaContentParser content, TriggerContext context) {
			foreach(ServiceMessages.Achievement achievement in profile.achievements) {
				var achievementData = content.achievements[achievement.id];
				if (achievement.completed) continue;
				int goal = GetGoal(achievementData, content);
				Quests.UpdateCondition(gameMode, content, profile, new List<QuestParameter>(), context, achievementData.condition, ref achievement.value,null);
				if (achievement.value >= goal) {
					achievement.value = goal;
					achievement.completed = true;
				}
			}
		}
		#region Validator temp
		/// <summary>
		/// Walks backwards so RemoveAt doesn't shift records still to be visited; drops records
		/// whose id is gone from content, then Fill adds records for new definitions.
		/// </summary>
		internal static void ValidateProfileAchievements(PlayerProfileData profile, MetaContentParser content)
		{
			for (int i = profile.achievements.Count - 1; i >= 0; --i) {
				var achievement = profile.achievements[i];
				if (!content.achievements.Keys.Contains(achievement.id)) {
					profile.achievements.RemoveAt(i);
				}
			}
			Fill(profile, content);
		}

		private class CompareAchievementsByID : IEqualityComparer<ServiceMessages.Achievement> 
		{
		    public bool Equals(ServiceMessages.Achievement a, ServiceMessages.Achievement b)
		    {
		        return a.id == b.id;
		    }
		    public int GetHashCode(ServiceMessages.Achievement a)
		    {
		        return a.GetHashCode();
		    }
		}
		/// <summary>
		/// Snapshots the existing ids first, adds a zero-valued record for each content id not
		/// among them, and re-sorts by id only when something was added.
		/// </summary>
		private static void Fill(PlayerProfileData profile, MetaContentParser content)
		{
			var profileAchievementIDs = profile.achievements.Select(a => a.id).ToArray();
			var changedDictionary = false;
			foreach(var p in content.achievements){
				if (!profileAchievementIDs.Contains(p.Key)) {
					changedDictionary = true;
					profile.achievements.Add(new ServiceMessages.Achievement(){ id = p.Value.id, value = 0 });
				}
			}
			if (changedDictionary) {
				profile.achievements.Sort((a,b) => { return a.id.CompareTo(b.id); });
			}
		}
		#endregion

		#region local notifications logic
		/// <summary>
		/// The slot is a position in the profile list, not an achievement id.
		/// </summary>
		internal static void MarkAsSeen(PlayerProfileData profile, int slot, bool seen)
		{
			profile.achievements[slot].seen = seen;
		}
		#endregion
	}
}
