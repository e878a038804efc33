using UnityEngine;

/// <summary>
/// The name popup of the clan menu (PanelFirstLook's containerCreated): its button, or the input's submit, tells the
/// clan menu the typed name, which opens the clan editor with it.
/// </summary>
public class ClanCreateName : MonoBehaviour {

	public UIInput input;

	public void Send() {
		Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_CREATE_NAME, input.value);
	}
}
