/*
 * Gives a minion a shield pool that absorbs incoming damage before it reaches health and refills
 * over time. Start must run first to fill the pool from the minion's stats. Every absorption
 * resets a cooldown that delays regeneration.
 */
namespace Common
{
	using Messages;

	public class ShieldComponent : Component
	{
		public float shield;
		private float cooldown;

		private GameObject minion;

		public ShieldComponent(GameObject minion)
		{
			this.minion = minion;
		}

		public override void Start()
		{
			shield = minion.Stats.shield;
		}

		public override void Update(float deltaTime)
		{
			UnitStats stats = minion.Stats;
			float fullShield = stats.shield;
			if (stats.shield_regen > 0)
			{
				// The cooldown counts down every frame, and regeneration starts only once it
				// reaches zero.
				if ((cooldown -= deltaTime) <= 0)
				{
					if (shield < fullShield)
					{
						shield += stats.shield_regen * deltaTime;
						if (shield > fullShield)
						{
							shield = fullShield;
						}
					}
				}
			}
		}

		public override void SetState(GameObjectState state)
		{
			this.cooldown = state.shieldState.cooldown;
			this.shield = state.shieldState.shield;
		}

		public override void GetState(GameObjectState s)
		{
			s.shieldState = new ShieldComponentState();
			s.shieldState.cooldown = cooldown;
			s.shieldState.shield = shield;
		}

		public void OnAttacked(AttackContext context)
		{
			if (shield > 0 && !context.hitParams.shield_piercing)
			{
				// Physical damage is absorbed first, so magic damage only meets whatever shield is
				// left.
				Absorb(ref context.hitParams.damage);
				Absorb(ref context.hitParams.magic_damage);
			}
		}

		private void Absorb(ref float damage)
		{
			shield -= damage;
			damage = 0;
			cooldown = minion.Stats.shield_regen_time;
			if (shield < 0)
			{
				// Overflow passes through: a shield of 30 against 50 damage leaves 20 damage and
				// an empty shield.
				damage = -shield;
				shield = 0;
			}
		}
	}
}
