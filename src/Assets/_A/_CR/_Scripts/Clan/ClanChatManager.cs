/*
 * Keeps the clan chat log in Messages. Loading clan data asks the lobby for the log. A CHAT_LOG
 * answer replaces the whole log and broadcasts CHAT_RELOAD, while each NEW_CHAT_MESSAGE is
 * appended and broadcast as CLAN_CHAT_NEWMESSAGE. Speak and MarkAsRead send to the lobby through
 * the client session.
 */
using System;
using UnityEngine;
using ServiceMessages;
using Lanes;

/// <summary>
/// The chat lines of the player's clan as the lobby sends them; what the player says goes to the lobby.
/// </summary>
public class ClanChatManager : MonoBehaviour {

	public static ClanChatManager Instance { get; private set; }

	public ChatLog Messages { get; private set; }

	void Awake() {
		Instance = this;
		Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, Reload);
	}

	void Start() {
		ClientSession.instance.OnMessage += OnMessage;
	}

	void OnDestroy() {
		Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, Reload);
		if (ClientSession.instance != null)
			ClientSession.instance.OnMessage -= OnMessage;
		if (Instance == this)
			Instance = null;
	}

	public void Speak(string text) {
		// Empty or null text is never sent.
		if (!string.IsNullOrEmpty(text))
			ClientSession.instance.Send(Model.Clans.CHAT_SPEAK, text);
	}

	public void MarkAsRead() {
		// The read time is set locally at once, without waiting for the lobby.
		PlayerProfile.Instance.data.last_chat_check = DateTime.UtcNow;
		ClientSession.instance.Send(Model.Clans.CHAT_READ);
	}

	void Reload() {
		ClientSession.instance.Send(Model.Clans.CHAT_LOG);
	}

	private void OnMessage(Message m) {
		switch (m.Type) {
		case Model.Clans.CHAT_LOG:
			Messages = new ChatLog();
			Messages.ParseFromMessage(m);
			Messenger.Broadcast(MessengerEventsEnum.CHAT_RELOAD);
			break;
		case Model.Clans.NEW_CHAT_MESSAGE:
			ChatMessage message = new ChatMessage();
			message.ParseFromMessage(m);
			// A line can arrive before any log, and then it starts a fresh log.
			if (Messages == null)
				Messages = new ChatLog();
			Messages.msgs.Add(message);
			Messenger.Broadcast(MessengerEventsEnum.CLAN_CHAT_NEWMESSAGE);
			break;
		}
	}
}
