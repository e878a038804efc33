/*
 * Ranks run from MAX_RANK 25 down to 1 in leagues of five, and rank 0 lies outside any league and
 * never gains or loses stars. AddStar and LoseStar move stars and ranks. Reaching a better rank
 * calls UnlockReward, and ClaimReward later pays that rank's reward once. ranking_rewards is
 * indexed by rank number and is kept at the size of content.rankStars by FillFirstTime and
 * ValidateNumOfRankRewards. ComputeELO is a separate rating update.
 */
using System;
using ServiceMessages;
using Common;
using Lanes;

namespace Model
{	
	public class Rank
	{
		public const double DEFAULT_ELO	  = 1200.0;

		public const double ELO_TIER_1	  = 2100.0;
		public const double ELO_TIER_2	  = 2400.0;
		
		public const double ELO_K_TIER_0  = 32.0;
		public const double ELO_K_TIER_1  = 24.0;
		public const double ELO_K_TIER_2  = 16.0;
		
		public const double ELO_SLOPE	  = 400.0;
		public const double ELO_MINIMUM_DELTA = 0.0;
		
		public const int LEAGUES = 5;
		public const int RANKS = 5;
		public const int MAX_RANK = 25;
		
		public const string CAN_CLAIM = "CanClaim";
		public const string CLAIM = "Claim";
		
		/// <summary>
		/// K is 32 up to 2100, 24 above 2100 up to 2400, and 16 above 2400. Example: both players
		/// at 1200 and A wins, so the expected score is 0.5, A gains 16 to reach 1216, and B drops
		/// to 1184.
		/// </summary>
		public static void ComputeELO( double eloA, double eloB, double scoreA, double scoreB, out double newEloA, out double newEloB )
		{
			// 0 for lost, 1 for win, 0.5 for draw
			double playerA_score = ( scoreA > scoreB ) ? 1.0 : ( ( scoreA < scoreB ) ? 0.0 : 0.5 );
			double playerB_score = 1.0 - playerA_score;
			
			double playerA_expected_score = 1/( 1 + Math.Pow( 10, ( eloB - eloA ) / ELO_SLOPE ) );
			double playerB_expected_score = 1 - playerA_expected_score;
			
			double K_A = ( eloA > ELO_TIER_2 ) ? ELO_K_TIER_2 : ( ( eloA > ELO_TIER_1 ) ? ELO_K_TIER_1 : ELO_K_TIER_0 );
			double K_B = ( eloB > ELO_TIER_2 ) ? ELO_K_TIER_2 : ( ( eloB > ELO_TIER_1 ) ? ELO_K_TIER_1 : ELO_K_TIER_0 );

			double deltaA = K_A * ( playerA_score - playerA_expected_score );
			double deltaB = K_B * ( playerB_score - playerB_expected_score );
			
			// With ELO_MINIMUM_DELTA at 0 the Max changes nothing. A zero delta stays zero because
			// Math.Sign gives 0.
			newEloA = eloA + Math.Max( Math.Abs( deltaA ), ELO_MINIMUM_DELTA ) * Math.Sign( deltaA );
			newEloB = eloB + Math.Max( Math.Abs( deltaB ), ELO_MINIMUM_DELTA ) * Math.Sign( deltaB );
		}
		
		/// <summary>
		/// A reward is claimable only if the rank defines an instant reward, it is unlocked and not
		/// yet claimed, and the rank is no worse than initial_season_rank. Both rankStars (keyed by
		/// the rank as a string) and ranking_rewards must cover the rank.
		/// </summary>
		public static bool canClaimReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			if (content.rankStars[rank.ToString()].instant_reward == null) return false;
			if (!profile.ranking_rewards[rank].unlocked) return false;
			if (profile.ranking_rewards[rank].claimed) return false;
			if (rank > profile.initial_season_rank) return false;
			
			return true;
		}
		
		public static void ClaimReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			// Because the checks run again here, calling this again after a claim does nothing.
			if (!canClaimReward(profile, content, rank)) return;
			
