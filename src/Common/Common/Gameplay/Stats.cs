/*
 * Keeps a unit's current stats as its base stats plus a list of modifiers granted by powers. Every
 * change rebuilds the current stats from a fresh copy of the base, including adding, removing,
 * interrupting or expiring modifiers and restoring state. Each rebuild first prunes duplicate and
 * overridden modifiers, then applies the rest in list order through Mofidy. SetStats must run
 * first, since every rebuild copies originalStats. ParseModifiers turns "key:value" text into
 * modifiers.
 */
namespace Common
{
using Messages;
using System;
using System.Collections.Generic;
using System.Linq;

	internal static class StatsUtils
	{
		/// <summary>
		/// Counts down timed modifiers and removes those that run out, adding them to removed when
		/// it is given. Modifiers with time zero or less never expire. Walks backwards so RemoveAt
		/// does not skip an item; returns whether anything was removed.
		/// </summary>
		internal static bool Update(this List<StatModifier> modifiers, float deltaTime, List<StatModifier> removed = null)
		{
			bool modifiersRemoved = false;
			for (int m = modifiers.Count - 1; m >= 0; m--)
			{
				StatModifier mod = modifiers[m];
				if (mod.time > 0)
				{
					mod.time -= deltaTime;

					if (mod.time <= 0)
					{
						modifiersRemoved = true;
						if (removed != null)
						{
							removed.Add(mod);
						}
						modifiers.RemoveAt(m);
					}
				}
			}
			return modifiersRemoved;
		}

		/// <summary>
		/// Lazily yields copies. powerId replaces the copy's id only when it is non-empty;
		/// otherwise the original id is kept.
		/// </summary>
		internal static IEnumerable<StatModifier> CopiesWithId(this IEnumerable<StatModifier> mods, string powerId)
		{
			return mods.Select(o =>
			{
				StatModifier newMod = o.Copy();
				if (!string.IsNullOrEmpty(powerId))
				{
					newMod.powerId = powerId;
				}
				return newMod;
			});
		}
	}

	/// <summary>
	/// Stats modifier by powers. Every unit has a base stats (Original).
	/// This component modifies the base stats, and keeps track of the current "Stats".
	/// Powers may be instant or timed. Timed powers have the property: time > 0.
	/// </summary>
	public class StatsComponent : Component
	{
		/// <summary>
		/// Rebuilt from originalStats on every change and handed to gameObject.Stats.
		/// </summary>
		private UnitStats stats;
		private UnitStats originalStats;
		private GameObject gameObject;

		/// <summary>
		/// Scratch list reused by Update to collect the modifiers that expired this frame.
		/// </summary>
		private List<StatModifier> removed = new List<StatModifier>();
		private List<StatModifier> modifiers = new List<StatModifier>();

		/// <summary>
		/// Stat modifiers for power ups.
		/// </summary>
		public StatsComponent(GameObject gameObject)
		{
			this.gameObject = gameObject;
		}

		public override void Update(float deltaTime)
		{
			removed.Clear();
			// Apply removal of modifiers after timer expired
			if (modifiers.Update(deltaTime, removed))
			{
				ApplyModifiers();

				// Expired attack_speed modifiers change attack timing, so the attack component is
				// told to recompute.
				if (removed.Any(m => m.field == "attack_speed"
								&& gameObject.AttackComponent != null))
				{
					gameObject.AttackComponent.OnChangedAttackSpeed();
				}
			}
			
			// Sends one end event per power whose last modifier just expired. A power that still
			// has active modifiers sends none.
			foreach (var removedPowerId in removed.Select(m => m.powerId).Distinct().Where(powerId => modifiers.Any(m => m.powerId == powerId) == false))
			{
				var ev = new ViewEventArgs();
				ev.type = ViewEventArgs.VIEW_STAT_MODIFIER_END;
				ev.target = this.gameObject;
				ev.position = this.gameObject.posx;
				ev.lane = this.gameObject.lane;
				ev.powerId = removedPowerId;
				this.gameObject.DispatchEvent(ev);
			}
		}

		public override void SetState(GameObjectState state)
		{
			this.modifiers.Clear();
			// Restores the saved modifiers and rebuilds from the base, so originalStats must
			// already be set.
			state.statsState.modifiers.ForEach(x => modifiers.Add(x));
			this.stats = originalStats.Copy();
			gameObject.Stats = this.stats;
			ApplyModifiers();
		}

