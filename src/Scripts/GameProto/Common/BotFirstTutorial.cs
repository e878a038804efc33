/*
 * A scripted first-tutorial opponent that never acts, since GetCommand of DummyBot returns null,
 * and shows a fixed three-unit army. GetProfile builds a new profile on every call, attaching that
 * army and filling its units; GetName reads the username from it, so each name lookup rebuilds the
 * whole profile.
 */
namespace Common {
    using Lanes;
    using ServiceMessages;
    #pragma warning disable 659

    public class BotFirstTutorial : DummyBot {

        public BotFirstTutorial(MetaContentParser metaContent, int id, PlayerTeam team) : base(metaContent, id, team){
		}

        public override string GetName(){
            return GetProfile().pub.username;
        }
		
        public override ServiceMessages.Army GetArmy(){
            return Bot.CreateArmy(new System.Collections.Generic.List<string>(){ "Tuto1BotInvoker", "Tuto1BotUnit1", "Tuto1BotUnit2" });
        }
		
        public override PlayerProfileData GetProfile(){
            PlayerProfileData profile = BotTutorial.TutorialBotProfile("FireDragon", "Vortigern");
            profile.armies = new System.Collections.Generic.List<ServiceMessages.Army>{GetArmy()};
            Bot.FillProfileUnitsWithArmy(metaContent, profile, 1);
            return profile;
        }
    }
}
