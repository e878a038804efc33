/*
 * Derives the current tier from elapsed simulation time and pushes it to the object's summoner,
 * minion spawner and mana components. Update recomputes every 25 frames and applies rules only
 * when the tier changes. Saving and restoring state carries just the last tier, without reapplying
 * rules.
 */
namespace Common
{
	using Messages;
	using System;
	using System.Collections.Generic;

	public class TierComponent : Component
	{
		Simulation simulation;
		List<Tier> tiers;
		/// <summary>
		/// Starts at 0, so Update applies rules only once the tier moves off 0;
		/// DevelopmentForceApplyTier applies them at once.
		/// </summary>
		int lastTier;
		GameObject gameObject;

		public TierComponent(Simulation simulation, List<Tier> tiers, GameObject gameObject)
		{
			this.simulation = simulation;
			this.tiers = tiers;
			this.gameObject = gameObject;
		}

		public override void Update(float deltaTime)
		{
			bool computeTier = (simulation.GetFrame() % 25) == 0; // Every second @ 25fps
			if (computeTier)
			{
				int tier = CalculateCurrentTier();

				if (tier != lastTier)
				{
					lastTier = tier;
					ApplyTierRules(tier);
				}
			}
		}

		private void ApplyTierRules(int tierNum)
		{
			// Clamps the index into the list. The object must have SummonerComponent and
			// ManaComponent.
			if (tierNum < 0)
			{
				tierNum = 0;
			}
			if (tierNum > tiers.Count - 1)
			{
				tierNum = tiers.Count - 1;
			}
			Tier tier = tiers[tierNum];

			gameObject.SummonerComponent.SetTier(tierNum);
			MinionSpawnerComponent spawnerComp = gameObject.MinionSpawnerComponent;
			if (spawnerComp != null)
			{ 
				spawnerComp.SetTier(tierNum);
			}
			gameObject.ManaComponent.SetReloadMultiplier(tier.manaReloadMultiplier);
		}

		private int CalculateCurrentTier()
		{
			int tier = 0;
			for (int i = 0; i < tiers.Count; i++)
			{
				// The last tier whose unlock time has passed wins: with times 0, 60 and 120, at 90
				// seconds the tier is 1.
				if (EvaluateTier(tier, i))
				{
					tier = i;
				}
			}
			return tier;
		}

		private bool EvaluateTier(int currentTier, int i)
		{
			return simulation.GetFrame() * Simulation.FIXED_DELTA >= tiers[i].time;
		}

		/// <summary>
		/// Returns the time left to unlock a tier.
		/// </summary>
		public TimeSpan GetTierTimeLeft(int i, out int unlockSecs)
		{
			unlockSecs = i >= tiers.Count ? 0 : tiers[i].time;
			TimeSpan timeToUnlock = new TimeSpan(0, 0, unlockSecs);

			// Elapsed time is truncated to whole milliseconds. The result goes negative once
			// unlocked: time 60 at 75 s gives -15 s.
			TimeSpan elapsedTime = new TimeSpan(0, 0, 0, 0, (int)(1000 * simulation.GetFrame() * Simulation.FIXED_DELTA));

			return timeToUnlock - elapsedTime;
		}

		public int GetCurrentTier()
		{
			return lastTier;
		}

		public override void SetState(GameObjectState s)
		{
			lastTier = s.tierState.lastTier;
		}

		public override void GetState(GameObjectState s)
		{
			s.tierState = new TierComponentState();
			s.tierState.lastTier = lastTier;
		}

		public void DevelopmentForceApplyTier()
		{
			ApplyTierRules(CalculateCurrentTier());
		}

		internal string GetSpawnModifier()
		{
			int tier = GetCurrentTier();
			// Empty when the tier index is past the list.
			return tier >= tiers.Count ? string.Empty : tiers[tier].spawnModifier;
		}
	}
}
