/*
 * Counts down the current hero upgrade on the label attached to the same object, refreshing about
 * every tenth of a second. Each tick works out the end time from the upgrade's start and the
 * duration in its content data, measured against server time. Once no time is left, it shows zero
 * and broadcasts that the hero upgrade has finished.
 */
using System;
using System.Collections;
using Lanes;
using ServiceMessages;
using UnityEngine;
using InGame.Utils;

public class TimerHeroUpgrade : MonoBehaviour
{
	public TimeSpan remainingTime;
	void OnEnable()
	{
		
		if (PlayerProfile.Instance.data.unit_upgrade != null && PlayerProfile.Instance.data.unit_upgrade.unit != null) {
			StartCoroutine (UpdateRemainingTime (0.1f));
		}
	}

	IEnumerator UpdateRemainingTime(float delay)
	{
		if (PlayerProfile.Instance.data.unit_upgrade == null)
			yield break;

		remainingUpgradeTime ();

		if (remainingTime.TotalSeconds > 0) {
			gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS(remainingTime);
			yield return new WaitForSeconds(delay);
			// Each tick waits for the delay and then starts a new coroutine for the next tick
			// instead of looping inside this one.
			StartCoroutine(UpdateRemainingTime(delay));
		}
		else
		{
			gameObject.GetComponent<UILabel>().text = DateTimeTools.countDownDHMS (new TimeSpan (0, 0, 0, 0));
			Messenger.Broadcast(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED);
		}
	}

	private void remainingUpgradeTime()
	{
		if (PlayerProfile.Instance.data.unit_upgrade == null)
			return;
		ServiceMessages.Upgrade selectUpgrade = Model.Unit.FindUpgrade(PlayerProfile.Instance.data.unit_upgrade.unit, PlayerProfile.Instance.data, Content.Parser);

		TimeSpan durationUpgradeHire = new TimeSpan (0, 0, selectUpgrade.time);
		DateTime startToUpgrade = PlayerProfile.Instance.data.unit_upgrade.started;
		DateTime finishHire = startToUpgrade + durationUpgradeHire;

		// One second is added to the remaining time, so the finish branch runs only once the end
		// is at least a second past; for example, an end reached 0.5 s ago still counts as 0.5 s
		// remaining.
		remainingTime = (finishHire - CurrentServerTime.Instance.now()) + TimeSpan.FromSeconds(1);  
	}
}
