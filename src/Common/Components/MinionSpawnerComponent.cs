/*
 * Keeps a per-player pool of waiting minions that refills on a timer set by the current tier and
 * is released all at once, either when the tier's auto cooldown runs out or through an explicit
 * Spawn(lane) call. Update counts down both timers each frame. Kills made by or against this
 * player's units add bonus minions, looked up in globals by the current pool size. GetState and
 * SetState copy the five mutable fields so the spawner can be snapshotted and restored; the tier
 * list, unit description and factory are not part of that state.
 */
using Messages;
using System;
using System.Collections.Generic;

namespace Common
{
	public class MinionSpawnerComponent : Component
	{
		private Simulation simulation;
		private List<Tier> tiers;
		// The tier is increased by the player. The four tiers have different unit types they can spawn.
		private int tierNum = 0;
		private int lane = 0;

		private float autoCooldown = 0f;
		/// <summary>
		/// The constructor overwrites this initial value with tier 0's pool cooldown.
		/// </summary>
		private float poolCooldown = PoolCooldownDefault;
		private const float PoolCooldownDefault = 5;
		private int poolAmount = 0;

		internal GameObjectFactory factory;
		internal UnitDescription minion;
		private int playerId = -1;

		public MinionSpawnerComponent(Simulation simulation, UnitDescription minion, List<Tier> tiers, int playerId, PlayerTeam team, MinionSpawnInitialize init)
		{
			this.simulation = simulation;
			this.minion = minion;
			this.tiers = tiers;
			this.playerId = playerId;
			tierNum = 0;
			var tier = Tier;
			this.poolCooldown = tier.spawnMinionPoolCooldown;
			autoCooldown = init.startingAutoCooldown;
			poolAmount = init.startingPoolAmount;
			lane = init.startingLane;
		}
  
		public Tier Tier
		{
			get
			{
				// There is no range check, so a tierNum outside the list (set through SetTier or
				// SetState) makes every Tier read throw.
				return tiers[tierNum];
			}
		}
		
		public int PoolAmount
		{
			get
			{
				return this.poolAmount;
			}
		}
		
		public int PoolCap
		{
			get
			{
				return this.Tier.spawnMinionPoolSize;
			}
		}
		
		public float PoolCooldown
		{
			get
			{
				return this.poolCooldown;
			}
		}

		public override void Update(float deltaTime)
		{
			var tier = Tier;
			// Refilling only happens below the cap, so the pool timer stops counting once the pool
			// is full.
			if (tier.spawnMinionPoolCooldown > 0 && poolAmount < tier.spawnMinionPoolSize)
			{
				poolCooldown -= deltaTime;
				if (poolCooldown <= 0)
				{
					// Resets to the full value and drops any overshoot: with 0.2 left and
					// deltaTime 0.5 the timer reaches -0.3 and becomes the full cooldown again,
					// not that minus 0.3.
					poolCooldown = tier.spawnMinionPoolCooldown;
					AddMinions(tier.spawnMinionPoolStep);
				}
			}
			// A zero pool cooldown means the pool is filled to the cap at once instead of by
			// steps.
			if (tier.spawnMinionPoolCooldown == 0 && poolAmount < tier.spawnMinionPoolSize)
			{
				poolAmount = tier.spawnMinionPoolSize;
			}
			// A zero auto cooldown turns off automatic release; minions then leave only through
			// Spawn(lane).
			if (tier.spawnMinionAutoCooldown > 0)
			{
				autoCooldown -= deltaTime;
				if (autoCooldown <= 0)
				{
					Spawn();
				}
			}
		}

		private void AddMinions(int amount)
		{
			poolAmount += amount;
			// Clamps to the cap; for example, a pool of 4 with a cap of 5 plus 3 ends at 5.
			if (poolAmount > Tier.spawnMinionPoolSize)
			{
				poolAmount = Tier.spawnMinionPoolSize;
			}
		}
		
		private void Spawn()
		{
			for (int i = 0; i < poolAmount; ++i)
			{
				// lane%2 reduces the stored lane to its parity, so lane 3 spawns on 1; i gives
				// each minion in the batch its own index.
				simulation.SpawnUnit(minion, factory, lane%2, GameButton.ServerCreateMinion, playerId, i);
			}
			// Also runs for an empty pool and for manual Spawn(lane) calls, so either path
			// restarts the auto timer from the current tier.
			poolAmount = 0;
		    autoCooldown = Tier.spawnMinionAutoCooldown;
		}

		public override void SetState(GameObjectState s)
		{
			MinionSpawnerState state = s.minionSpawnerState;
			tierNum = state.tierNum;
			lane = state.lane;
			autoCooldown = state.autoCooldown;
			poolCooldown = state.poolCooldown;
			poolAmount = state.poolAmount;
		}

		public override void GetState(GameObjectState s)
		{
			s.minionSpawnerState = new MinionSpawnerState();
			s.minionSpawnerState.tierNum = tierNum;
			s.minionSpawnerState.lane = lane;
			s.minionSpawnerState.autoCooldown = autoCooldown;
			s.minionSpawnerState.poolCooldown = poolCooldown;
			s.minionSpawnerState.poolAmount = poolAmount;
		}

		public void SetTier(int tierNum)
		{
			// The old tier's cooldown must be read before tierNum changes.
			float poolCooldown = this.Tier.spawnMinionPoolCooldown;

			// Keeps the elapsed time: an old cooldown of 5 with 2 left has 3 elapsed, so a new
			// cooldown of 8 leaves 8 - 3 = 5.
			this.tierNum = tierNum;

			// Preserve delta spawn cooldown since setting tier
			// Note: Since tier.spawnMinionPoolCooldown can be 0, we cannot use division
			this.poolCooldown = this.Tier.spawnMinionPoolCooldown - (poolCooldown - this.poolCooldown);
		}

		internal void SetLane(int lane)
		{
			this.lane = lane;
		}

		internal void Spawn(int lane)
		{
			SetLane(lane);
			Spawn();
		}

		internal void OnDestroyOwnUnit(AttackContext context)
		{
			// Only kills of units count; other object types add nothing.
			if (context.enemy.type != GameObjectType.Unit)
			{
				return;
			}

			Globals globals = context.simulation.globals;
			// With a pool of 3 this looks up "MINIONS_ON_UNIT_LOSE_WITH_3" and falls back to the
			// default key if that is absent.
			string key = String.Format("MINIONS_ON_UNIT_LOSE_WITH_{0}", poolAmount);
			if (!globals.Has(key))
			{
				key = "MINIONS_ON_UNIT_LOSE_DEFAULT";
			}
			int amount = (int) globals.Get(key);
			AddMinions(amount);
		}

		internal void OnDestroyEnemyUnit(AttackContext context)
		{
			if (context.enemy.type != GameObjectType.Unit)
			{
				return;
			}

			Globals globals = context.simulation.globals;
			// Same lookup as OnDestroyOwnUnit, but uses the destroy keys.
			string key = String.Format("MINIONS_ON_UNIT_DESTROY_WITH_{0}", poolAmount);
			if (!globals.Has(key))
			{
				key = "MINIONS_ON_UNIT_DESTROY_DEFAULT";
			}
			int amount = (int) globals.Get(key);
			AddMinions(amount);
		}
	}

}
