/*
 * Rebuilds every row from InboxManager's messages, first destroying the old rows. This happens
 * when the tab is enabled, when a new message arrives and when the inbox reloads. Each row is
 * named by the message type and labeled with the sender's username, or left empty when there is no
 * sender.
 */
using UnityEngine;
using ServiceMessages;

/// <summary>
/// The clan inbox tab: a row per inbox message of the type filter names (all when it is empty).
/// </summary>
public class InboxController : MonoBehaviour {

	public UIGrid grid;
	public GameObject rowPrefab;
	public string filter = string.Empty;

	public bool markAsReadOnNew { get; set; }

	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE, OnNewMessage);
		Messenger.AddListener(MessengerEventsEnum.INBOX_RELOAD, Refresh);
		Refresh();
	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE, OnNewMessage);
		Messenger.RemoveListener(MessengerEventsEnum.INBOX_RELOAD, Refresh);
	}

	public void Clean() {
		NGUITools.DestroyChildren(grid.transform);
	}

	void OnNewMessage() {
		Refresh();
		// Only the filtered type is marked read, and only when markAsReadOnNew is set.
		if (markAsReadOnNew)
			InboxManager.Instance.MarkAsRead(filter);
	}

	void Refresh() {
		// Without a manager the old rows stay as they are.
		if (InboxManager.Instance == null)
			return;
		Clean();
		foreach (ClanInboxMessage message in InboxManager.Instance.Messages) {
			if (!string.IsNullOrEmpty(filter) && message.msg != filter)
				continue;
			GameObject row = NGUITools.AddChild(grid.gameObject, rowPrefab);
			row.name = message.msg;
			UILabel label = row.GetComponentInChildren<UILabel>();
			if (label)
				label.text = message.sender != null ? message.sender.username : string.Empty;
		}
		grid.repositionNow = true;
	}
}
