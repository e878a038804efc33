/*
 * Attaches one configured passive power to a game object and applies it when an attack matches the
 * trigger the power names. OnAttacking passes each attack to the first invoker on the attacker's
 * team and to the attacker as "OnAttack", and to the enemy as "OnAttacked". Each passive applies
 * its effect only when its own trigger matches. The constructor builds one of two effects:
 * ModifyDamage scales the hit damage, and ModifyStats adds stat modifiers to the attacker or the
 * enemy.
 */
using Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
	public class PassiveComponent : Component
	{
		Messages.PassivePower passive;
		PassiveEffect effect;

		public PassiveComponent(GameObject minion, PassivePower passive)
		{

			this.passive = passive;
			// An unknown effect name leaves effect null, so this passive never does anything.
			if (passive.effect == "ModifyDamage")
			{
				this.effect = new ModifyDamage(passive.parameters);
			}
            else if (passive.effect == "ModifyStats")
            {
                this.effect = new ModifyStats(passive.id, passive.parameters);
            }
            else
			{
				Logger.LogWarning("Passive effect not supported: " + passive.effect);
			}
		}

		public override void Update(float deltaTime)
		{
		}

		public override void SetState(GameObjectState state)
		{
		}

		public override void GetState(GameObjectState s)
		{
		}

		public void OnAttacking(AttackContext context)
		{
			GameObject invoker = null;
			// With no attacker, no passive runs, not even the enemy's.
			if (context.attacker != null)
			{
				IEnumerable<GameObject> invokers = context.simulation.GetObjectsByType(GameObjectType.Invoker, context.attacker.team);
				if (invokers.Any())
				{
					// The invoker and the attacker both act on the same context, so two
					// ModifyDamage passives multiply together: factors of 0.5 and 2 leave the
					// damage unchanged.
					invoker = invokers.ElementAt(0);
					var inv = invoker.PassiveComponent;
					if (inv != null)
					{
						inv.OnAttack(context);
					}
				}
				var att = context.attacker.PassiveComponent;
				if (att != null)
				{
					att.OnAttack(context);
				}
				var enm = context.enemy.PassiveComponent;
				if (enm != null)
				{
					enm.OnAttacked(context);
				}
			}
		}

		private void OnAttack(AttackContext context)
		{
			if (effect == null)
			{
				return;
			}
			if ("OnAttack" != passive.trigger)
			{
				return;
			}

			effect.Apply(context);
		}

		private void OnAttacked(AttackContext context)
		{
			if (effect == null)
			{
				return;
			}
			if ("OnAttacked" != passive.trigger)
			{
				return;
			}

			effect.Apply(context);
		}

		private bool Match(List<string> tags, List<string> passiveTags)
		{
			if (tags.Contains("any"))
			{
				return true;
			}
			return passiveTags.Any(x => tags.Any(y => y == x));
		}
	}

	class ModifyDamage : PassiveEffect
	{
		float factor;

		public ModifyDamage(List<string> parameters)
		{
			// The fallback passed to ParseFloat is 0, so a missing factor would zero the damage.
			this.factor = Parameter.ParseFloat(parameters, "factor", 0);
		}

		public void Apply(AttackContext context)
		{
			context.hitParams.damage *= this.factor;
		}
	}

    class ModifyStats : PassiveEffect
    {
        string powerId;
        List<string> parameters;

        public ModifyStats(string powerId, List<string> parameters)
        {
            this.powerId = powerId;
            this.parameters = parameters;
        }

        public void Apply(AttackContext context)
        {
            Logger.Log("Frame: " + context.simulation.GetFrame() + ", " + context.attacker.gameObjectId + " -> " + context.enemy.gameObjectId + ", powerId: " + powerId, Logger.Level.Medium);

            // Without modifyEnemy the attacker is modified; the modifiers are added under the
            // power's id.
            bool modifyEnemy = Parameter.ParseBool(parameters, "modifyEnemy", false);
            GameObject modified = modifyEnemy ? context.enemy : context.attacker;
            modified.AddModifiers(StatsComponent.ParseModifiers(parameters, true), powerId);
        }
    }
}
