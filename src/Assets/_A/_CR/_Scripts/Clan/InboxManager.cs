using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;
using Lanes;

/// <summary>
/// The player's clan inbox (invitations, join requests and what happened in the clan) as the lobby sends it.
/// A message travels as its type, whether a sender follows, the sender's public profile and a timestamp.
/// </summary>
public class InboxManager : MonoBehaviour {

	public static InboxManager Instance { get; private set; }

	public List<ClanInboxMessage> Messages { get; private set; }

	void Awake() {
		Instance = this;
		Messages = new List<ClanInboxMessage>();
	}

	void Start() {
		ClientSession.instance.OnMessage += OnMessage;
	}

	void OnDestroy() {
		if (ClientSession.instance != null)
			ClientSession.instance.OnMessage -= OnMessage;
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Marks the messages (of the type filter names, or all of them when it is empty) as read.
	/// </summary>
	public void MarkAsRead(string filter) {
		PlayerProfile.Instance.data.last_inbox_check = DateTime.UtcNow;
		ClientSession.instance.Send(Model.Clans.INBOX_READ, filter);
		Messenger.Broadcast(MessengerEventsEnum.INBOX_UPDATE);
	}

	public static void Serialize(ClanInboxMessage message, Message m) {
		m.Add(message.msg);
		m.Add(message.sender != null);
		if (message.sender != null)
			message.sender.Serialize(m);
		m.Add(message.timestamp);
	}

	public static ClanInboxMessage Parse(Message m, ref uint offset) {
		ClanInboxMessage message = new ClanInboxMessage();
		message.msg = m.GetString(offset++);
		if (m.GetBoolean(offset++)) {
			message.sender = new PublicProfile();
			message.sender.ParseFromMessage(m, ref offset);
		}
		message.timestamp = m.GetDouble(offset++);
		return message;
	}

	private void OnMessage(Message m) {
		uint offset = 0;
		switch (m.Type) {
		case Model.Clans.INBOX_ANSWER:
			Messages.Clear();
			int count = m.GetInt(offset++);
			for (int i = 0; i < count; i++)
				Messages.Add(Parse(m, ref offset));
			Messenger.Broadcast(MessengerEventsEnum.INBOX_RELOAD);
			break;
		case Model.Clans.NEW_INBOX_MESSAGE:
			Messages.Add(Parse(m, ref offset));
			Messenger.Broadcast(MessengerEventsEnum.CLAN_INBOX_NEWMESSAGE);
			break;
		}
	}
}
