/*
 * Casual-mode rules, reported under the ArenaTraining mode value.
 */
namespace Common
{
    public class ArenaTrainingMode : CasualMode
    {
        public override EGameMode Mode
        {
            get { return EGameMode.ArenaTraining; }
        }
    }
}
