/*
 * Drives the inventory button's badges. One badge shows the count of units with an available
 * upgrade, and another marks that some unit is new. After the session connects it subscribes to
 * profile, upgrade and reward events. It also starts a loop that recalculates every 3 seconds
 * while the object is active. Recalculation only happens while bUpdate is true, and the
 * UPDATE_INVENTORY_NOTIFICATIONS event toggles it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;

public class InventoryNotifications : MonoBehaviour {
	public GameObject	notification;
	public UILabel		notification_value;
	public GameObject	new_notification;
	private bool		bInitialized;
	private bool		bUpdate;

	/// <summary>
	/// Deactivation stops the coroutine loop; this restarts it on re-enable, but only once Start
	/// has finished subscribing.
	/// </summary>
	void OnEnable() {
		if (bInitialized)
			runNotifications();
	}

	IEnumerator	Start() {
		while (!Lanes.ClientSession.IsConnected)
			yield return null;

		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, calculateNotification);
		Messenger<bool>.AddListener(MessengerEventsEnum.ABILITY_UPGRADED, bcalculateNotification);
		Messenger.AddListener(MessengerEventsEnum.REWARD_OBTAINED, calculateNotification);
		Messenger<bool>.AddListener(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, updateAvailable);
		bInitialized = true;
		bUpdate = true;
		runNotifications();
	}

	void OnDestroy() {
		// Listeners were only added once bInitialized was set, so removal is skipped otherwise.
		if (bInitialized) {
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, calculateNotification);
			Messenger<bool>.RemoveListener(MessengerEventsEnum.ABILITY_UPGRADED, bcalculateNotification);
			Messenger.RemoveListener(MessengerEventsEnum.REWARD_OBTAINED, calculateNotification);
			Messenger<bool>.RemoveListener(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, updateAvailable);
		}
	}

	/// <summary>
	/// Each pass schedules the next through runNotifications, giving a recalculation every 3
	/// seconds.
	/// </summary>
	IEnumerator	updateNotifications() {
		calculateNotification();
		yield return new WaitForSeconds(3.0f);
		runNotifications();
	}

	void	runNotifications() {
		if (gameObject.activeInHierarchy)
			StartCoroutine(updateNotifications());
	}

	void bcalculateNotification (bool b) {
		calculateNotification();
	}

	void calculateNotification() {
		if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
			return;
		if (!bUpdate)
			return;
		int num_upgrades = 0;
		bool isNew = false;
		foreach (Unit unit in PlayerProfile.Instance.data.units) {
            if (Model.Unit.AnyUpgradeAvailable(unit.name, PlayerProfile.Instance.data, Lanes.Content.Parser))
                num_upgrades ++;

			if (unit.isNew) {
				isNew = true;
				// Stops at the first new unit; the upgrade badge is hidden whenever a unit is new,
				// so the partial count is not shown.
				break;
			}
		}

        if (notification != null) {
            notification.SetActive (num_upgrades > 0 && !isNew );
            notification_value.text = num_upgrades.ToString();
        }

		new_notification.SetActive(isNew);
	}

	/// <summary>
	/// Same calculation as calculateNotification, one frame later, but it counts all units and
	/// ignores bUpdate and the null-profile check.
	/// </summary>
	IEnumerator Check () {
		yield return new WaitForEndOfFrame();
		int num_upgrades = 0;
		bool isNew = false;
		foreach (Unit unit in PlayerProfile.Instance.data.units) {
            if (Model.Unit.AnyUpgradeAvailable(unit.name, PlayerProfile.Instance.data, Lanes.Content.Parser))
                num_upgrades ++;

			if (unit.isNew)
				isNew = true;
		}

        if (notification != null) {
            notification.SetActive (num_upgrades > 0 && !isNew );
		    notification_value.text = num_upgrades.ToString();
        }

		new_notification.SetActive(isNew);
	}

	void updateAvailable( bool bUpdate ) {
		this.bUpdate = bUpdate;
	}
}
