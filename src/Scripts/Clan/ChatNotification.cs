/*
 * Refresh recomputes the unread count on enable and whenever one of the three chat events arrives,
 * showing the badge only when it isn't Hidden and the count is above zero.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Badge with the number of clan chat lines the player has not read; hidden while the clan panel shows them.
/// </summary>
public class ChatNotification : MonoBehaviour {

	public GameObject badge;
	public UILabel count;

	private bool hidden;

	public bool Hidden {
		get { return hidden; }
		set { hidden = value; Refresh(); }
	}

	public int Unread {
		get {
			// Any missing source counts as nothing unread.
			if (ClanChatManager.Instance == null || ClanChatManager.Instance.Messages == null || PlayerProfile.Instance.data == null)
				return 0;
			System.DateTime last = PlayerProfile.Instance.data.last_chat_check;
			// Strictly later only: a message stamped exactly at last_chat_check counts as read.
			return ClanChatManager.Instance.Messages.msgs.Count(msg => Common.StringDate.DateTime(msg.timestamp) > last);
		}
	}

	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, Refresh);
		Messenger.AddListener(MessengerEventsEnum.CLAN_CHAT_HIDE_UNREAD, Refresh);
		Messenger.AddListener(MessengerEventsEnum.CHAT_RELOAD, Refresh);
		Refresh();
	}

	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE, Refresh);
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_CHAT_HIDE_UNREAD, Refresh);
		Messenger.RemoveListener(MessengerEventsEnum.CHAT_RELOAD, Refresh);
	}

	void Refresh() {
		int unread = Unread;
		if (badge)
			badge.SetActive(!hidden && unread > 0);
		// The label is updated even while the badge is hidden, so it is current when the badge
		// shows again.
		if (count)
			count.text = unread.ToString();
	}
}
