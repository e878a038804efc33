/*
 * Shows ClanChatManager's log incrementally. The shown field counts the rows already built, so a
 * new message adds only the rows after it. Enabling the tab or a reload clears the grid and
 * rebuilds it from the first line. Submitting sends the input text and empties the input.
 */
using UnityEngine;
using ServiceMessages;

/// <summary>
/// The clan chat tab: a row per chat line (the player's own lines with their own prefab) and the input to speak.
/// </summary>
public class ChatController : MonoBehaviour {

	public UIGrid grid;
	public GameObject rowPrefab;
	public GameObject ownRowPrefab;
	public UIInput input;

	public bool markAsReadOnNew { get; set; }

	private int shown;

	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, OnNewMessage);
		Messenger.AddListener(MessengerEventsEnum.CHAT_RELOAD, OnChatReload);
		OnChatReload();
	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, OnNewMessage);
		Messenger.RemoveListener(MessengerEventsEnum.CHAT_RELOAD, OnChatReload);
	}

	public void Clean() {
		NGUITools.DestroyChildren(grid.transform);
		shown = 0;
	}

	public void OnSubmit() {
		ClanChatManager.Instance.Speak(input.value);
		input.value = string.Empty;
	}

	private void OnChatReload() {
		Clean();
		Refresh();
	}

	void OnNewMessage() {
		Refresh();
		// A new line counts as read at once only when markAsReadOnNew is set.
		if (markAsReadOnNew)
			ClanChatManager.Instance.MarkAsRead();
	}

	void Refresh() {
		ChatLog log = ClanChatManager.Instance != null ? ClanChatManager.Instance.Messages : null;
		if (log == null)
			return;
		// When the log has fewer lines than rows shown, the rows can no longer match it, so they
		// are all rebuilt.
		if (shown > log.msgs.Count)
			Clean();
		for (; shown < log.msgs.Count; shown++) {
			ChatMessage message = log.msgs[shown];
			bool own = message.userId == PlayerProfile.Instance.data.pub.id;
			// Own lines fall back to rowPrefab when no ownRowPrefab is set.
			GameObject row = NGUITools.AddChild(grid.gameObject, own && ownRowPrefab ? ownRowPrefab : rowPrefab);
			row.name = message.timestamp;
			UILabel label = row.GetComponentInChildren<UILabel>();
			if (label)
				label.text = message.text;
		}
		grid.repositionNow = true;
	}
}