		public override void GetState(GameObjectState s)
		{
			s.statsState = new StatsComponentState();
			modifiers.ForEach(x => s.statsState.modifiers.Add(x.Copy()));
		}

		public UnitStats Original { get { return originalStats; } }

		public UnitStats GetStats()
		{
			return stats;
		}

		/// <summary>
		/// Adds copies tagged with powerId, when one is given, and rebuilds; always returns true.
		/// </summary>
		internal bool AddModifiers(IEnumerable<StatModifier> msgStatsModifiers, string powerId = null)
		{
			// Perform copy with optional source power id
			modifiers.AddRange(msgStatsModifiers.CopiesWithId(powerId));
			ApplyModifiers();
			return true;
		}

		internal void RemoveModifiers(string powerId)
		{
			// Checked before removal, because the attack_speed modifiers are gone afterwards.
			bool removedAttackSpeed = modifiers.Any(m => m.powerId == powerId && m.field == "attack_speed");
			modifiers.RemoveAll(m => m.powerId == powerId);
			ApplyModifiers();

			if (removedAttackSpeed && gameObject.AttackComponent != null)
			{
				gameObject.AttackComponent.OnChangedAttackSpeed();
			}
		}

		internal bool Interrupt()
		{
			// Drops only Interruptible modifiers and reports whether any were dropped; stats are
			// rebuilt either way.
			int removed = modifiers.RemoveAll(o => (o.flags & StatModifierFlags.Interruptible) != 0);
			ApplyModifiers();
			return removed > 0;
		}

		/// <summary>
		/// Percentage factors always scale the original value, so they add rather than compound:
		/// two +10% dps modifiers on 100 give 120, not 121. Fields with no matching branch change
		/// nothing.
		/// </summary>
		public static void Mofidy(List<StatModifier> modifiers, ref UnitStats stats, UnitStats original, GameObject gameObject = null)
		{
			var src = gameObject != null ? string.Format("{0}({1}) : ", gameObject.Stats.name, gameObject.gameObjectId) : string.Empty;
			foreach (StatModifier m in modifiers)
			{
				if (m.field == "dps")
				{
					Modify(ref stats.dps, original.dps, m);
					Logger.Log(string.Format("\t{2}Mod dps {0} -> {1}", original.dps, stats.dps, src), Logger.Level.Medium);
				}
				else if (m.field == "attack_speed")
				{
					// attack_speed scales attack_rate, charge and recover together.
					Modify(ref stats.attack_rate, original.attack_rate, m);
					Modify(ref stats.charge, original.charge, m);
					Modify(ref stats.recover, original.recover, m);

					AttackComponent atkC = gameObject != null ? gameObject.AttackComponent : null;
					if (atkC != null)
					{
						atkC.OnChangedAttackSpeed();
					}

					Logger.Log(string.Format("\t{2}Mod attack_rate {0} -> {1}", original.attack_rate, stats.attack_rate, src), Logger.Level.Medium);
				}
				else if (m.field == "INTERNAL_MVT_SPEED")
				{
					// Blue units move with negative speed. For them, invert makes a sum push speed
					// further below zero and stops it from turning positive. INTERNAL_MVT_SPEED
					// skips the clamp, while mvt_speed applies it.
					Modify(ref stats.speed, original.speed, m, false, Math.Sign(original.speed) < 0);
					Logger.Log(string.Format("\t{2}Mod speed {0} -> {1}", original.speed, stats.speed, src), Logger.Level.Medium);
				}
				else if (m.field == "mvt_speed")
				{
					Modify(ref stats.speed, original.speed, m, true, Math.Sign(original.speed) < 0);
					Logger.Log(string.Format("\t{2}Mod speed {0} -> {1}", original.speed, stats.speed, src), Logger.Level.Medium);
				}
				else if (m.field == "range")
				{
					Modify(ref stats.range, original.range, m);
					Logger.Log(string.Format("\t{2}Mod range {0} -> {1}", original.range, stats.range, src), Logger.Level.Medium);
				}
				else if (m.field == "hp")
				{
					Modify(ref stats.hp, original.hp, m);
					Logger.Log(string.Format("\t{2}Mod hp {0} -> {1}", original.hp, stats.hp, src), Logger.Level.Medium);
				}
				else if (m.field == "hp_regen")
				{
					// hp_regen and shield_regen are not clamped.
					Modify(ref stats.hp_regen, original.hp_regen, m, false);
					Logger.Log(string.Format("\t{2}Mod hp_regen {0} -> {1}", original.hp_regen, stats.hp_regen, src), Logger.Level.Medium);
				}
				else if (m.field == "shield_regen")
				{
					Modify(ref stats.shield_regen, original.shield_regen, m, false);
					Logger.Log(string.Format("\t{2}Mod shield_regen {0} -> {1}", original.shield_regen, stats.shield_regen, src), Logger.Level.Medium);
				}
				else if (m.field == "base_shield")
				{
					Modify(ref stats.shield, original.shield, m);
					Logger.Log(string.Format("\t{2}Mod shield {0} -> {1}", original.shield, stats.shield, src), Logger.Level.Medium);
				}
				else if (m.field == "magic_dps")
				{
					Modify(ref stats.magic_dps, original.magic_dps, m);
					Logger.Log(string.Format("\t{2}Mod magic_dps {0} -> {1}", original.magic_dps, stats.magic_dps, src), Logger.Level.Medium);
				}
				else if (m.field == "magic_resistance")
				{
					Modify(ref stats.magic_resistance, original.magic_resistance, m);
					Logger.Log(string.Format("\t{2}Mod magic_resistance {0} -> {1}", original.magic_resistance, stats.magic_resistance, src), Logger.Level.Medium);
				}
				else if (m.field == "resistance")
				{
					Modify(ref stats.resistance, original.resistance, m);
					Logger.Log(string.Format("\t{2}Mod resistance {0} -> {1}", original.resistance, stats.resistance, src), Logger.Level.Medium);
				}
				else if (m.field == "mana_reload_rate")
				{
					Modify(ref stats.mana_reload_rate, original.mana_reload_rate, m);
					Logger.Log(string.Format("\t{2}Mod mana_reload_rate {0} -> {1}", original.mana_reload_rate, stats.mana_reload_rate, src), Logger.Level.Medium);
				}
			}
		}

