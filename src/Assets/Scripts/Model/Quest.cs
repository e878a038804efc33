/*
 * Quest templates hold stages of conditions plus reward and text strings. Instantiate builds a
 * concrete quest by running the quest's text fields, each stage's strings and each condition
 * through QuestParameters.Apply with one parameter list, so a single template yields a separate
 * quest per parameter set. ParametrizedId builds the matching identifier from the same list.
 * Condition stores repeat and eval_last as strings, so substitution can fill them in before they
 * are parsed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanes;
using InGame.Utils;
using ServiceMessages;

namespace Model
{
	[System.Diagnostics.DebuggerDisplay("{id}({name})")]
	public class Quest 
	{
		public enum Obtain { Default, Once, Never, First }
		
		[System.Diagnostics.DebuggerDisplay("{text}")]
		public class Stage
		{
			public List<Condition> conditions = new List<Condition>();
			public string reward = string.Empty;
			public string text = string.Empty;
			public List<string> textArgs = new List<string>();
		}
		
		public string id;
		public string name;
		public string icon;
		public string filter;
		public float timeNext;
		public float timePass;
		public int slot;
		public string chain;
		public Obtain obtain;
		public List<Stage> stages = new List<Stage>();
		public List<QuestParameters.Type> parameters = new List<QuestParameters.Type>();

		/// <summary>
		/// Builds a new Quest rather than editing the template. Id, times, slot and obtain are
		/// copied as they are, while name, icon, filter, chain and every stage string are
		/// substituted.
		/// </summary>
		internal Quest Instantiate(MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			Quest newQuest = new Quest();
			newQuest.id = this.id;
			newQuest.name = QuestParameters.Apply(name, parameters, content, profile);
			newQuest.icon = QuestParameters.Apply(icon, parameters, content, profile);
			newQuest.filter = QuestParameters.Apply(filter, parameters, content, profile);
			newQuest.chain = QuestParameters.Apply(chain, parameters, content, profile);
			newQuest.timeNext = this.timeNext;
			newQuest.timePass = this.timePass;
			newQuest.slot = this.slot;
			newQuest.obtain = this.obtain;
			// Here this.parameters is the field of QuestParameters.Type entries, not the method
			// argument of the same name, which only feeds substitution.
			newQuest.parameters = this.parameters.Clone().ToList();
			// Every stage, condition list and text-argument list is rebuilt, so later changes to
			// the instance never reach the template's lists.
			newQuest.stages = this.stages.Select(s => {
				var stage = new Stage();
				stage.conditions = s.conditions.Select(c => c.Instantiate(content, profile, parameters)).ToList();
				stage.reward = QuestParameters.Apply(s.reward, parameters, content, profile);
				stage.text = QuestParameters.Apply(s.text, parameters, content, profile);
				stage.textArgs = s.textArgs.Select((string arg) => {
					return QuestParameters.Apply(arg, parameters, content, profile);
				}).ToList();
				return stage; }).ToList();
			return newQuest;
		}
		
		/// <summary>
		/// With an empty list the bare id is returned. Otherwise the parameter values are joined by
		/// FormatConvert with "(", ")" and "," as the delimiters passed.
		/// </summary>
		public string ParametrizedId(List<QuestParameter> list)
		{
			return this.id + ((list.Count > 0) ? list.FormatConvert( (QuestParameter param) => { return param.value; }, "(", ")", ",") : string.Empty);
		}
	}
	
	[System.Diagnostics.DebuggerDisplay("{id}")]
	public class UnitFilter
	{
		public string id;
		public string by_team = string.Empty;
		public string by_category = string.Empty;
		public string by_token = string.Empty;
		public string by_element = string.Empty;
		public string[] by_tags = new string[]{};

		public string team = string.Empty;
		public string category = string.Empty;
		public string token = string.Empty;
		public string element = string.Empty;
		public string name = string.Empty;
		public string level = string.Empty;
		public string auto_level = string.Empty;
		public string power_level = string.Empty;
	}

	[System.Diagnostics.DebuggerDisplay("{id}")]
	public class Condition
	{
		public string id = string.Empty;
		public string trigger = string.Empty;
		public string target = string.Empty;
		public string with = string.Empty;
		public string without = string.Empty;
		public string repeat_str = "1";
		public string eval_last_str = string.Empty;
		public string contextExpression = string.Empty;

		/// <summary>
		/// By default a condition counts in tutorial, ranked and casual modes; Instantiate copies
		/// these flags unchanged.
		/// </summary>
		public Common.EGameModeUtils.Flags modes = Common.EGameModeUtils.Flags.Tutorial | Common.EGameModeUtils.Flags.Ranked | Common.EGameModeUtils.Flags.Casual;

		/// <summary>
		/// Unparseable text falls back to 1, the same as the default repeat_str; for example "3"
		/// gives 3 and "x" gives 1.
		/// </summary>
		public int repeat
		{
			get { int num; if (int.TryParse(repeat_str, out num)) return num; return 1; }
		}

		/// <summary>
		/// Unlike repeat, a failed parse gives 0, because TryParse sets num to 0 on failure; for
		/// example "" gives 0.
		/// </summary>
		public int eval_last
		{
			get { int num = 0; int.TryParse(eval_last_str, out num); return num; }
		}

		/// <summary>
		/// Every string field is substituted, including repeat_str and eval_last_str, so these
		/// numbers can come from parameters and are parsed only when repeat or eval_last is read.
		/// </summary>
		internal Condition Instantiate(MetaContentParser content, PlayerProfileData profile, List<QuestParameter> parameters)
		{
			Condition newCondition = new Condition();
			newCondition.id = this.id;
			newCondition.trigger = QuestParameters.Apply(trigger, parameters, content, profile);
			newCondition.with = QuestParameters.Apply(with, parameters, content, profile);
			newCondition.without = QuestParameters.Apply(without, parameters, content, profile);
			newCondition.target = QuestParameters.Apply(target, parameters, content, profile);
			newCondition.repeat_str = QuestParameters.Apply(repeat_str, parameters, content, profile);
			newCondition.eval_last_str = QuestParameters.Apply(eval_last_str, parameters, content, profile);
			newCondition.contextExpression = QuestParameters.Apply(contextExpression, parameters, content, profile);
			newCondition.modes = this.modes;

			return newCondition;
		}
	}
}
