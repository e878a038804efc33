/*
 * On click, broadcasts MENU_PANEL_CHANGED with this object's panel_name under the key name.
 */
using UnityEngine;

public class PanelChangedNotification : MonoBehaviour
{
	public string panel_name;
	
	private void OnClick()
	{
		Common.Parameters param = new Common.Parameters();
		param.Add("name", panel_name);
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.MENU_PANEL_CHANGED, param);
	}
}
