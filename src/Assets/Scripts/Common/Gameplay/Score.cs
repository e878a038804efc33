/*
 * Keeps a running integer score and saves or restores it through GameObjectState. Damaging an
 * Invoker awards points each time its health crosses a fraction boundary and raises an
 * "InvokerFractionDamaged" event. Destroying other object types adds a fixed award; every amount
 * is read from simulation globals.
 */
namespace Common
{
	using Messages;

	public class ScoreComponent : Component
	{
		int score;

		public ScoreComponent()
		{
		}

		public override void Update(float deltaTime)
		{
		}

		public override void SetState(GameObjectState state)
		{
			this.score = state.scoreState.score;
		}

		public override void GetState(GameObjectState s)
		{
			s.scoreState = new ScoreComponentState();
			s.scoreState.score = this.score;
		}

		public int GetScore()
		{
			return score;
		}

		public void OnDamagedEnemyUnit(AttackContext context, float prevHP)
		{
			LivingComponent enemyLivingComponent = context.enemy.LivingComponent;

			if (context.enemy.type == GameObjectType.Invoker && enemyLivingComponent != null)
			{
				int hp = context.enemy.Stats.hp;
				// No award when prevHP is not positive or exceeds the stat hp.
				if (prevHP > 0 && prevHP <= hp)
				{
					// Health is split into buckets of size frac: with hp 1000 and 10 fractions,
					// frac is 100. prevHP is capped at hp - 1, so full health counts as bucket 9:
					// dropping from 1000 to 750 awards 9 - 7 = 2 fractions.
					int frac = hp / (int) context.simulation.globals.Get("INVOKER_SCORE_FRACTIONS");
					int prevFrac = (int)(System.Math.Min(prevHP, hp - 1) / frac);
					int newFrac = (int)(enemyLivingComponent.health / frac);

					if (enemyLivingComponent.health <= 0)
					{
						// Zero health counts as bucket -1, so the last bucket also scores:
						// dropping from 50 to 0 awards one fraction.
						newFrac = -1;
					}

					if (prevFrac > newFrac)
					{
						int newScore = ((int)prevFrac - newFrac) * (int) context.simulation.globals.Get("SCORE_ON_INVOKER_FRACTION_DESTROY"); ;
						score += newScore;
						SimulationEvent newEvent = new SimulationEvent();
						newEvent.type = "InvokerFractionDamaged";
						newEvent.target = context.enemy;
						context.simulation.DispatchEvent(newEvent);
					}
				}
			}
		}

		public void OnDestroyEnemyUnit(AttackContext context)
		{
			int newScore = 0;
			// Types not listed add nothing, and Unit4 units use the titan award.
			switch (context.enemy.type)
			{
			case GameObjectType.Tower:
				newScore = (int) context.simulation.globals.Get("SCORE_ON_TOWER_DESTROY");
				break;
			case GameObjectType.Minion:
				newScore = (int) context.simulation.globals.Get("SCORE_ON_MINION_DESTROY");
				break;
			case GameObjectType.Unit:
				newScore = (int) context.simulation.globals.Get(context.enemy.unitType == UnitType.Unit4 ? "SCORE_ON_TITAN_DESTROY" : "SCORE_ON_UNIT_DESTROY");
				break;
			}
			score += newScore;
		}
	}
}
