/*
 * Holds references to a popup's parts and deactivates the popup whenever HUD_CLOSE_POPUPS is
 * broadcast. It listens only while enabled, so hiding it also unsubscribes it.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
	public UIRect panel;
	public UILabel header;
	public UILabel body;
	public UIButton accept;
	public UIButton cancel;

	private void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, Hide);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, Hide);
	}

	private void Hide()
	{
		gameObject.SetActive(false);
	}
}
