/*
 * Shows how many gacha entries the profile holds on a level-up panel. When its tweens finish, it
 * refreshes the count and, if the box HUD is hidden, broadcasts the box level-up event.
 */
using UnityEngine;

public class GachaNotificationPanelLevelUp : MonoBehaviour {

	public UILabel notification;
	public GameObject tap2continue;
	int gachasinbox;
	public GameObject boxHUD;
	void OnEnable()
	{
		tap2continue.SetActive (false);
		gachasinbox = PlayerProfile.Instance.data.gachas.Count;
		// The label is optional; without it, only the tap prompt and the broadcast run.
		if(notification)
		{
			notification.text = gachasinbox.ToString();
			notification.gameObject.SetActive(gachasinbox>0);
		}
	}

	public void showTap2continue()
	{
		tap2continue.SetActive (true);
	}

	public void OnTweensFinished(){

		if(notification)
		{
			notification.gameObject.SetActive( PlayerProfile.Instance.data.gachas.Count>0 );
			notification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
		}
		
		if(!boxHUD.activeSelf)
		{			
			Common.Parameters param = new Common.Parameters ();					
			Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.GACHA_BOX_LEVEL_UP, param);
		}
	}
}