		/// <summary>
		/// Parses entries of the form "key:value". time and the stack, override, infect and
		/// interruptible flags are read once from the whole list and shared by every modifier it
		/// returns.
		/// </summary>
		public static List<StatModifier> ParseModifiers(List<string> modifiers, bool warn = true)
		{
			List<StatModifier> modified = new List<StatModifier>();

			float time = Parameter.ParseFloat(modifiers, "time", 0);
			StatModifierFlags flags = StatModifierFlags.None;
			if (Parameter.ParseBool(modifiers, "stack", false))
			{
				flags |= StatModifierFlags.Stack;
			}
			if (Parameter.ParseBool(modifiers, "override", false))
			{
				flags |= StatModifierFlags.Override;
			}
			if (Parameter.ParseBool(modifiers, "infect", false))
			{
				flags |= StatModifierFlags.Infect;
			}
			if (Parameter.ParseBool(modifiers, "interruptible", false))
			{
				flags |= StatModifierFlags.Interruptible;
			}

			string[] validModifiers = new string[] { "dps", "attack_speed", "mvt_speed", "range", "hp", "hp_regen", "shield_regen", "magic_dps", "magic_resistance", "base_shield", "resistance", "mana_reload_rate", "shield" };
			// These control keys are skipped without a warning; any other unknown key warns when
			// warn is set.
			string[] ignoreModifiers = new string[] { "time", "stack", "override", "infect", "interruptible", "halt" };

			foreach (string mod in modifiers)
			{
				// Each accepted entry must contain ':' so that kv[1] exists.
				string[] kv = mod.Split(':');
				string type = kv[0];

				if (validModifiers.Contains(type) == false)
				{
					if (warn && !ignoreModifiers.Contains(type))
					{
						Logger.LogWarning("Unsupported stat modifier: '" + mod + "' on list '" + InGame.Utils.TextUtils.Format(modifiers, "{", "}", ", ") + "'");
					}
					continue;
				}

				StatModifier value = new StatModifier();
				value.field = type;
				value.time = time;
				value.flags = flags;

				string valStr = kv[1];
				if (valStr.Length >= 1)
				{
					char last = valStr[valStr.Length - 1];
					// A trailing '%' gives a factor, so "dps:25%" yields factor 0.25, while
					// "range:2" yields sum 2. Invariant culture makes '.' the decimal separator.
					if (last == '%')
					{
						value.factor = float.Parse(valStr.Substring(0, valStr.Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 100.0f;
					}
					else
					{
						value.sum = float.Parse(valStr, System.Globalization.CultureInfo.InvariantCulture);
						value.factor = 0.0f;
					}
				}

				modified.Add(value);
			}
			return modified;
		}

		private void ApplyModifiers()
		{
			this.stats = originalStats.Copy();
			gameObject.Stats = this.stats;

			List<StatModifier> optimized = new List<StatModifier>();
			for (int i = 0; i < modifiers.Count; ++i)
			{
				StatModifier mod1 = modifiers[i];

				bool apply = true;
				for (int j = i + 1; j < modifiers.Count; ++j)
				{
					StatModifier mod2 = modifiers[j];
					// A modifier is dropped when a later one has the same field and powerId,
					// unless it is flagged Stack and the later one lacks Override. Without Stack
					// only the newest applies; two Stack +10% dps modifiers from one power apply
					// as +20%.
					if (mod1.field == mod2.field && mod1.powerId == mod2.powerId)
					{
						if (!((mod1.flags & StatModifierFlags.Stack) != 0 && (mod2.flags & StatModifierFlags.Override) == 0))
						{
							apply = false;
							break;
						}
					}
				}

				if (apply)
				{
					// An Override modifier discards every earlier accepted modifier on the same
					// field, from any power.
					if ((mod1.flags & StatModifierFlags.Override) != 0)
					{
						for (int j = optimized.Count - 1; j >= 0; --j)
						{
							StatModifier mod2 = optimized[j];
							if (mod1.field == mod2.field)
							{
								optimized.RemoveAt(j);
							}
						}
					}

					optimized.Add(mod1);
				}
			}

			Mofidy(optimized, ref this.stats, originalStats, gameObject);
		}

		public static void Modify(ref float field, float originalField, StatModifier m, bool clampToZero = true, bool invert = false)
		{
			// A nonzero sum takes precedence. Otherwise the factor scales the original value:
			// original 8 with factor -0.25 adds -2. With invert the sum is subtracted, and the
			// clamp caps the result at zero instead of flooring it.
			if (m.sum != 0)
			{
				field += (!invert ? m.sum : -m.sum);
			}
			else
			{
				field += originalField * m.factor;
			}
			if (clampToZero)
			{
				// Don't want negative reload times.
				if (!invert ? field < 0 : field > 0)
				{
					field = 0;
				}
			}
		}

		private static void Modify(ref int field, int originalField, StatModifier m, bool clampToZero = true, bool invert = false)
		{
			if (m.sum != 0)
			{
				field += (int)(!invert ? m.sum : -m.sum);
			}
			else
			{
				// The factor product is truncated toward zero: hp 105 with factor 0.1 adds 10.
				field += (int)(originalField * m.factor);
			}
			if (clampToZero)
			{
				// Don't want negative reload times.
				if (!invert ? field < 0 : field > 0)
				{
					field = 0;
				}
			}
		}

		public void SetStats(UnitStats stats)
		{
			// Current and base stats are separate copies. Blue speed is negated in both, which is
			// why speed modifiers invert for negative originals.
			this.stats = stats.Copy();
			gameObject.Stats = this.stats;
			this.originalStats = stats.Copy();

			if (gameObject.team == PlayerTeam.Blue)
			{
				this.stats.speed *= -1;
				this.originalStats.speed *= -1;
			}
		}

		public IEnumerable<StatModifier> Modifiers { get { return modifiers; } }

		internal class SameIdAndField : IEqualityComparer<StatModifier>
		{
			public bool Equals(StatModifier x, StatModifier y)
			{
				return x.powerId == y.powerId && x.field == y.field;
			}

			public int GetHashCode(StatModifier obj)
			{
				return obj.GetHashCode();
			}
		}
	}
}
