/*
 * Casual-mode rules, reported under the Challenge mode value instead.
 */
namespace Common
{
    public class ChallengeMode : CasualMode
    {
        public override EGameMode Mode
        {
            get { return EGameMode.Challenge; }
        }
    }
}
