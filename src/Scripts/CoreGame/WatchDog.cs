/*
 * Watches the game connection after a room is joined. Each "Ping" message is answered with a
 * "Pong" that echoes its first value, and the timer is reset. Each frame adds the frame time to
 * the timer. Past the warning threshold it broadcasts CONNECTION_SLOW, and past the error
 * threshold it reports a ping timeout. Finishing the game or any error or disconnect stops the
 * checks.
 */
using UnityEngine;

public class WatchDog : MonoBehaviour
{
    float timeSinceLastPing = 0;
    /// <summary>
    /// Thresholds are in seconds, read from Globals on room join and truncated to whole seconds, so
    /// 4.7 becomes 4.
    /// </summary>
    int CONNECTION_WARNING_TIME;
    int CONNECTION_ERROR_TIME;

    PhotonGameClient gameClient;
    bool roomJoined;

    void Awake()
    {
        gameClient = FindObjectOfType<PhotonGameClient>();
    }

    void Start()
    {
        Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnGameError);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_DISCONNECT, OnGameError);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnGameError);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_DISCONNECT, OnGameError);
    }


    void OnGameRoomJoined()
    {
        // The message handler is attached here rather than in Awake, so pings are only answered
        // once a room is joined.
        gameClient.OnMessage += OnMessage;
        CONNECTION_WARNING_TIME = (int)Lanes.Content.Globals.GetFloat( "CONNECTION_WARNING_TIME" );
        CONNECTION_ERROR_TIME = (int) Lanes.Content.Globals.GetFloat ( "CONNECTION_ERROR_TIME" );
        roomJoined = true;
        timeSinceLastPing = 0;
    }

    void OnGameFinished()
    {
        roomJoined = false;
    }

    void OnGameError(string message)
    {
        roomJoined = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (roomJoined)
        {
            FindConnectionProblems();
        }
    }

    void FindConnectionProblems()
    {
        timeSinceLastPing += Time.deltaTime;

        if (timeSinceLastPing > CONNECTION_ERROR_TIME)
        {
            ConnectionError.lastError = "game_ping_timeout";
            Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Ping was too high");
        }
        else if (timeSinceLastPing > CONNECTION_WARNING_TIME)
        {

            // This fires every frame while the timer is between the two thresholds.
            Messenger.Broadcast(MessengerEventsEnum.CONNECTION_SLOW);
        }
    }

    private void OnMessage(object sender, ServiceMessages.Message m)
    {
        if (m.Type == "Ping")
        {
            var message = ServiceMessages.Message.Create("Pong");
            message.Add(m.GetDouble(0));
            gameClient.Send(message);
            timeSinceLastPing = 0;
        }

    }
}
