/*
 * A second-tutorial opponent that never acts, with a fixed four-unit army. Its profile is rebuilt
 * on each call from the default tutorial profile, and neither armies nor units are attached to it.
 */
namespace Common{
    using ServiceMessages;

    public class BotSecondTutorial : DummyBot {
        /// <summary>
        /// rseed and skill are accepted but not used.
        /// </summary>
        public BotSecondTutorial(Lanes.MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : base(metaContent, id, team) {}
		
        public override ServiceMessages.Army GetArmy() {
            return Bot.CreateArmy(new System.Collections.Generic.List<string>(){ "Tuto2BotInvoker", "Tuto2BotUnit1", "Tuto2BotUnit2", "Tuto2BotUnit3" });
        }

        public override PlayerProfileData GetProfile(){
            return BotTutorial.TutorialBotProfile("Vee", "Vee");
        }
    }
}
