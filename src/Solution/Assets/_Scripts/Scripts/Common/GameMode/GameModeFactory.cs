/*
 * Maps an EGameMode value to a new GameMode instance. The three tutorial values share
 * TutorialMode, and any unlisted value falls back to CasualMode.
 */
namespace Common
{
    public class GameModeFactory
    {
        public static GameMode Create(EGameMode mode)
        {
            switch (mode)
            {
                // TutorialMode is the only mode given the enum value, since one class serves three
                // values.
                case EGameMode.Tutorial0:
                    return new TutorialMode(mode);
                case EGameMode.Tutorial1:
                    return new TutorialMode(mode);
                case EGameMode.Tutorial2:
                    return new TutorialMode(mode);
                case EGameMode.Ranked:
                    return new RankedMode();
                case EGameMode.Challenge:
                    return new ChallengeMode();
                case EGameMode.Campaign:
                    return new CampaignMode();
                case EGameMode.ArenaTraining:
                    return new ArenaTrainingMode();
                case EGameMode.Casual:
                    return new CasualMode();
                // Unlisted values get casual rules instead of an error.
                default:
                    return new CasualMode();
            }
        }
    }
}
