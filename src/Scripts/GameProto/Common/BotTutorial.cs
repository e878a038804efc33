/*
 * A Bot subclass that keeps the full lane AI but replaces its profile with a fresh default
 * tutorial profile on every GetProfile call.
 */
namespace Common {
	using System;
	using System.Collections.Generic;
	using Lanes;
	using ServiceMessages;

    public class BotTutorial : Bot{
		
        public BotTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : base(metaContent, id, rseed, team, skill){
        }
		
        public BotTutorial(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill, List<string> armyNames) : base(metaContent, id, rseed, team, skill, armyNames){
        }

        /// <summary>
        /// Starts from CreateProfile with an unseeded seed, then overrides username, avatar and
        /// flag, so only rank, elo and the empty unit list remain from the base.
        /// </summary>
        public static PlayerProfileData TutorialBotProfile(string avatar = "Vee", string name = "Vee"){
            var profile = CreateProfile(new Random().Next());
            profile.pub.username = name;
            profile.pub.avatar = avatar;
            profile.pub.flag = "us";
            
            return profile;
        }

        public override PlayerProfileData GetProfile(){
            return TutorialBotProfile();
        }
    }
}
