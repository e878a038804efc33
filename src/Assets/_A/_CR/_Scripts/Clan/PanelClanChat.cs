/*
 * Drives a slide-out chat container that holds a chat view and an inbox view, and ties its open
 * state to whether new messages are marked read. Enabling puts the container back in its collapsed
 * state and activates the chat view. It then picks the chat tab one frame later and opens the
 * container by itself when clan messages are newer than the player's last chat check. Opening
 * marks chat messages read after a delay and the inbox filter read at once. Both views'
 * markAsReadOnNew flags always mirror isContainerOpen after a toggle.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Common;
using ServiceMessages;
using System;
using Lanes;
using GameObject = UnityEngine.GameObject;

/// <summary>
/// this class controls the diversity of tabs we could possibly find in the chat screen
/// i.e.: chat, landing msg, events, etc
/// </summary>
public class PanelClanChat : MonoBehaviour {
	/// <summary>
	/// Tween group ids passed to PlayTweens: the open group is rewound on enable and played when
	/// expanding, and the close group is played when collapsing.
	/// </summary>
	const int OPEN_CHAT = 55;
	const int CLOSE_CHAT = 56;

	public GameObject tweens;

	public UIInput input;
	public UIToggle chatButton;
	public UIToggle logButton;
	public ChatController chat;
    public InboxController inbox;
    public GameObject buttonOpenClose;
    public GameObject iconOpen;
    public GameObject iconClose;
    public UIWidget containerInput;

    private bool isContainerOpen;

    public bool cleanOnDisable = false;

	void Awake()
	{
		if (chat)
		{
			chat.gameObject.SetActive(false);
		}

		if (inbox)
		{
			inbox.gameObject.SetActive(false);
		}
	}

    void OnEnable(){
        // Hides the input and rewinds the open tween so the visuals match isContainerOpen being
        // false before any automatic opening below.
        containerInput.alpha = 0;
        PlayTweens.ResetTweens(tweens, OPEN_CHAT);
        isContainerOpen = false;
		if (chat){
			chat.gameObject.SetActive(true);
			chat.markAsReadOnNew = false;
		}
		if (inbox){
			inbox.gameObject.SetActive(false);
			inbox.markAsReadOnNew = false;
		}

        StartCoroutine(SetChatTab());
        OpenChatContainerAutomatically();
    }

	IEnumerator SetChatTab()
	{
		// Waits one frame before touching the toggles.
		yield return null;

		if (chatButton) { 
			logButton.value = true;
			// Switching chatButton off and then on makes its value actually change, so its change
			// handlers run even if it was already selected.
			chatButton.value = false;
			chatButton.value = true;

        }
	}

    void OnDisable(){
		if (chat)
		{
			if (cleanOnDisable)
			{
				chat.Clean();
			}

			chat.gameObject.SetActive(false);
			chat.markAsReadOnNew = false;
		}

		if (inbox)
		{
			if (cleanOnDisable)
			{
				inbox.Clean();
			} 

			inbox.gameObject.SetActive(false);
			inbox.markAsReadOnNew = false;
		}
    }

	/// <summary>
	/// Toggles between open and closed using isContainerOpen, so each call flips the state.
	/// </summary>
	public void openContainerChat(){

        if (!isContainerOpen)
        {
			PlayTweens.ResetAndPlay(tweens, OPEN_CHAT);
            isContainerOpen = true;
            // The Android back-button handler is enabled only while the container is open.
            buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = true;
            iconOpen.gameObject.SetActive(false);
            iconClose.gameObject.SetActive(true);
			// Marking read only happens for the view currently active in the hierarchy.
			if (chat && chat.gameObject.activeInHierarchy){
				StartCoroutine(ChatMarkAsRead());
			}
			if (inbox && inbox.gameObject.activeInHierarchy){
				InboxManager.Instance.MarkAsRead(inbox.filter);
			}
        }
        else
        {
			PlayTweens.ResetAndPlay(tweens, CLOSE_CHAT);
            isContainerOpen = false;
            buttonOpenClose.GetComponent<ButtonBackAndroid>().enabled = false;
            iconOpen.gameObject.SetActive(true);
            iconClose.gameObject.SetActive(false);
        }

		// Runs after either branch, so views mark new messages read on arrival only while the
		// container is open.
		if (chat)
		{
			chat.markAsReadOnNew = isContainerOpen;
		}
		if (inbox)
		{
			inbox.markAsReadOnNew = isContainerOpen;
		}
	}

	public void openDevicePad(){
		input.isSelected = true;
    }

    private IEnumerator ChatMarkAsRead()
    {
        // Waits two seconds after opening before marking the clan chat read and hiding the unread
        // indicator.
        yield return new WaitForSeconds(2f);
        ClanChatManager.Instance.MarkAsRead();
        Messenger.Broadcast(MessengerEventsEnum.CLAN_CHAT_HIDE_UNREAD);
    }

    private void OpenChatContainerAutomatically() {
        int unreadcount = 0;
        // With no manager or no message list, the count stays 0 and the container stays closed.
        if (ClanChatManager.Instance && ClanChatManager.Instance.Messages != null) {
            DateTime last = PlayerProfile.Instance.data.last_chat_check;
            // Counts messages whose parsed timestamp is later than last_chat_check; for example,
            // two newer messages give 2, and any count above 0 opens the container.
            unreadcount = ClanChatManager.Instance.Messages.msgs.Count(msg => Common.StringDate.DateTime(msg.timestamp) > last);
        }

        if (unreadcount > 0) {
            openContainerChat();
        }

    }
}
