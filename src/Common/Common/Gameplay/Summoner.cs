/*
 * Gates a team's unit summons by tier, by one living unit per type, and by a respawn cooldown per
 * unit type. The constructor subscribes to simulation events. Each "UnitDestroyed" event for the
 * team's unit sets that type's next allowed spawn frame from the current tier's cooldown.
 * TierComponent supplies the tier through SetTier, and Update counts down the kept Infect
 * modifiers.
 */
namespace Common
{
	using Messages;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class SummonerComponent : Component
	{
		/// <summary>
		/// Frame from which each unit type may be summoned again; a missing key means no cooldown.
		/// </summary>
		Dictionary<UnitType, int> nextFrameSpawn = new Dictionary<UnitType, int>();
		public int playerId;
		public string player_public_id;

		List<StatModifier> modifiers = new List<StatModifier>();

		Simulation simulation;

		int tier;
		public GameObjectFactory factory;
		private PlayerTeam team;

		public SummonerComponent(PlayerTeam team, Simulation simulation, GameObject gameObject)
		{
			this.team = team;

			simulation.OnEvent += OnSimulationEvent;
			this.simulation = simulation;
		}

		public override void Update(float deltaTime)
		{
			StatsUtils.Update(modifiers, deltaTime);
		}

		public override void GetState(GameObjectState state)
		{
			SummonerComponentState t = state.summonerState = new SummonerComponentState();
			// Saved as exactly four slots in Unit1 to Unit4 order, with 0 for types never
			// destroyed. SetState reads them back by the same indices.
			t.nextFrameSpawn.Add(nextFrameSpawn.ContainsKey(UnitType.Unit1) ? nextFrameSpawn[UnitType.Unit1] : 0);
			t.nextFrameSpawn.Add(nextFrameSpawn.ContainsKey(UnitType.Unit2) ? nextFrameSpawn[UnitType.Unit2] : 0);
			t.nextFrameSpawn.Add(nextFrameSpawn.ContainsKey(UnitType.Unit3) ? nextFrameSpawn[UnitType.Unit3] : 0);
			t.nextFrameSpawn.Add(nextFrameSpawn.ContainsKey(UnitType.Unit4) ? nextFrameSpawn[UnitType.Unit4] : 0);
			t.tier = tier;
			modifiers.ForEach(x => t.modifiers.Add(x.Copy()));
		}

		public override void SetState(GameObjectState s)
		{
			nextFrameSpawn[UnitType.Unit1] = s.summonerState.nextFrameSpawn[0];
			nextFrameSpawn[UnitType.Unit2] = s.summonerState.nextFrameSpawn[1];
			nextFrameSpawn[UnitType.Unit3] = s.summonerState.nextFrameSpawn[2];
			nextFrameSpawn[UnitType.Unit4] = s.summonerState.nextFrameSpawn[3];
			tier = s.summonerState.tier;

			modifiers.Clear();
			s.summonerState.modifiers.ForEach(x => modifiers.Add(x));
		}

		public bool Invoke(UnitDescription unitDescription, int lane, GameButton buttonId, int playerId, UnitType unitType)
		{
			// Check tier if there's an invoker alive. If dead, any unit summon is accepted.
			GameObject invoker = simulation.GetObjectsByType(GameObjectType.Invoker, team).FirstOrDefault();
			if (invoker != null)
			{
				var tierComponent = invoker.TierComponent;
				int currentTier = tierComponent == null ? 0 : tierComponent.GetCurrentTier();
				if (!CanSummon(currentTier, unitType))
				{
					return false;
				}
			}

			// Allows at most one living unit per type per team. factory must be set before a
			// spawn.
			if (simulation.GetObjects().Where(o => o.type == GameObjectType.Unit
				&& o.team == team && o.unitType == unitDescription.unitType).Any()
				|| HasCooldown(unitDescription.unitType))
			{
				return false;
			}

			simulation.SpawnUnit(unitDescription, factory, lane, buttonId, playerId, (int)unitType);
			return true;
		}

		public bool HasCooldown(UnitType unitType)
		{
			if (nextFrameSpawn.ContainsKey(unitType))
			{
				int nextFrames = nextFrameSpawn[unitType];
				return nextFrames > simulation.GetFrame();
			}
			return false;
		}

		public static bool CanSummon(int tier, UnitType unitType)
		{
			// Allowed when the enum value does not exceed the tier; tier 2 allows values up to 2.
			return (int)unitType <= tier;
		}

		public float GetCooldown(UnitType unitType)
		{
			if (!nextFrameSpawn.ContainsKey(unitType))
			{
				return 0.0f;
			}
			int nextFrames = nextFrameSpawn[unitType];
			// Gives seconds left and is never negative: 50 frames ahead with FIXED_DELTA 0.04
			// gives 2 seconds.
			float secsLeft = (nextFrames - simulation.GetFrame()) * Simulation.FIXED_DELTA;
			secsLeft = Math.Max(0, secsLeft);
			return secsLeft;
		}

		private void OnSimulationEvent(object sender, SimulationEvent args)
		{
			if (args != null && args.type == "UnitDestroyed" && args.target != null 
				&& args.target.team == team
				&& args.target.StatsComponent != null
				&& args.target.Stats.tier_cooldowns.Count > tier)
			{
				// The current tier's cooldown seconds are converted to frames and truncated: 10 s
				// at frame 1000 with FIXED_DELTA 0.04 gives frame 1250. Skipped when
				// tier_cooldowns has no entry for the tier.
				nextFrameSpawn[args.target.unitType] = (int) (simulation.GetFrame() + args.target.Stats.tier_cooldowns[tier] / Simulation.FIXED_DELTA);
			}
		}

		public void SetTier(int tier)
		{
			this.tier = tier;
		}

		internal List<StatModifier> Modifiers { get { return modifiers; } }
		public void AddModifiers(IEnumerable<StatModifier> mods, string powerId = null)
		{
			// Keeps only Infect-flagged modifiers, copied with the given powerId.
			modifiers.AddRange(
				mods.Where(m => (m.flags & StatModifierFlags.Infect) != 0)
				.CopiesWithId(powerId)
			);
		}
	}
}
