/*
 * Decides whether a game event, described by a trigger name, two lists of units and a table of
 * named numbers, meets a quest Condition. Satisfies compares the trigger name, then resolves
 * filter ids through the meta content's unitFilters and matches each filter against the target or
 * with list. A filter first narrows the list by exact field values, then checks expression fields
 * by counting units per team, category, token, element or unit id. It puts those counts into the
 * expression text and treats a nonzero MathEvaluator result as a match. Each expression string
 * passes through quest-parameter substitution and then the caller's FilterMods before it is
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using ServiceMessages;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections;
using Common;

namespace Model
{
	public class TriggerContext
	{
		/// <summary>
		/// Compared by plain string equality with Condition.trigger, so a Condition with a null
		/// trigger only matches a context whose trigger is also null.
		/// </summary>
		public string trigger = null;
		public int value;

		/// <summary>
		/// Units the event acted on; `with` holds the other units taking part, and it is the list
		/// that both the with and the without filters test.
		/// </summary>
		public List<Unit> target = new List<Unit>();
		public List<Unit> with = new List<Unit>();

		/// <summary>
		/// Named numbers that EvalExpression substitutes into a condition's context expression
		/// before evaluating it.
		/// </summary>
		public Dictionary<string, float> contextValues = new Dictionary<string, float>();

		/// <summary>
		/// The member names "Player" and "Enemy" are what filter texts are compared against,
		/// through ToString in by_team and through name replacement in EvaluateEnum.
		/// </summary>
		public enum Team
		{
			Player = 0,
			Enemy = 1,
		}

		/// <summary>
		/// Flat snapshot of a unit that joins static unit data from the meta content with the
		/// levels taken from the player's profile unit.
		/// </summary>
		[System.Diagnostics.DebuggerDisplayAttribute("{team} {id}")]
		public class Unit
		{
			public string id;
			public Team team;
			public Category category;
			public string token;
			public Element element;

			public string[] tags;
			public int level, auto_level, power_level;
		}

		/// <summary>
		/// Null profile units are dropped silently, because CreateUnit returns null for them.
		/// </summary>
		public void AddUnit(ServiceMessages.Unit profileUnit, Team team, Lanes.MetaContentParser metaContent)
		{
			var unit = CreateUnit(profileUnit, team, metaContent);
			if(unit != null) with.Add(unit);
		}

		public void AddTarget(ServiceMessages.Unit profileUnit, Team team, Lanes.MetaContentParser metaContent)
		{
			var unit = CreateUnit(profileUnit, team, metaContent);
			if(unit != null) target.Add(unit);
		}

		/// <summary>
		/// Takes id, category, token, element and tags from the meta unit data found under the
		/// profile unit's name, and takes the three levels from the profile unit itself.
		/// </summary>
		static public Unit CreateUnit(ServiceMessages.Unit profileUnit, Team team, Lanes.MetaContentParser metaContent)
		{
			if(profileUnit != null) {
				var data = metaContent.unitsData[profileUnit.name];
				return new Unit { 
					id = data.id, 
					team = team,
					category = (Category)data.category, 
					token = data.token_name, 
					element = (Element)data.element, 
					tags = data.tags, 
					level = profileUnit.level, 
					auto_level = profileUnit.auto_level, 
					power_level = profileUnit.power_level };
			}
			return null;
		}


		/// <summary>
		/// Every check must pass, so the first failing check decides the result; an empty target or
		/// with filter id counts as a pass.
		/// </summary>
		public bool Satisfies(Condition condition, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			if(condition.trigger != this.trigger) return false;

			if(!FilterMatch(condition.target, content, profile, parameters, target)) return false;
			if(!FilterMatch(condition.with, content, profile, parameters, with)) return false;
            // The without filter is tested against the with list and inverts the result, so any
            // match there rejects the condition.
            if (!string.IsNullOrEmpty(condition.without))
            {                
                if (FilterMatch(condition.without, content, profile, parameters, with)) return false;
            }

			// Runs last, after all unit filters have passed; a result of exactly 0 rejects the
			// condition.
			if(!string.IsNullOrEmpty(condition.contextExpression) &&  !TestExpression(condition.contextExpression)) return false;

			return true;
		}


		/// <summary>
		/// Swaps each key for its value written in invariant culture, which keeps a '.' decimal
		/// separator whatever the locale; with contextValues {"kills": 3}, "kills&gt;2" becomes
		/// "3&gt;2" before evaluation.
		/// </summary>
		public double EvalExpression(string expression)
		{
			foreach(var kv in this.contextValues) {
				expression = expression.Replace(kv.Key, kv.Value.ToString(CultureInfo.InvariantCulture));
			}
			return MathEvaluator.Evaluate(expression);
		}


		bool TestExpression(string expression)
		{			
			return EvalExpression(expression) != 0;
		}


		static public bool FilterMatch(string filter_id, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, List<Unit> list)
        {
        	return FilterMatch(filter_id, content, profile, parameters, list, new FilterMods());
        }
		
		/// <summary>
		/// A filter id that is empty or absent from unitFilters matches any list, including an
		/// empty one.
		/// </summary>
		static public bool FilterMatch(string filter_id, Lanes.MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters, List<Unit> list, FilterMods filterMod)
		{
			if(string.IsNullOrEmpty(filter_id) || !content.unitFilters.Keys.Contains(filter_id)) return true;
			return FilterMatch(content.unitFilters[filter_id], content, profile, parameters, list, filterMod);
		}

		public delegate string FilterMod(string s);

		/// <summary>
		/// One text transform per filter expression field, each applied to that field's raw string
		/// before it is evaluated.
		/// </summary>
		public class FilterMods
		{
			public FilterMod team = InGame.Utils.TextUtils.Identity;
			public FilterMod category = InGame.Utils.TextUtils.Identity;
			public FilterMod token = InGame.Utils.TextUtils.Identity;
			public FilterMod element = InGame.Utils.TextUtils.Identity;
			public FilterMod name = InGame.Utils.TextUtils.Identity;
			public FilterMod level = InGame.Utils.TextUtils.Identity;
			public FilterMod auto_level = InGame.Utils.TextUtils.Identity;
			public FilterMod power_level = InGame.Utils.TextUtils.Identity;
		}

		/// <summary>
		/// Chains the transforms so quest-parameter substitution runs first and the original mod
		/// then receives the substituted text.
		/// </summary>
		internal class ApplyParameters : FilterMods
		{
			internal ApplyParameters(FilterMods original, Lanes.MetaContentParser metaContent, PlayerProfileData profile, List<QuestParameter> parameters)
			{
				team = s => original.team(QuestParameters.Apply(s, parameters, metaContent, profile));
				category = s => original.category(QuestParameters.Apply(s, parameters, metaContent, profile));
				token = s => original.token(QuestParameters.Apply(s, parameters, metaContent, profile));
				element = s => original.element(QuestParameters.Apply(s, parameters, metaContent, profile));
				name = s => original.name(QuestParameters.Apply(s, parameters, metaContent, profile));
				level = s => original.level(QuestParameters.Apply(s, parameters, metaContent, profile));
				auto_level = s => original.auto_level(QuestParameters.Apply(s, parameters, metaContent, profile));
				power_level = s => original.power_level(QuestParameters.Apply(s, parameters, metaContent, profile));
			}
		}


		static public bool FilterMatch(UnitFilter filter, Lanes.MetaContentParser metaContent, PlayerProfileData profile, List<QuestParameter> parameters, List<Unit> list, FilterMods filterMod)
		{
			// Replacing the parameter here means callers never apply QuestParameters themselves.
			filterMod = new ApplyParameters(filterMod, metaContent, profile, parameters);

			// The by_ fields narrow the list by exact text equality, and each narrowing sees only
			// the units left by the one before it.
			if(!string.IsNullOrEmpty(filter.by_team)) list = list.Where<TriggerContext.Unit>(u => u.team.ToString() == filter.by_team).ToList<TriggerContext.Unit>();
			if(!string.IsNullOrEmpty(filter.by_category)) list = list.Where<TriggerContext.Unit>(u => u.category.ToString() == filter.by_category).ToList<TriggerContext.Unit>();
			if(!string.IsNullOrEmpty(filter.by_token)) list = list.Where<TriggerContext.Unit>(u => u.token == filter.by_token).ToList<TriggerContext.Unit>();
			if(!string.IsNullOrEmpty(filter.by_element)) list = list.Where<TriggerContext.Unit>(u => u.element.ToString() == filter.by_element).ToList<TriggerContext.Unit>();
			// Keeps units that share at least one tag with by_tags; an empty by_tags leaves the
			// list unchanged.
			if(filter.by_tags.Length > 0) list = list.Where<TriggerContext.Unit>(u => u.tags.Intersect(filter.by_tags).Any()).ToList<TriggerContext.Unit>();

			// Without any expression field, the filter only asks whether at least one unit
			// survived the narrowing.
			if(string.IsNullOrEmpty(filter.team) 
				&& string.IsNullOrEmpty(filter.category) 
				&& string.IsNullOrEmpty(filter.token) 
				&& string.IsNullOrEmpty(filter.element) 
				&& string.IsNullOrEmpty(filter.name) 
				&& string.IsNullOrEmpty(filter.level)
				&& string.IsNullOrEmpty(filter.auto_level)
				&& string.IsNullOrEmpty(filter.power_level)) return list.Count > 0;

			// Each expression sees only the narrowed list; an empty field evaluates to true, and
			// for the three level fields a unit id stands for the sum of that level over matching
			// units.
			return
				EvaluateEnum<Team>(filterMod.team(filter.team), list.Select(u => u.team)) &&
				EvaluateEnum<Category>(filterMod.category(filter.category), list.Select(u => u.category)) &&
				Evaluate<string>(filterMod.token(filter.token), list.Select(u => u.token), metaContent.tokens.Values.Select(t => t.id)) &&
				EvaluateEnum<Element>(filterMod.element(filter.element), list.Select(u => u.element)) && 
				Evaluate<string>(filterMod.name(filter.name), list.Select(u => u.id), metaContent.unitsData.Values.Select(u => u.id)) &&
				Evaluate<KeyValuePair<string, int>, string>(filterMod.level(filter.level), list.Select(u => new KeyValuePair<string, int>(u.id, u.level)), metaContent.unitsData.Values.Select(u => u.id), (kv) => kv.Key, (kv) => kv.Value) &&
				Evaluate<KeyValuePair<string, int>, string>(filterMod.auto_level(filter.auto_level), list.Select(u => new KeyValuePair<string, int>(u.id, u.auto_level)), metaContent.unitsData.Values.Select(u => u.id), (kv) => kv.Key, (kv) => kv.Value) &&
				Evaluate<KeyValuePair<string, int>, string>(filterMod.power_level(filter.power_level), list.Select(u => new KeyValuePair<string, int>(u.id, u.power_level)), metaContent.unitsData.Values.Select(u => u.id), (kv) => kv.Key, (kv) => kv.Value)
			;
		}

		static bool EvaluateEnum<T>(string expression, IEnumerable<T> list)
		{
			return Evaluate(expression, list, Enum.GetValues(typeof(T)).Cast<T>());
		}

		static bool Evaluate<T>(string expression, IEnumerable<T> list, IEnumerable<T> names)
		{
			return Evaluate(expression, list, names, o => o, o => 1);
		}

		/// <summary>
		/// Counts are keyed by every known name, so a name with no units becomes 0 in the
		/// expression; with units Player, Player, Enemy, "Player&gt;=2" becomes "2&gt;=2".
		/// </summary>
		static bool Evaluate<V, K>(string expression, IEnumerable<V> list, IEnumerable<K> names, Func<V, K> nameOf, Func<V, int> valueOf)
		{
			if(string.IsNullOrEmpty(expression)) return true;

			var counts = new Dictionary<K, int>();
			// Dictionary.Add throws on a repeated key, so names must be distinct.
			foreach(var o in names) counts.Add(o, 0);
			foreach(var e in list) {
				var n = nameOf(e);
				// Units whose key is not among the known names add nothing.
				if(counts.ContainsKey(n))  
					counts[n] += valueOf(e);	
			}

			// Longer names are replaced first so that a name contained in another, such as "Fire"
			// inside "FireBird", does not break the longer one.
			foreach(var o in names.OrderByDescending(value => value.ToString().Length)) {
				expression = expression.Replace(o.ToString(), counts[o].ToString());				
			}

			// Any nonzero result counts as true.
			if(MathEvaluator.Evaluate(expression) == 0) return false;
			return true;
		}

		/// <summary>
		/// Keeps profile units with level above 0 and gives each of them the requested team.
		/// </summary>
		static public List<Unit> UnitsFromProfile(PlayerProfileData profile, Lanes.MetaContentParser content, Team team = Team.Player, bool includeSponsored = true)
		{			
			return profile.AllAvailableUnits(true, includeSponsored).Where<ServiceMessages.Unit>(unit => unit.level > 0).Select<ServiceMessages.Unit, TriggerContext.Unit>(unit => CreateUnit(unit, team, content)).ToList<TriggerContext.Unit>();
		}


		/// <summary>
		/// Returns the unit data of every identifier in the filter's name expression that is a
		/// known unit name, in the order found; repeated identifiers appear repeatedly.
		/// </summary>
		internal static IEnumerable<Lanes.UnitData> FindUnits(string filter, Lanes.MetaContentParser content)
		{
			if(string.IsNullOrEmpty(filter) || !content.unitFilters.Keys.Contains(filter)) return new Lanes.UnitData[0];

			var result = new List<Lanes.UnitData>();

			var unitFilter = content.unitFilters[filter];
			// Identifiers start with a letter, followed by letters, digits or underscores, so
			// numbers and operators in the expression are skipped.
			var matches = Regex.Matches(unitFilter.name, "[A-Za-z]+[A-Za-z_0-9]*");
			foreach(Match m in matches) {
				if(content.unitsData.Keys.Contains(m.Value)) result.Add(content.unitsData[m.Value]);
			}
			return result;
		}
	}

}
