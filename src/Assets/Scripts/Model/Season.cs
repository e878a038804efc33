/*
 * A season number is the time since SEASON_FIRST_DATE divided by SEASON_LENGTH_DAYS. CheckSeason
 * compares the profile's stored season with the current one. When the stored season is behind, it
 * pays the season reward for the rank held, records that rank, and resets rank, Elo, stars, recent
 * wins and rank rewards through Rank.RestartSeason.
 */
using System;
using System.Globalization;
using ServiceMessages;
using Common;
using Lanes;

namespace Model
{
	public class Season
	{
		public const string REMAINING_SECONDS 	= "SesonRemainingSeconds";
		public const string RANKING 			= "SeasonRanking";
		public const string RANK_POSITION 		= "SeasonRankPosition";
		public const string RESET_NEW_SEASON_FLAG		= "SeasonResetNewSeasonFlag";
		public const string DATE_FORMAT = "HH':'mm':'ss dd'/'MM'/'yyyy";
		
		/// <summary>
		/// Example: 30-day seasons with a date 45 days after the first date give a ratio of 1.5, so
		/// season 1. With 7 migration days, 3 days early gives -1 and 10 days early gives -2.
		/// </summary>
		public static int Current(MetaContentParser metacontent, DateTime now)
		{
			string curDateString = metacontent.Globals.GetString("SEASON_FIRST_DATE");
			DateTime curDate = DateTime.ParseExact(curDateString, DATE_FORMAT, CultureInfo.InvariantCulture);
			TimeSpan seasonLength = TimeSpan.FromDays(metacontent.Globals.GetFloat("SEASON_LENGTH_DAYS"));
			
			TimeSpan diff = now - curDate;
			
			double seasonRatio = (double)diff.Ticks / seasonLength.Ticks;
			
			if (seasonRatio < 0)
			{
				TimeSpan maxDifference = TimeSpan.FromDays(-metacontent.Globals.GetFloat("SEASON_MIGRATION_DAYS"));
				return (diff < maxDifference ? -2 : -1); // negative season means season to come
			}
			
			return (int)Math.Floor(seasonRatio);
		}

		public static int Current(MetaContentParser metacontent)
		{
			return Current(metacontent, DateTime.UtcNow);
		}
		
		/// <summary>
		/// Before the first date this returns the seconds until it. After that it returns what is
		/// left of the current season; for example, a ratio of 1.5 in 30-day seasons leaves 15
		/// days' worth of seconds.
		/// </summary>
		public static int RemainingSeconds(DateTime now, MetaContentParser metacontent)
		{
			string curDateString = metacontent.Globals.GetString("SEASON_FIRST_DATE");
			DateTime curDate = DateTime.ParseExact(curDateString, DATE_FORMAT, CultureInfo.InvariantCulture);
			TimeSpan seasonLength = TimeSpan.FromDays(metacontent.Globals.GetFloat("SEASON_LENGTH_DAYS"));
			
			TimeSpan diff = now - curDate;
			
			double seasonRatio = (double)diff.Ticks / seasonLength.Ticks;
			
			if (seasonRatio < 0) {
				return (int)(-diff.TotalSeconds);
			}	
			double seasonFraction = seasonRatio - Math.Truncate(seasonRatio);
			
			return (int)(seasonLength.TotalSeconds * (1 - seasonFraction));
		}
		
		public static void CheckSeason(PlayerProfileData profile, MetaContentParser content)
		{
			// A last login before the first date pulls the stored season down to that negative
			// number, so once seasons begin the comparison below treats the profile as behind.
			int seasonLastLogin = Current(content, profile.last_sucessful_login);
			if (seasonLastLogin < 0)
				profile.season = Math.Min(profile.season, seasonLastLogin);
			
			int currentSeason = Current(content);
			
			if (profile.season < currentSeason)
			{
				profile.season = currentSeason;
				profile.new_season = true;
				
				string currentRank = profile.pub.rank.ToString();
				// The season reward is looked up by the rank held before LowerRank changes it.
				if( content.seasonRewards.ContainsKey( currentRank ) ) 
					Profile.Reward( content.seasonRewards[ currentRank ].reward, profile, content );
				
				profile.last_season_rank = profile.pub.rank;
				LowerRank(profile, content);
				LowerElo(profile, content);
				profile.stars = 0;
				profile.pub.last_wins.Clear();
				Rank.RestartSeason(profile, content, profile.pub.rank);
			}
			else if (profile.season > currentSeason)
			{
				Logger.LogError(string.Format("User {0} came from the future season {1} while the current is {2}", profile.pub.id, profile.season, currentSeason));
				profile.season = currentSeason;
			}
		}
		
		/// <summary>
		/// Moves the player to the worst rank of their league. For example, rank 7 (league 2)
		/// becomes 10, and rank 0 is treated as league 1 and becomes 5.
		/// </summary>
		private static void LowerRank(PlayerProfileData profile, MetaContentParser content)
		{
			int league = Rank.GetNumLeague(profile.pub.rank);
			if (league == 0)
				league++;
			profile.pub.rank = league * Rank.RANKS;
		}
		
		private static void LowerElo(PlayerProfileData profile, MetaContentParser content)
		{
		  profile.pub.elo = Rank.DEFAULT_ELO;
		}
	}
}
