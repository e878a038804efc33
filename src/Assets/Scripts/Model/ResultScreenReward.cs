/*
 * Validate gives a profile without an accumulated score a zeroed one that starts now. An existing
 * score is left untouched.
 */
using System;
using ServiceMessages;

namespace Model 
{
	public class ResultScreenReward
	{
		public const string GET_REWARD = "getReward";
		public const string ANSWER = "resultReward";
		
		public static void Validate(PlayerProfileData profile)
		{
			if (profile.accumulatedScore == null) {
				profile.accumulatedScore = new AccumulatedScore();
				profile.accumulatedScore.score = 0;
				profile.accumulatedScore.started = System.DateTime.UtcNow;
				profile.accumulatedScore.last_box = 0;
			}
		}
	}
}