			profile.ranking_rewards[rank].claimed = true;
			Profile.Reward(content.rankStars[rank.ToString()].instant_reward, profile, content);
		}

		/// <summary>
		/// Stars build up at the current rank. On reaching that rank's star count, stars reset to
		/// 0, the rank number drops by one (a promotion), and the new rank's reward may unlock.
		/// </summary>
		public static void AddStar( PlayerProfileData profile, MetaContentParser metaContent )
		{
			if( profile.pub.rank > 0 ) 
			{
				profile.stars ++;
				if( profile.stars >= metaContent.rankStars[profile.pub.rank.ToString() ].stars ) 
				{
					profile.stars = 0;
					profile.pub.rank --;
					
					UnlockReward( profile, metaContent, profile.pub.rank );
				}
			}
		}

		/// <summary>
		/// Going below zero stars demotes the player one rank, with stars set one below the new
		/// rank's count. This does not happen if the demotion would cross a league boundary.
		/// Example: 12 to 13 stays in league 3 and goes through, while 10 to 11, or 25 to 26, is
		/// blocked and stars stay at 0.
		/// </summary>
		public static void LoseStar( PlayerProfileData profile, MetaContentParser metaContent )
		{
			int rank = profile.pub.rank;
			if( rank > 0 ) 
			{
				profile.stars --;
				if( profile.stars < 0 ) 
				{
					if ( GetNumLeague( rank + 1) != GetNumLeague(rank) )
					{
						profile.stars = 0;	// DO NOT DECREASE RANK BY LEAGUE
					}
					else 
					{
						profile.pub.rank ++;
						profile.stars = metaContent.rankStars[profile.pub.rank.ToString()].stars - 1;
					}
				}
			}
		}
		
		/// <summary>
		/// Unlocks a reward only for the rank currently held, and only when that rank is strictly
		/// better than initial_season_rank. An unlocked entry is left as it is.
		/// </summary>
		public static void UnlockReward(PlayerProfileData profile, MetaContentParser content, int rank)
		{
			if (content.rankStars[rank.ToString()].instant_reward == null) return;
			if (profile.pub.rank != rank) return;
			if (rank >= profile.initial_season_rank) return;
			if (profile.ranking_rewards[rank].unlocked) return;

			profile.ranking_rewards[rank].unlocked = true;
		}
		
		/// <summary>
		/// Example: ranks 1 to 5 give league 1, 6 to 10 give league 2, 25 gives league 5, and 0
		/// gives 0.
		/// </summary>
		public static int GetNumLeague(int rank)
		{
			if (rank!=0){
				return ((rank - 1) /5) + 1;
			}else
				return 0;
		}
		
		/// <summary>
		/// Example: rank 7 is in league 2, so 5 - (10 - 7) = 2. Rank 0 gives 0.
		/// </summary>
		public static int GetRankInLeague(int rank)
		{
			int num = GetNumLeague(rank);
			int r = 5 - ((num * 5) - rank);
			
			return r;
		}
		
		/// <summary>
		/// Rank 0 maps to position 0, so it matches no case and returns an empty string.
		/// </summary>
		public static string ConvertRankToRomanNumbers(int rank)
		{
			string res = string.Empty;
			
			switch (GetRankInLeague(rank)){
				case 1:
					res = "I";
					break;
				case 2:
					res = "II";
					break;
				case 3:
					res = "III";
					break;
				case 4:
					res = "IV";
					break;
				case 5:
					res = "V";
					break;
			}
			
			return res;
		}
		
		/// <summary>
		/// An initial_season_rank of 0 counts as unset. Padding makes the list at least numRanks
		/// long, so the call into ValidateNumOfRankRewards cannot recurse back here again.
		/// </summary>
		public static void FillFirstTime(PlayerProfileData profile, MetaContentParser content)
		{
			if (profile.initial_season_rank == 0)
				profile.initial_season_rank = profile.pub.rank;
			
			int numRanks = content.rankStars.Count;
      while (profile.ranking_rewards.Count < numRanks) {
        var ranking_reward = new RankingRewards();
        ranking_reward.claimed = false;
        ranking_reward.unlocked = false;
        profile.ranking_rewards.Add(ranking_reward);
      }

			ValidateNumOfRankRewards(profile, content);
		}
		
		public static void ValidateNumOfRankRewards(PlayerProfileData profile, MetaContentParser content)
		{
			int numRanks = content.rankStars.Count;
			
			if (profile.ranking_rewards.Count > numRanks) {
        // Extra entries are cut from the end, so the indices of lower ranks keep their rewards.
        profile.ranking_rewards.RemoveRange(numRanks, profile.ranking_rewards.Count - numRanks);
      }
			if (profile.ranking_rewards.Count < numRanks) {
        FillFirstTime(profile, content);
      }
		}
		
		/// <summary>
		/// Clamps all three stored ranks to MAX_RANK before fixing the reward list size.
		/// </summary>
		public static void Validate(PlayerProfileData profile, MetaContentParser content)
		{
			if (profile.last_season_rank > MAX_RANK)
				profile.last_season_rank = MAX_RANK;
			if (profile.pub.rank > MAX_RANK)
				profile.pub.rank = MAX_RANK;
			if (profile.initial_season_rank > MAX_RANK)
				profile.initial_season_rank = MAX_RANK;
			ValidateNumOfRankRewards(profile, content);
		}
		
		/// <summary>
		/// Sets the new baseline and relocks every reward; the list length is left as it is.
		/// </summary>
		public static void RestartSeason(PlayerProfileData profile, MetaContentParser content, int initial_rank)
		{
			profile.initial_season_rank = initial_rank;
			for (int i=0; i<profile.ranking_rewards.Count; i++){
				profile.ranking_rewards[i].unlocked = false;
				profile.ranking_rewards[i].claimed = false;
			}
		}
	}
}
