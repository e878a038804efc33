/*
 * A computer-controlled lane player that the simulation polls through GetCommand on every frame.
 * It counts frames until a randomly drawn decision frame, then runs BotAI, which scores each lane
 * and queues a single spawn or powerup command; that command is returned once and then cleared.
 * Skill, clamped to 0..9, shortens the wait between decisions. Constructors either take over an
 * existing player's id, team, army and profile, or build a random army and a fresh profile. Static
 * helpers build armies and profiles for the tutorial and dummy bots, and
 * ShouldFightAgainstVictimBot judges a profile's recent losses.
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

	using StarMessages = ServiceMessages;
	
	public partial class Bot : LanePlayer {
        readonly int id;
		
        readonly int skill;

        PlayerCommand command;

        int frame = 0;

        readonly Random random;

        /// <summary>
        /// Frame count at which the next BotAI run happens; frame is reset to 0 at each decision,
        /// so this is a countdown length, not an absolute frame.
        /// </summary>
        int nextDecisionFrame;

        PlayerTeam team;

        protected StarMessages.Army army;

        readonly string userId;
		
		StarMessages.PlayerProfileData profile;
		
        public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill) : this(metaContent, id, new Random(rseed), team, skill){
		}

		public Bot(MetaContentParser metaContent, int id, int rseed, PlayerTeam team, int skill, List<string> armyNames) : this(metaContent, id, new Random(rseed), team, skill, CreateArmy(armyNames)) {
		}

        /// <summary>
        /// Replaces a live player: keeps its id, team, user id and army, so the bot plays the same
        /// side and lineup.
        /// </summary>
        public Bot(MetaContentParser metaContent, int rseed, int skill, LanePlayer player) {
            id = player.GetId();
            team = player.GetTeam();
            userId = player.GetUserId();

            if (skill < 0){
                skill = 0;
            }
            if (skill > 9){
                skill = 9;
            }

            this.skill = skill;
            this.random = new Random(rseed);
            // The first decision is staggered by 0..24 frames so bots built together do not all
            // act on the same frame.
            nextDecisionFrame = random.Next(25);

            army = player.GetArmy();

            // The profile is copied before its id and device id are blanked and its elo reset to
            // 1200.
            profile = player.GetProfile().Copy();
            profile.pub.id = string.Empty;
            profile.device_id = string.Empty;
            profile.pub.elo = 1200;
        }
		
        private Bot(MetaContentParser metaContent, int id, Random newRand, PlayerTeam team, int skill, StarMessages.Army newArmy) {
            this.id = id;
            this.team = team;

            if (skill < 0){
                skill = 0;
            }
            if (skill > 9){
                skill = 9;
            }

            this.skill = skill;
			this.random = newRand;
            nextDecisionFrame = random.Next(25);
			
			army = newArmy;

            // The profile seed mixes the id with an unseeded Random, so name and flag differ
            // between runs even for the same rseed.
            profile = CreateProfile(GetId() + new Random().Next());
            // The avatar is taken from the regular heroes that have a token name, using the bot's
            // seeded random.
            profile.pub.avatar = metaContent.unitsData.Where(u => u.Value.category.IsRegularHero() && !string.IsNullOrEmpty(u.Value.token_name)).Select(u => u.Value.id).ElementAtChecked(random.Next());
            profile.armies = new List<StarMessages.Army> {army};
            profile.currentArmy = 0;
            FillProfileUnitsWithArmy(metaContent, profile, 1);
        }

		private Bot(MetaContentParser metaContent, int id, Random newRand, PlayerTeam team, int skill) : this(metaContent, id, newRand, team, skill, CreateArmy(GetRandomArmy(metaContent, newRand))) {
		}
		
        /// <summary>
        /// Returns true for any profile with fewer than 5 battles. Otherwise it looks up the rank's
        /// RankStar and counts losses (false entries) among the last defeats_before_bot_among
        /// results. Example: among 5, needed 3, last_wins [T,F,F,T,F,F] skips 1 to [F,F,T,F,F],
        /// which has 4 losses, so true. Any exception, such as a missing rank key, is logged and
        /// gives false.
        /// </summary>
        public static bool ShouldFightAgainstVictimBot(PlayerProfileData profile, MetaContentParser metacontent) {
            if (profile.numBattles < 5) {
                return true;
            }
            try {
                List<bool> lastWins = profile.pub.last_wins;
                RankStar rankStar = metacontent.rankStars[profile.pub.rank.ToString()];
                return lastWins.Skip(Math.Max(0, lastWins.Count() - rankStar.defeats_before_bot_among)).Where(w => w == false).Count() >= rankStar.defeats_before_bot;
            } catch (Exception e) {
                Console.WriteLine(e);
                return false;
            }
        }
		
        /// <summary>
        /// Only empties the profile's army list; the army field itself is left as is.
        /// </summary>
        public void Dispose() {
			profile.armies.Clear();
		}
		
        public void SetTeam(PlayerTeam playerTeam) {
            team = playerTeam;
        }

        public int GetId() {
            return id;
        }

        public PlayerTeam GetTeam() {
            return team;
        }

        public string GetUserId()
        {
            return userId;
        }

        /// <summary>
        /// Called once per simulation frame. Between decisions it returns null.
        /// </summary>
        public PlayerCommand GetCommand(Simulation simulation) {
            frame++;

            if (frame >= nextDecisionFrame) {
                frame = 0;
                // The interval shrinks with skill: skill 9 draws from 15..24 frames, skill 0 from
                // 150..249, since the upper bound of Random.Next is exclusive.
                int minTime = (10 - skill) * 15;
                int maxTime = (10 - skill) * 25;
                nextDecisionFrame = random.Next(minTime, maxTime);

                BotAI(simulation);
            }

            // The command is stamped with the current simulation frame and handed out once;
            // clearing it keeps later frames from resending it.
            if (command != null) {
                command.frame = simulation.GetFrame();
                PlayerCommand playerCommand = command;
                command = null;
                return playerCommand;
            }

            return null;
        }

        public void Send(object message) { }

        public void Send(string type, params object[] parameters) { }

        public bool IsBot() {
            return true;
        }

        public virtual StarMessages.Army GetArmy(){
            return this.army;
        }

		public static StarMessages.Army GenericArmy(MetaContentParser metacontent, int rseed){
			Random random = new Random(rseed);
			return CreateArmy(GetRandomArmy(metacontent, random));
		}

		/// <summary>
		/// Needs at least 10 unlockOrder rows, each with more than keyRow tokens. One column
		/// (keyRow) is picked, and the unit in that column of each of the first 10 rows forms the
		/// pool. From it come 1 invoker, then distinct regular heroes until there are 4 names, then
		/// 1 titan, so the result has 5 names.
		/// </summary>
		private static List<string> GetRandomArmy(MetaContentParser metacontent, Random random){	
			int heroes = 10;			
			int keyRow = Math.Abs(random.Next()) % metacontent.unlockOrder.First().tokens.Count;	
			List<UnitData> units = new List<UnitData>();
			for (int i = 0; i < heroes; i++){
				units.Add(metacontent.unitsData[metacontent.unlockOrder[i].tokens[keyRow]]);			
			}
			
			List<string> names = new List<string>();
			names.Add(units.Where(u => u.category == Category.Invoker && !string.IsNullOrEmpty(u.token_name)).Select(u => u.id).ElementAtChecked(random.Next()));
			while (names.Count < 4) {				
				var availableHeroes = units.Where(u => u.category.IsRegularHero() && !string.IsNullOrEmpty(u.token_name) && !names.Contains(u.id)).Select(u => u.id);
                names.Add(availableHeroes.ElementAtChecked(random.Next()));	
			}
			names.Add(units.Where(u => u.category.IsTitan() && !string.IsNullOrEmpty(u.token_name)).Select(u => u.id).ElementAtChecked(random.Next()));
			
			return names;
		}

        /// <summary>
        /// Null or empty input gives a null army rather than an empty one.
        /// </summary>
        public static StarMessages.Army CreateArmy(List<string> names) {
            if (names == null || names.Count == 0){
                return null;
            }
			
			StarMessages.Army newArmy = new StarMessages.Army();
			for (int i = 0; i < names.Count; i++){
                newArmy.heroes.Add(names[i]);
            }
            return newArmy;
        }

        /// <summary>
        /// Leaves command null, so nothing is sent, if this bot owns no invoker, on a 30% random
        /// skip, or once its team has 50 or more objects.
        /// </summary>
        private void BotAI(Simulation simulation) {
            command = null;
            int lanes = 2;

            int randomNumberBeforeAttack = 30;

            int maxUnitsBeforeAttack = 50;

            GameObject invoker = simulation.GetObjectsByType(GameObjectType.Invoker, GetTeam()).FirstOrDefault(o => o.SummonerComponent.playerId == GetId());
            if (invoker == null) {
                return;
            }
            if (random.Next(100) < randomNumberBeforeAttack) {
                return;
            }

            PlayerTeam myTeam = GetTeam();
            IEnumerable<GameObject> myObjects = simulation.GetObjectsOfTeam(myTeam);
            // do not add more units
            if (myObjects.Count() >= maxUnitsBeforeAttack) {
                return;
            }
            //enemies left lane, right lane, total
            IEnumerable<GameObject> enemyObjects = simulation.GetObjectsOfDifferentTeam(GetTeam());
            IEnumerable<GameObject> neutralZone = simulation.GetObjects().Where(o => o.team == PlayerTeam.None && o.BonusComponent != null);

            // Objects with commonZone set count toward every lane. Example for lane 0: enemy dps
            // 20, health 100, count 2 against own dps 10, health 60, count 1, plus 1 neutral bonus
            // object gives 10 + 40 + (2 - 1 + 2) * 10 = 80.
            int[] scores = new int[lanes];
            for (int i = 0; i < lanes; i++) {
                IEnumerable<GameObject> enemiesInLane = enemyObjects.Where(o => o.lane == i || o.commonZone);
                IEnumerable<GameObject> unitsInLane = myObjects.Where(o => o.lane == i || o.commonZone);
                IEnumerable<GameObject> neutralZoneInLane = neutralZone.Where(o => o.lane == i || o.commonZone);
                var enemyDPSInLane = enemiesInLane.Sum(o => o.Stats.dps);
                var unitsDPSInLane = unitsInLane.Sum(o => o.Stats.dps);
                var enemyHealthInLane = enemiesInLane.Sum(o => o.health);
                var unitsHealthInLane = unitsInLane.Sum(o => o.health);
                scores[i] = (enemyDPSInLane - unitsDPSInLane) * 1
                            + (int) (enemyHealthInLane - unitsHealthInLane) * 1 //opponent has better unit group
                            + (enemiesInLane.Count() - unitsInLane.Count() + neutralZoneInLane.Count() * 2) * 10; //enemies without units 10 points each
            }

            //decide Action            
            command = new PlayerCommand();
            command.playerId = GetId();
            int maxScore = scores.Max();            
		    // The lane with the highest score wins; IndexOf returns the first maximum, so ties go
		    // to lane 0.
		    command.laneId = scores.ToList().IndexOf(maxScore);
            command.buttonId = GameButton.SpawnUnit;
            // Spawn key is drawn from 0..3.
            command.key = random.Next(0, 4);

            //powerup
            IEnumerable<GameObject> units = simulation.GetObjectsByType(GameObjectType.Unit, GetTeam());
            // Every unit of the team is checked, not only this bot's. If any one has an active
            // powerup off cooldown, is standing still and has a target, the button becomes Powerup
            // while lane and key stay as chosen.
            foreach (GameObject unit in units) {
                PowerupComponent powerupComponent = unit.PowerupComponent;
                UnitPower power = powerupComponent.GetActivePowerup();
                MoveComponent moveComponent = unit.MoveComponent;
                if (power != null && powerupComponent.GetCooldown() <= 0 
                    && moveComponent != null && !moveComponent.Walking && PowerupHasTarget(power, powerupComponent)) {
                    command.buttonId = GameButton.Powerup;  
                }
            }
        }

        /// <summary>
        /// Checks each index of the powerup's chain, from GetChain, and returns true at the first
        /// index where the component reports targets.
        /// </summary>
        private bool PowerupHasTarget(UnitPower power, PowerupComponent powerComponent) {
            if (power == null){
                return false;
            }
            if (powerComponent == null){
                return false;
            }
            int chainLength = power.GetChain(p => p.chainPower).Count();
            for (int i = 0; i < chainLength; i++){
                if (powerComponent.HasTargets(i)){
                    return true;
                }
            }
            return false;
        }

        public virtual PlayerProfileData GetProfile() {
			return profile;
		}
	    
        /// <summary>
        /// Builds a bare profile: elo 1200, rank 25, name and flag from BotNames chosen by the
        /// seed, and an empty unit list for callers to fill.
        /// </summary>
        public static PlayerProfileData CreateProfile(int rseed) {
            StarMessages.PlayerProfileData profile = new StarMessages.PlayerProfileData();
            profile.pub = new PublicProfile();
            profile.pub.elo = 1200d;
	        profile.pub.rank = 25;
            BotNames.PlayerFlag playerFlag = BotNames.GetPlayerFlag(new Random(rseed).Next());
            profile.pub.username = playerFlag.name;
            profile.pub.flag = playerFlag.flag;
            profile.units = new List<StarMessages.Unit>();
            return profile;
        }

        public EGameMode GameMode(){
            return EGameMode.Ranked;
        }
    }
}
