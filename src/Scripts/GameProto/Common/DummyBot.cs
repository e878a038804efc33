/*
 * A passive lane player: GetCommand always returns null and Send ignores messages, so it only
 * takes up a slot with an id, team and profile. Its display name is drawn at random once at
 * construction and does not depend on the profile's username.
 */
namespace Common {
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using InGame.Utils;
    using Lanes;
    using Messages;
    using ServiceMessages;
    #pragma warning disable 659

    public class DummyBot : LanePlayer {
        
		protected MetaContentParser metaContent;

        PlayerTeam team;
        readonly int id;
        readonly string name;
		
        PlayerProfileData profile;

        public DummyBot(MetaContentParser metaContent, int id, PlayerTeam team){
            this.id = id;
            this.team = team;
            name = BotNames.GetPlayerFlag(new Random().Next()).name;
			this.metaContent = metaContent;
        }

        public void Dispose() { }
        
        public int GetId() {
            return id;
        }

        public virtual string GetName() {
            return this.name;
        }

        public string GetUserId()
        {
            return string.Empty;
        }

        public PlayerTeam GetTeam() {
            return this.team;
        }

        public void SetTeam(PlayerTeam playerTeam) {
            team = playerTeam;
        }

        public PlayerCommand GetCommand(Simulation simulation) {
            return null;
        }

        public void Send(object message) { }

        public void Send(string type, params object[] parameters) { }

        public bool IsBot() {
            return true;
        }

        /// <summary>
        /// Seed 0 makes every call build the same army for a given metaContent.
        /// </summary>
        public virtual ServiceMessages.Army GetArmy(){
            return Bot.GenericArmy(metaContent, 0);
        }

        /// <summary>
        /// Built on first call and cached. The army comes from the virtual GetArmy, so subclasses
        /// that override it change the army stored here.
        /// </summary>
        public virtual PlayerProfileData GetProfile() {
            if (profile == null){
                Random r = new Random();
                profile = Bot.CreateProfile(GetId() + r.Next());
                // This picks the unit's name field, whereas Bot picks the unit's id for the same
                // avatar.
                profile.pub.avatar = metaContent.unitsData.Where(u => u.Value.category.IsRegularHero() && !string.IsNullOrEmpty(u.Value.token_name)).Select(u => u.Value.name).ElementAtChecked(r.Next());
                profile.armies = new List<ServiceMessages.Army>{GetArmy()};
                Bot.FillProfileUnitsWithArmy(metaContent, profile, 1);
            }
                        
            return profile;
        }

        public EGameMode GameMode(){
            return EGameMode.Ranked;
        }
    }
}
