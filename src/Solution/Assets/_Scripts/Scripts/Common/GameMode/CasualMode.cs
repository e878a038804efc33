/*
 * Casual matches report the result to quests and count unit usage for each outcome. Only a win
 * passes true to QuestTrigger.OnFinish.
 */
using Lanes;
using ServiceMessages;

namespace Common
{
    /// <summary>
    /// Base of ArenaTrainingMode and ChallengeMode, which change only the reported Mode.
    /// </summary>
    public class CasualMode : RankedMode
    {
        public override EGameMode Mode { get { return EGameMode.Casual; } }

        public override void UpdateWinnerProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);
            CountUnitUsage(profile);
        }

        public override void UpdateLoserProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            CountUnitUsage(profile);
        }

        public override void UpdateDrawProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
            // A draw passes false, so quests see it the same as a loss.
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            CountUnitUsage(profile);
        }
    }
}
