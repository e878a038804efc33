/*
 * Static helpers for quest screens. They build localized condition text, format the time left
 * before the next mission, resolve a gacha reward's box image, load a header sprite, and format a
 * stage's progress string. BakeConditionText, GetMissionsHeader and DisplayProgress follow the
 * same logic the stage row controller uses. DisplayProgress returns the text instead of writing it
 * to a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Menus.PanelControllers;
using InGame.Utils;
using ServiceMessages;
using Model;
using UnityEngine;
using Utils = InGame.Utils.Utils;
using Condition = Model.Condition;
using Gacha = ServiceMessages.Gacha;

internal static class QuestUtils
{
	public const string TID_QUEST_READY = "TID_LOAD_NEXT_MISSION_TAB";
	[Tooltip("{0}=current\n{1}=total\n{2}=percentage\n{3}=decimal")]
	public const string progressTextFormat = "{0}/{1}";

	public static string BakeConditionText(string text, List<string> textArgs)
	{
		if (text == null || textArgs == null)
		{
			Common.Logger.LogError(String.Format("BakeConditionText: Null condition text parameters"));
			return string.Empty;
		}

		// The arguments are copied to an array, so localizing the ones that start with TID leaves
		// the caller's list unchanged.
		var args = textArgs.ToArray();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i].StartsWith("TID"))
			{
				args[i] = LocUtils.Localize(args[i]);
			}
		}

		var format = LocUtils.Localize(text);
		// String.Format throws when the localized text has malformed braces or more placeholders
		// than arguments. In that case the unformatted localized text is returned.
		try
		{
			var value = String.Format(format, args);
			return value;
		}
		catch
		{
			Debug.LogError("Incorrect parameter format in content: text=" + text);
			return format;
		}
	}

	public static string GetRemainingTimeString(float duration, string timestamp, DateTime now, out bool skippable)
	{
		if (String.IsNullOrEmpty(timestamp))
		{
			skippable = false;
			return LocUtils.Localize(TID_QUEST_READY);
		}

		var remainingTime = Utils.GetRemainingTime(duration, timestamp, now);
		// Zero or negative time left means the wait is over, so skippable is set and the ready
		// text is returned instead of a countdown.
		skippable = remainingTime.TotalMilliseconds <= 0;
		// One second is added before formatting; with 0.5 s left the span passed to the formatter
		// is 1.5 s.
		remainingTime = remainingTime.Add(TimeSpan.FromSeconds(1));
		return !skippable ? TextUtils.Format(remainingTime) : LocUtils.Localize(TID_QUEST_READY);
	}

	public static string getRemainingTime(float duration, string timestamp, DateTime now)
	{
		if (String.IsNullOrEmpty(timestamp))
		{
			return LocUtils.Localize(TID_QUEST_READY);
		}

		var remainingTime = Utils.GetRemainingTime(duration, timestamp, now);
		// There is no elapsed-time check here, so an expired timer is still formatted as a span
		// with the extra second added.
		remainingTime = remainingTime.Add(TimeSpan.FromSeconds(1));
		return TextUtils.Format(remainingTime);
	}

	public static string getGachaIcon(Bundle reward)
	{
		// Only the bundle's first gacha is used, and its type name is the key into the content's
		// box table.
		Gacha gacha = reward.gachas[0];
		return Lanes.Content.Boxes[gacha.type.ToString()].image;
	}

	public static Sprite GetMissionsHeader(string image) {
		Sprite[] s = Resources.LoadAll<Sprite> ("Missions/" + image);
		if (s.Count () > 0) {
			return s.First ();
		} else {
			s = Resources.LoadAll<Sprite> ("Avatars/avatar/" + image + "_avatar");
			if (s.Count () > 0) {
				return s.FirstOrDefault (o => o.name == image + "_avatar_hud");
			} else {
				return null;
			}
		}
	}

	public static string DisplayProgress(QuestStage progress, Model.Quest.Stage stage)
	{
			// Max is the sum of the repeat counts and score the sum of the condition scores.
			// Progress must be non-null because its condition list is read.
			var score = 0;
			var max = 0;
			for (int i = 0; i < stage.conditions.Count; i++)
			{
				var condition = stage.conditions[i];
				var conditionProgress = i >= progress.conditions.Count ? null : progress.conditions[i];
				max += condition.repeat;
				score += Model.Quests.GetQuestScore(condition.eval_last, conditionProgress);
			}
			var normalized = Mathf.Clamp01((float)score / max);

				return String.Format(progressTextFormat, score, max, normalized * 100, normalized);
	}
}
