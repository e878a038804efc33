/*
 * Sets up and ends the tutorial variants of a lane battle, and the stored EGameMode changes each
 * step. CreateGameStartInfo runs first and builds one PlayerConfig per player. Start then turns
 * each config into a leader in the Simulation. Finished and GetWinner decide the end, and the
 * Update*Profile methods settle rewards. The factory field is shared: Start replaces it for each
 * player, and CreatePlayerTowers uses the one just made.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
	internal class TutorialMode : GameMode
	{
		public EGameMode mode;
		private GameObjectFactory factory;

		//
		// init
		//
		public TutorialMode(EGameMode mode)
		{
			this.mode = mode;
		}

		public EGameMode Mode
		{
			get { return mode; }
		}

		//
		// server logic
		//
		public void Start(Simulation simulation, Messages.GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
		{
			foreach (Messages.PlayerConfig p in info.playersConfig)
			{
				factory = new GameObjectFactory(simulation, p, ref objectIdCounter);

				GameObject leader = factory.Create(p.leader, lane: 0);

				leader.commonZone = true;
				leader.SummonerComponent.playerId = leader.gameObjectId = p.connection.id;
				leader.SummonerComponent.player_public_id = p.profile.id;
				leader.SummonerComponent.factory = factory;

				MinionSpawnerComponent msc = leader.MinionSpawnerComponent;

				// Tutorial0 removes the spawner after it has been configured, so its leaders enter
				// the simulation without one.
				if (msc != null)
				{
					msc.factory = factory;
					msc.minion = p.minion;
				}

				switch (mode)
				{
				case EGameMode.Tutorial0:
					if (msc != null)
						leader.MinionSpawnerComponent = null;
					break;
				}

				simulation.Add(leader);

				// CreatePlayerTowers adds nothing in the three tutorial modes, so towers appear
				// only in other modes that have level data.
				if (info.levelData != null)
					CreatePlayerTowers(simulation, info.levelData, p);
			}
		}

		/// <summary>
		/// Tier 0 is never changed. Tutorial0 sets tiers 1 to 3 to 15, 60 and int.MaxValue, so it
		/// needs at least four tiers. Tutorial1 scales every later tier to 85% and truncates, e.g.
		/// 30 becomes 25.
		/// </summary>
		private void OverWriteTierTimes(Messages.PlayerConfig p)
		{
			if (mode == EGameMode.Tutorial0)
			{
				p.tiers[1].time = 15;
				p.tiers[2].time = 60;
				p.tiers[3].time = int.MaxValue;
			}
			else if (mode == EGameMode.Tutorial1)
			{
				for (int i = 1; i < p.tiers.Count; ++i)
					p.tiers[i].time = (int)(p.tiers[i].time * 0.85);
			}
		}

		private void CreatePlayerTowers(Simulation simulation, Messages.LevelData levelData, Messages.PlayerConfig playerConfig)
		{
			if (mode == EGameMode.Tutorial0 || mode == EGameMode.Tutorial1 || mode == EGameMode.Tutorial2)
			{
				return;
			}
			RankedMode.CreatePlayerTowers(simulation, levelData, playerConfig, factory);
		}

		/// <summary>
		/// The game ends when a team has no Invoker or any Invoker has health at or below 0.
		/// Tutorial2 also stops on time: e.g. with a limit of 180 and a 0.05 step it ends after
		/// frame 3600.
		/// </summary>
		public bool Finished(Simulation simulation)
		{
			IEnumerable<GameObject> leaders = simulation.GetObjectsByType(GameObjectType.Invoker);
			if (!leaders.Where(o => o.team == PlayerTeam.Red).Any()) return true;
			if (!leaders.Where(o => o.team == PlayerTeam.Blue).Any()) return true;
			foreach (GameObject l in leaders)
				if (l.health <= 0) return true;

			if (mode == EGameMode.Tutorial2)
				return simulation.GetFrame() > simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / Simulation.FIXED_DELTA;

			return false;
		}

		/// <summary>
		/// Uses the ranked winner rules through a new RankedMode on each call.
		/// </summary>
		public PlayerTeam GetWinner(Simulation simulation)
		{
			RankedMode rankedMode = new RankedMode();
			return rankedMode.GetWinner(simulation);
		}

		/// <summary>
		/// Keeps the player's id and team, with a fresh seed and no other players.
		/// </summary>
		public LanePlayer CreateReplacementBot(Lanes.MetaContentParser metaContent, LanePlayer player)
		{
			return CreateBot(metaContent, player.GetId(), new Random().Next(), player.GetTeam(), Enumerable.Empty<LanePlayer>(), false, null);
		}

		/// <summary>
		/// Tutorial bots draw a seed in 0–999 from a new Random, and only the default Bot uses the
		/// caller's seed. Tutorial2's bot gets the hero names from the team of campaign entry "2".
		/// </summary>
		public LanePlayer CreateBot(Lanes.MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, ServiceMessages.BattleConfig battleConfig)
		{
			Random rnd = new Random();

			switch (mode)
			{
			case EGameMode.Tutorial0:
				return new BotFirstTutorial(metaContent, bot_id, team);
			case EGameMode.Tutorial1:
				return new BotSecondTutorial(metaContent, bot_id, rnd.Next(0, 1000), team, 1);

			case EGameMode.Tutorial2:
			{
				List<string> player_heroes = metaContent.campaignPVE[ "2"].team.Select(a => a.hero).ToList();
				BotTutorial bot = new BotTutorial(metaContent, bot_id, rnd.Next(0, 1000), team, 5, player_heroes);
				return bot;
			}

			default:
				return new Bot(metaContent, bot_id, seed, team, skill: 5);
			}
		}

		//
		// API
		//
		public Messages.GameStartInfo CreateGameStartInfo(Random random, ServiceMessages.BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, Lanes.MetaContentParser metacontent = null)
		{
			if (content == null)
				content = ContentParser.Create();
			if (metacontent == null)
				metacontent = Lanes.MetaContentParser.Create();

			Messages.GameStartInfo info = new Messages.GameStartInfo();

			string sceneId = battleConfig.sceneId;
			// The id "<und>" also maps to the Tutorial scene, and other ids are used as given.
			if (battleConfig.sceneId == "<und>" || battleConfig.sceneId == "Tutorial")
				sceneId = "Tutorial";

			info.levelData = (Messages.LevelData)metacontent.scenes[sceneId];

			foreach (LanePlayer p in lanePlayers)
			{
				bool isBot = p.IsBot();
				ServiceMessages.Army army = isBot ? p.GetArmy() : GetPlayerArmy(p);

				if (mode != EGameMode.Tutorial0)
					RankedMode.RandomizeArmy(random, army.heroes);

				Dictionary<string, Level> originalLevels = null;

				try
				{
					// Bots keep their levels, and for them originalLevels stays null so the
					// finally block restores nothing. A human's levels are restored even if a
					// later step throws.
					if (!isBot)
					{
						//changes levels only for human players
						originalLevels = ChangeLevels(p, originalLevels);
					}

					// The config is built while the overridden levels are in place, so it carries
					// the tutorial levels.
					Messages.PlayerConfig config = RankedMode.CreatePlayerConfig(p, army, content, metacontent, battleConfig, info.levelData);

					//extraModifiers are applied to bot's and player's units
					List<Messages.StatModifier> extraModifiers = StatsComponent.ParseModifiers(Parameter.Split(metacontent.Globals.GetString(string.Format("TUTORIAL{0}_MODIFIERS_{1}", TutorialNumber, isBot ? "BOT" : "PLAYER"))), false);

					// Modifiers come from TUTORIAL{n}_MODIFIERS_BOT or _PLAYER, e.g. a human in
					// Tutorial1 reads TUTORIAL1_MODIFIERS_PLAYER. Union adds the tower, minion and
					// leader and drops repeats under default equality.
					foreach (Messages.UnitDescription unit in config.units.Union(new[] { config.tower, config.minion, config.leader }))
						StatsComponent.Mofidy(extraModifiers, ref unit.stats, unit.stats);

					OverWriteTierTimes(config);

					info.playersConfig.Add(config);
				}
				finally
				{
					if (originalLevels != null)
						RestoreLevels(p, originalLevels);
				}
			}

			info.levelData = (Messages.LevelData)metacontent.scenes[sceneId];
			info.globalParams = new List<string>(content.globals.Keys);
			info.globalValues = new List<float>(content.globals.Values);

			return info;
		}

		/// <summary>
		/// The incoming map is replaced. Tutorial0, 1 and 2 set each unit above level 0 to level
		/// 100, 101 or 102 (other modes use 1) and set its power and auto levels to 1. The old
		/// values are saved by unit name for RestoreLevels.
		/// </summary>
		private Dictionary<string, Level> ChangeLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
		{
			int levels = 1;

			switch (mode)
			{
			case EGameMode.Tutorial0: levels = 100; break;
			case EGameMode.Tutorial1: levels = 101; break;
			case EGameMode.Tutorial2: levels = 102; break;
			}

			originalLevels = new Dictionary<string, Level>();
			var unitsWithLevel = player.GetProfile().units.Where(unit => unit.level > 0);
			foreach (var unit in unitsWithLevel)
			{
				originalLevels[unit.name] = new Level { level = unit.level, power = unit.power_level, auto = unit.auto_level };
				unit.level = levels;
				unit.power_level = 1;
				unit.auto_level = 1;
			}
			return originalLevels;
		}

		internal struct Level
		{
			internal int level;
			internal int power;
			internal int auto;
		}

		private void RestoreLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
		{
			var units = player.GetProfile().units.Where(u => originalLevels.ContainsKey(u.name));
			foreach (var unit in units)
			{
				var level = originalLevels[unit.name];
				unit.level = level.level;
				unit.power_level = level.power;
				unit.auto_level = level.auto;
			}
		}

		private ServiceMessages.Army GetPlayerArmy(LanePlayer player)
		{
			return player.GetArmy();
		}

		/// <summary>
		/// Parses the last character of the mode name, e.g. Tutorial2 gives 2. A name that doesn't
		/// end in a digit makes int.Parse throw.
		/// </summary>
		internal int TutorialNumber
		{
			get { return int.Parse(mode.ToString().Last().ToString()); }
		}

		/// <summary>
		/// Winning Tutorial0 rewards the bundle named by TUTORIAL_1_BUNDLE, and so on. Any
		/// exception in the try block is logged and swallowed, and the steps after it are skipped.
		/// Quest triggers and unit usage counting still run.
		/// </summary>
		public void UpdateWinnerProfile(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			string bundleVariableName = string.Format("TUTORIAL_{0}_BUNDLE", TutorialNumber + 1);
			try
			{
				string bundleName = metaContent.Globals.GetString(bundleVariableName);
				ServiceMessages.Bundle bundle = metaContent.bundles[bundleName];

				Model.Profile.Reward(bundle, profile, metaContent);

				int fightId = 0;
				switch (mode)
				{
				case EGameMode.Tutorial0:
					profile.completed_tutorials.Add("FirstBattle");
					fightId = 0;
					break;
				case EGameMode.Tutorial1:
					profile.completed_tutorials.Add("SecondBattle");
					fightId = 1;
					break;
				case EGameMode.Tutorial2:
					profile.completed_tutorials.Add("ThirdBattle");
					fightId = 2;
					break;
				}

				Lanes.ClientSession.instance.Send("Campaign.Fight", fightId.ToString());
			}
			catch (Exception)
			{
				Logger.LogError(string.Format("TutorialMode, UpdateWinnerProfile: Error rewarding '{0}'", bundleVariableName));
			}

			QuestTrigger.OnFinish(simulation, profile, metaContent, true);

			RankedMode.CountUnitUsage(profile);
		}

		/// <summary>
		/// Losses, like draws below, only count unit usage. UpdateELO is empty, so tutorials change
		/// no rating.
		/// </summary>
		public void UpdateLoserProfile(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			RankedMode.CountUnitUsage(profile);
		}

		//
		// ELO
		//
		public void UpdateELO(ServiceMessages.PlayerProfileData winner, ServiceMessages.PlayerProfileData loser)
		{
		}

		//
		// UpdateDrawProfile
		//
		public void UpdateDrawProfile(ServiceMessages.PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team)
		{
			RankedMode.CountUnitUsage(profile);
		}
	}
}
