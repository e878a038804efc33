using UnityEngine;

/// <summary>
/// Forwards this option's messageId to the chat manager, and does nothing if none is assigned.
/// </summary>
public class ChatOption : MonoBehaviour {

	public ChatManager chatManager;
	public int messageId;

	public void Say() {
		if( chatManager != null ) {
			chatManager.Say( messageId );
		}
	}
}
