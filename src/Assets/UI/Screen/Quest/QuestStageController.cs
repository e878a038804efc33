/*
 * Fills one quest stage row from the quest's content definition and the player's saved progress
 * for that stage. Setup looks the quest up by progress.id and acts only when the stage index
 * exists. It then sets the completion check, the localized stage text, the reward bundle, a header
 * sprite taken from the quest icon, and the progress label. DisplayProgress adds up each
 * condition's repeat count as the maximum and each condition's score as the current value. It
 * shows the label only for a stage that has progress and is not yet completed.
 */
using System;
using System.Linq;
using ServiceMessages;
using Lanes;
using UnityEngine;
using Condition = Model.Condition;

public class QuestStageController : MonoBehaviour
{
	public GameObject check;
	public UILabel text;
	[Tooltip("Shows the first unit found on the 'with' column filter of any condition")]
	public UI2DSprite avatarWith;
	public UILabel progressText;
	public QuestRewardController reward;

	public Lanes.Avatar avatarFormat = Lanes.Avatar.Hud;
	[Tooltip("{0}=current\n{1}=total\n{2}=percentage\n{3}=decimal")]
	public string progressTextFormat = "{0}/{1}";

	internal void Setup(QuestProgress progress, int stageIndex)
	{
		var quest = Lanes.Content.Quests[progress.id];
		// When the index is past the quest's last stage nothing runs, so the row keeps whatever
		// active state it already had.
		if (quest.stages.Count > stageIndex)
		{
			gameObject.SetActive(true);
			var stage = quest.stages[stageIndex];
			var stageProgress = progress.stages[stageIndex];

			if (check)
			{
				check.SetActive(stageProgress != null && stageProgress.completed);
			}
			if (text)
			{
				text.text = QuestUtils.BakeConditionText(stage.text, stage.textArgs);
			}
			if (reward)
			{
				if (Lanes.Content.Bundles.ContainsKey(stage.reward))
				{
					// The flag passed to the reward is true only when the stage has progress, that
					// progress is completed, and the quest progress is locked.
					reward.Setup(Lanes.Content.Bundles[stage.reward], stageProgress != null && stageProgress.completed && progress.locked);
				}
				else
				{
					Debug.LogError("Unknown bundle " + stage.reward);
				}
			}
			avatarWith.sprite2D = GetMissionsHeader (quest.icon);
			DisplayProgress(stageProgress, stage);
		}
	}

	private Sprite GetMissionsHeader(string image) {
		// Sprites under Missions/<image> are tried first. If there are none, the avatar sheet is
		// searched for the one named <image>_avatar_hud, which yields null when the sheet has no
		// sprite of that name.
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
	
	private Sprite GetWithSprite(Model.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.with, Lanes.Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}
	private Sprite GetWithoutSprite(Model.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.without, Lanes.Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}
	private Sprite GetTargetSprite(Model.Quest.Stage stage)
	{
		var unit = stage.conditions.SelectMany(c => Model.TriggerContext.FindUnits(c.target, Lanes.Content.Parser)).FirstOrDefault();
		return unit == null ? null : unit.GetAvatarS(avatarFormat);
	}

	private void DisplayProgress(QuestStage progress, Model.Quest.Stage stage)
	{
		if (progress != null && !progress.completed)
		{
			var score = 0;
			var max = 0;
			for (int i = 0; i < stage.conditions.Count; i++)
			{
				var condition = stage.conditions[i];
				// Progress may hold fewer condition entries than the stage; each missing entry is
				// passed to the scorer as null.
				var conditionProgress = i >= progress.conditions.Count ? null : progress.conditions[i];
				max += condition.repeat;
				score += Model.Quests.GetQuestScore(condition.eval_last, conditionProgress);
			}
			// Example: conditions with repeat 3 and 2 scoring 2 and 1 give score 3 and max 5, so
			// normalized is 0.6. Clamp01 caps the ratio at 1 if scores exceed the repeat totals.
			var normalized = Mathf.Clamp01((float) score / max);

			if (progressText)
			{
				progressText.gameObject.SetActive(true);
				// Argument order follows the format tooltip: 3, 5, 60, 0.6 for the example above.
				progressText.text = string.Format(progressTextFormat, score, max, normalized * 100, normalized);
			}
		}
		else
		{
			if (progressText)
			{
				progressText.gameObject.SetActive(false);
			}
		}
	}
}
