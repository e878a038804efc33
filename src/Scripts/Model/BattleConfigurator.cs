/*
 * Picks a random battle scene for a match: only scenes in the "Battle" group whose unlock level is
 * at most the lowest player level qualify.
 */
using Lanes;
using ServiceMessages;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using InGame.Utils;
using Common;
namespace Lanes {

	internal static class BattleConfigurator 
	{
		public static BattleConfig CreateConfig(this IEnumerable<PlayerProfileData> players, MetaContentParser content)
		{		
			var groupId="Battle";
			
			// The lowest level among the players; with no players it is 0, so only scenes
			// unlocking at level 0 or below qualify.
			var minLevel = players.Any() ? Model.Profile.GetLevel(players.OrderBy(p => Model.Profile.GetLevel(p, content)).First(), content) : 0;
			
			return new BattleConfig()
			{ 
				sceneId= content.scenes
					.Where(s => s.Value.group == groupId && s.Value.unlock_by_level <= minLevel)
					.ElementAtChecked(new System.Random().Next()).Key
			};	
		}
		/// <summary>
		/// Same selection, with the minimum level given directly.
		/// </summary>
		public static BattleConfig CreateConfig(int minLevel, MetaContentParser content)
		{		
			var groupId="Battle";
			
			return new BattleConfig()
			{ 
				sceneId= content.scenes
					.Where(s => s.Value.group == groupId && s.Value.unlock_by_level <= minLevel)
					.ElementAtChecked(new System.Random().Next()).Key
			};	
		}
	}
}
