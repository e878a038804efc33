/*
 * Shows how many gacha boxes the profile holds when enabled, adds one each time the tweens finish,
 * and broadcasts that the counter changed.
 */
using UnityEngine;

public class BoxNotificationcontroller : MonoBehaviour
{
	
	public UILabel notification;
	int gachasinbox;

	void OnEnable()
	{
		gachasinbox = PlayerProfile.Instance.data.gachas.Count;
		notification.text = gachasinbox.ToString();
	}

	public void OnTweensFinished()
	{
		gachasinbox++;
		notification.text = gachasinbox.ToString();
		Messenger.Broadcast (MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
	}

}
