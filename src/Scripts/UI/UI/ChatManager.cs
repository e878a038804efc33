/*
 * Runs the in-battle quick chat. Say hides the option panel and sends the chosen message index
 * through GameManager. Received chat goes to the local or opponent bubble by comparing the
 * sender's id with the local connection id. In campaign mode it destroys itself and its option
 * panel right after registering listeners.
 */
using Messages;
using ServiceMessages;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    public ChatBubble userMessage;
    public ChatBubble oppMessage;
    public GameObject options;
    /// <summary>
    /// Set in Awake, so OnDestroy removes listeners only when Awake actually registered them.
    /// </summary>
    private bool isStarted;

    void Awake()
    {
        isStarted = true;
        options.SetActive(false);
        Messenger<int, int>.AddListener(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, Hear);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_DISCONNECT, GameDisconnected);
        Messenger.AddListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, HideOptions);

        if (GameManager.NextGameMode == Common.EGameMode.Campaign)
        {
            Destroy(options);
            Destroy(gameObject);
        }
    }

    void HideOptions()
    {
        options.SetActive(false);
    }

    void OnDestroy()
    {
        if (!isStarted)
        {
            return;
        }
        Messenger<int, int>.RemoveListener(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, Hear);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_DISCONNECT, GameDisconnected);
        Messenger.RemoveListener(MessengerEventsEnum.HUD_CLOSE_POPUPS, HideOptions);
    }

    void GameDisconnected( string message ) {
		// Hides the whole chat UI on disconnect, not just the options.
		gameObject.SetActive( false );
		options.SetActive( false );
	}

    public void Say(int index)
    {
        options.SetActive(false);
        GameManager.Instance.OnChat(index);
    }

    public void Hear(int playerId, int msgIndex)
    {
        int id = GameManager.Instance.GetPlayerConfig().connection.id;
        // A matching id means the message came from the local player.
        if (id == playerId)
        {
            userMessage.Hear(msgIndex);
        }
        else
        {
            oppMessage.Hear(msgIndex);
        }
    }

    public void ToggleOptions()
    {
        options.SetActive(!options.activeSelf);
    }

}
