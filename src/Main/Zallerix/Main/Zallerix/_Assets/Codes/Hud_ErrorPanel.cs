/*
 * Handles connection and battle errors: it tracks them, tries automatic reconnects to the battle
 * room, and otherwise shows a default error popup or one of two reconnect panels. Error events all
 * end in ProcessError. Game start records the time window that decides whether a reconnect popup
 * is still offered, and the room reconnect and restore events follow a reconnect's progress.
 * Reconnect state lives in gameReconnectCount, openReconnectPopup and isRoomReconnected, and
 * isOpen blocks further popups until Close. The player leaves through OnRestartClick or
 * OnReconnectClick.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using InGame;
using UnityEngine.SceneManagement;

public class Hud_ErrorPanel : MonoBehaviour
{
    public UILabel errorTitle;
    public UILabel errorLabel;
    public UILabel labelButton;
    public UIButton restartButton;
    public UILabel restartLabel;

    public GameObject panelReconnect;
    public GameObject panelNoReconnect;
    public GameObject panelPermissions;

    private enum PopupType
    {
        None = 0,
        Default = 1,
        Reconnect = 2,
        CantReconnect = 3
    }

    private PhotonGameClient gameClient;
    private string lastText;
    private string lastRoomId;

    /// <summary>
    /// Set by every Open call, including Open(None) inside Close, which then clears it; while it is
    /// true, ProcessError does nothing.
    /// </summary>
    private bool isOpen;
    /// <summary>
    /// Seconds left before Update shows the restart button again; 0 means no countdown is running.
    /// </summary>
    private float showButtonTimer = 0.0f;
    /// <summary>
    /// Automatic reconnect attempts made since the last restore or reconnect popup.
    /// </summary>
    private int gameReconnectCount = 0;
    /// <summary>
    /// True once the reconnect popup has been shown, so the next failure shows the can't-reconnect
    /// panel instead.
    /// </summary>
    private bool openReconnectPopup = false;
    private bool isRoomReconnected = false;

    private bool gameStarted = false;
    private DateTime gameStartTime;
    private float gameDurationSecs = 0.0f;

    private bool isInitialized = false;

    void Start()
    {
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnClientRestartEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, OnClientRestartEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, OnClientNeedsPermission);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStartCallback);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, OnGameRestoredCallback);
        Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_RECONNECTED, OnGameReconnectCallback);

        isInitialized = true;

        this.gameClient = FindObjectOfType<PhotonGameClient>();
        lastRoomId = string.Empty;
        // Listeners stay registered while the object is hidden, since they are removed only in
        // OnDestroy.
        this.gameObject.SetActive(false);
        this.isOpen = false;
    }

    void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
            Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnClientRestartEventCallback);
            Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, OnClientRestartEventCallback);
            Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, OnClientNeedsPermission);
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStartCallback);
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, OnGameRestoredCallback);
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_RECONNECTED, OnGameReconnectCallback);
        }
    }

    void Update()
    {
        if (isOpen)
        {
            // Update runs only while this object is active, which Open allows only for the default
            // popup.
            if (showButtonTimer > 0.0f)
            {
                showButtonTimer -= Time.deltaTime;
                if (showButtonTimer <= 0.0f)
                {
                    showButtonTimer = 0.0f;

                    if (restartButton)
                    {
                        restartButton.gameObject.SetActive(true);
                    }
                }
            }

            if (Input.GetKeyDown (KeyCode.Escape)) 
            {
                // Escape quits the application while a popup is open.
                Application.Quit ();
            }
        }
    }

    private void OnErrorEventCallback(string text)
    {
        // Tracking happens only for a new text while the panel is closed, but ProcessError runs
        // for every error.
        if (text != lastText && !isOpen)
        {
            string fieldName = "game_error";
            Dictionary<string, string> props = new Dictionary<string, string>();
            props.Add("error_id", ConnectionError.lastError);
            props.Add("error_details", text);
            props.Add("is_connected", ConnectionError.IsConnected.ToString());
            TrackingClient.trackCustomEvent(fieldName, props);

            lastText = text;
        }
        ProcessError(text);
    }

    private void OnDisconnectEventCallback(string text)
    {
        if (!string.IsNullOrEmpty(text) && !isOpen)
        {
            string fieldName = "game_error";
            Dictionary<string, string> props = new Dictionary<string, string>();
            props.Add("error_id", "error");
            props.Add("error_details", text);
            props.Add("is_connected", ConnectionError.IsConnected.ToString());
            TrackingClient.trackCustomEvent(fieldName, props);

            ProcessError(text);
        }
    }

    private void OnClientRestartEventCallback(string text)
    {
        // Empty texts from old-version or server-notice events are ignored.
        if (!string.IsNullOrEmpty(text))
        {
            string fieldName = "game_error";
            Dictionary<string, string> props = new Dictionary<string, string>();
            props.Add("error_id", ConnectionError.lastError);
            props.Add("error_details", text);
            props.Add("is_connected", ConnectionError.IsConnected.ToString());
            TrackingClient.trackCustomEvent(fieldName, props);

            ProcessError(text);
        }
    }

    private void OnClientNeedsPermission(string permission)
    {
        if (panelPermissions)
        {
            // Adds the permissions controller on first use and reuses it afterwards.
            PermissionsController pc = NGUITools.AddMissingComponent<PermissionsController>(panelPermissions);
            pc.permissionName = permission;
            panelPermissions.SetActive(true);
        }
    }

    private void OnGameStartCallback()
    {
        gameStarted = true;
        gameStartTime = DateTime.Now;
        // The maximum duration is the window in which a reconnect popup may still be offered.
        gameDurationSecs = GameManager.Instance.GetSimulation().globals.Get("MAX_GAME_DURATION_SECONDS");
    }

    private void OnGameRestoredCallback()
    {
        Debug.Log("Hud_ErrorPanel : game successfully restored ...");

        string fieldName = "game_error";
        Dictionary<string, string> props = new Dictionary<string, string>();
        props.Add("error_id", "game_reconnect_success");
        props.Add("error_details", string.Empty);
        props.Add("is_connected", ConnectionError.IsConnected.ToString());
        TrackingClient.trackCustomEvent(fieldName, props);

        // A restore ends the reconnect cycle, so counters and flags are reset before closing.
        isRoomReconnected = false;
        gameReconnectCount = 0;
        openReconnectPopup = false;

        Close();
    }

    private void OnGameReconnectCallback()
    {
        Debug.Log("Hud_ErrorPanel : Reconnected to room, waiting for restore ...");
        // Until the restore arrives, ProcessError skips automatic reconnects for any further
        // error.
        isRoomReconnected = true;
    }

    private bool IsBattleDisconnection()
    {
        // Disconnects and ping timeouts always count as battle disconnections. Connect and timeout
        // errors count only after a reconnect attempt, when they mean that attempt failed.
        if (ConnectionError.lastError == "game_disconnect" || ConnectionError.lastError == "game_ping_timeout")
        {
            return true;
        }
        if (gameReconnectCount > 0 && (ConnectionError.lastError == "game_connect" || ConnectionError.lastError == "game_timeout"))
        {
            return true;
        }
        return false;
    }

    private bool CanReconnectToBattle()
    {
        if (gameClient != null)
        {
            // Reconnects need the global BATTLE_RECONNECT_ENABLED set to "1", an unfinished
            // battle, no running or failed tutorial, and a remembered room id.
            if (!Lanes.Content.Globals.ContainsKey("BATTLE_RECONNECT_ENABLED") || Lanes.Content.Globals.GetString("BATTLE_RECONNECT_ENABLED") != "1")
            {
                return false;
            }

            if (GameManager.Instance.IsFinished || Tutorial.Running || Tutorial.ErrorDuringTutorial)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(this.lastRoomId))
            {
                return true;
            }
        }
        return false;
    }

    private void Open(PopupType type)
    {
        isOpen = true;

        // This object is the default popup, the reconnect panels are separate objects, and
        // PopupType.None hides all three.
        this.gameObject.SetActive(type == PopupType.Default);

        if (panelReconnect)
        {
            panelReconnect.SetActive(type == PopupType.Reconnect);
        }

        if (panelNoReconnect)
        {
            panelNoReconnect.SetActive(type == PopupType.CantReconnect);
        }
    }

    private void Close()
    {
        Open(PopupType.None);
        isOpen = false;
    }

    private void ProcessError(string text)
    {
        // only open error popup once
        if (isOpen)
        {
            return;
        }

        // A timeout while starting the battle adds a bot instead of showing any popup.
        if (ConnectionError.lastError == "game_start_timeout")
        {
            Debug.LogWarning("Hud_ErrorPanel : timeout starting battle, adding a bot");
            GameManager.Instance.AddBot(false);
            return;
        }

        if (gameClient != null)
        {
            if (GameManager.Instance.IsFinished)
            {
                Debug.LogWarning("Hud_ErrorPanel : error after battle finished, ignoring");
                return;
            }
            // The room id is overwritten only when non-empty, so a later error without a room
            // keeps the id needed to reconnect.
            if (!string.IsNullOrEmpty(gameClient.ConnectedRoomId))
            {
                lastRoomId = gameClient.ConnectedRoomId;
            }
            gameClient.Disconnect();

            Debug.LogWarning("Hud_ErrorPanel.ProcessError: roomId=" + lastRoomId + ", text=" + text);
        }
        // An error between room reconnection and restore skips automatic reconnects and goes on to
        // the popups.
        if (isRoomReconnected)
        {
            Debug.LogWarning("Hud_ErrorPanel : disconnected by server after reconnection");
        }
        else if (IsBattleDisconnection() && CanReconnectToBattle())
        {
            // 0-2 automatic reconnects attempts first
            if (gameReconnectCount < 3)
            {
                Debug.Log("Reconnecting to battle, room=" + lastRoomId + ", attempt=" + gameReconnectCount);
                PhotonGameClient.RoomId = lastRoomId;
                gameClient.Reconnect(gameReconnectCount * 1.0f);
                gameReconnectCount++;
                return;
            }
        }

        // show popup if game can be rejoined
        if (CanReconnectToBattle() && !Tutorial.Running && !Tutorial.ErrorDuringTutorial)
        {
            if (openReconnectPopup)
            {
                Open(PopupType.CantReconnect);
            }
            else
            {
                bool gameCloseToEnd = false;

                if (gameStarted)
                {
                    TimeSpan diff = DateTime.Now - gameStartTime;
                    // True while the elapsed time is under the maximum game duration, for example
                    // 120 s elapsed of 300 s. If the game never started it stays false and the
                    // default popup follows.
                    gameCloseToEnd = (diff.TotalSeconds < gameDurationSecs);
                }

                if (gameCloseToEnd && !isRoomReconnected)
                {
                    openReconnectPopup = true;
                    // Resetting the count gives three more automatic attempts once the player
                    // chooses to reconnect.
                    gameReconnectCount = 0;
                    Open(PopupType.Reconnect);
                }
            }
        }

        // Reached when neither reconnect panel was opened.
        if (!isOpen)
        {
            Open(PopupType.Default);
        }

        // Colliders and the restart button are re-enabled on every popup, since OnRestartClick
        // disables the button.
        BoxCollider[] colliders = this.gameObject.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in colliders)
        {
            collider.enabled = true;
        }

        if (restartButton)
        {
            restartButton.gameObject.SetActive(true);
            restartButton.isEnabled = true;
        }

        string title;
        string description;
        string buttonText;
        ConnectionError.GetErrorText(out title, out description, out buttonText);
        // A server notice shows its own text and hides the restart button for 10 s, counted down
        // in Update; maintenance hides the button with no countdown.
        if (ConnectionError.lastError == "server_notice")
        {
            description = text;
            restartButton.gameObject.SetActive(false);
            showButtonTimer = 10f;
        }
        else if (ConnectionError.lastError == "server_maintenance")
        {
            restartButton.gameObject.SetActive(false);
        }

        errorTitle.text = title;
        errorLabel.text = description;
        labelButton.text = buttonText;
    }

    public void OnReconnectClick()
    {
        PhotonGameClient.RoomId = lastRoomId;
        // Reconnects with no delay and raises the count to at least 1, so a following connect or
        // timeout error counts as a battle disconnection. For example, after the click a
        // game_connect error retries at 1 s and then 2 s. A third failure shows the
        // can't-reconnect panel, because openReconnectPopup is still true.
        gameClient.Reconnect(0);
        gameReconnectCount++;
        Close();
    }

    public void OnRestartClick()
    {
        if (restartButton)
        {
            // Disabled first so repeated clicks cannot start several restarts.
            restartButton.isEnabled = false;
        }

        if (ConnectionError.lastError == "matchmaking")
        {
            // special case, close popup on restart (maintenance while loading battle)
            if (restartButton)
            {
                restartButton.isEnabled = true;
            }
            Close();
        }
        else if (Lanes.ClientSession.instance != null)
        {
            Lanes.ClientSession.instance.Restart();
        }
        else
        {
            SceneManager.LoadSceneAsync("GameFlow");
        }
        
        // The error code is reset after every restart choice.
        ConnectionError.lastError = "generic";
    }
}
