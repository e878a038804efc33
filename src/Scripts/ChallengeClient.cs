/*
 * Runs friend challenges on the client: it sends challenge requests, cancels and ready signals
 * through the client session and reacts to the server's replies. Once a session and loaded profile
 * data both exist, OnMessage is subscribed to the session; it switches on message type, updates
 * the challenge state properties and forwards results to the notification and friends-challenge
 * panels. A challenge is either a broadcast to all friends, tracked by a count of challenged
 * friends and a list of rejecting ids, or a single request to one public id. Both sides must
 * signal ready before the challenger asks for a room, and the assigned room resets the state and
 * launches the fight.
 */
using System;
using UnityEngine;
using Lanes;
using ServiceMessages;
using System.Collections.Generic;

public class ChallengeClient : MonoBehaviour 
{    
    public GameObject PanelNotification;
    public GameObject PanelWarLobby;
    public GameObject PanelFriendsController;
    public GameObject PanelFriendsChallenge;
    public GameObject PanelChallengeNoFriends;

    /// <summary>
    /// Set by ChallengeFriends and cleared only by CancelChallengeFriends or a zero-friend
    /// broadcast answer; resetChallenge leaves it unchanged.
    /// </summary>
    public bool IsBroadcastChallenge { get; private set; }
    /// <summary>
    /// True only between sending the broadcast and its first answer, so any later
    /// ChallengeBroadcastAnswer is ignored.
    /// </summary>
    public bool IsSendingBroadcastChallenge { get; private set; }
    /// <summary>
    /// Friends reached by the broadcast, as reported by the server; each distinct rejection lowers
    /// it, and reaching zero cancels the broadcast.
    /// </summary>
    public int ChallengedFriends { get; private set; }

    // ready => challenge ready (sent to server)
    public bool ChallengeReady { get; private set; }

    // readyReceived => challenge ready received (from server)
    public bool ChallengeReadyReceived { get; private set; }
    /// <summary>
    /// Raised together with ChallengeReady in OnChallengeReady and consumed by the next
    /// ProfileFlush, so ChallengeRequestReady is sent only once per ready.
    /// </summary>
    public bool SendChallengeReady { get; private set; }

    /// <summary>
    /// Public id of the friend targeted by a single challenge; empty means no single request is
    /// outstanding, which CancelChallengeFriends and CheckStartChallenge both test.
    /// </summary>
    public string ChallengeRequestId { get; private set; }

    /// <summary>
    /// Set on the accepting side by OnAcceptChallenge and on the challenger side by the first
    /// ChallengeRequestAccepted; it is also the id the room request is sent for.
    /// </summary>
    public string ChallengeAcceptedId { get; private set; }
    public string ChallengeAcceptedName { get; private set; }
    public string ChallengeAcceptedAvatar { get; private set; }

    /// <summary>
    /// Id waiting for a ChallengeRequestNotificationAnswer; cleared when that answer arrives.
    /// </summary>
    public string ChallengeNotificationId { get; private set; }

    /// <summary>
    /// Friends that already rejected the current broadcast, so a repeated rejection from the same
    /// friend lowers ChallengedFriends only once.
    /// </summary>
    private List<string> ChallengeRejectedIds = new List<string>();

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, giving static access to the live component.
    /// </summary>
    public static ChallengeClient Instance { get; private set; }

    /// <summary>
    /// Makes the session subscription happen once and lets OnDestroy unsubscribe only when a
    /// subscription exists.
    /// </summary>
    private bool isInitialized = false;

    #region unity lifecycle

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Called directly as well as through the listener, so a profile that finished loading
        // before Start still triggers the subscription.
        ProfileLoaded();
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, new Action(ProfileLoaded));
    }
        
    void OnDestroy()
    {
        Instance = null;

        if (isInitialized)
        {
            ClientSession.instance.OnMessage -= OnMessage;
        }

        // A new Action over the same method compares equal to the one added in Start, so it
        // matches that registration.
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, new Action(ProfileLoaded));
    }

    void ProfileLoaded()
    {
        PlayerProfile profile = PlayerProfile.Instance;

        // Without a session or profile data this returns silently and waits for the next
        // PROFILE_LOADED event.
        if (ClientSession.instance != null && profile.data != null && (!isInitialized))
        {
            isInitialized = true;
            FriendsManager.Instance.SetAvailable();
            ClientSession.instance.OnMessage += OnMessage;
        }
    }

    /// <summary>
    /// Marks the player busy while the app is paused and available again on resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            FriendsManager.Instance.SetBusy();
        }
        else
        {
            FriendsManager.Instance.SetAvailable();
        }
    }

    #endregion

    #region challenge internals

    /// <summary>
    /// Starts a broadcast; the number of friends actually challenged arrives later in
    /// ChallengeBroadcastAnswer.
    /// </summary>
    public void ChallengeFriends()
    {                       
        resetChallenge();
        
        IsSendingBroadcastChallenge = true;
        IsBroadcastChallenge = true;
        ChallengedFriends = 0;

        ChallengeRejectedIds.Clear();

        GameManager.NextGameMode = Common.EGameMode.Challenge;

        ClientSession.instance.Send("ChallengeBroadcast");
    }

    /// <summary>
    /// Starts a single challenge and switches the UI to the lobby's challenge panel;
    /// IsBroadcastChallenge is not cleared here.
    /// </summary>
    public void ChallengeFriend(string publicId)
    {
        PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");

        PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().Activate();

        DynamicPanelsController.Instance.panelFriendProfile.SetActive(false);

        resetChallenge();

        GameManager.NextGameMode = Common.EGameMode.Challenge;

        ClientSession.instance.Send("ChallengeRequest", publicId);

        // Must follow resetChallenge, which empties this id.
        ChallengeRequestId = publicId;
    }

    /// <summary>
    /// Asks the server to notify a friend; a positive answer marks that friend as challenged, which
    /// the ChallengeAvailable case later checks.
    /// </summary>
    public void ChallengeNotification(string publicId)
    {
        ChallengeNotificationId = publicId;

        ClientSession.instance.Send("ChallengeRequestNotification", publicId);
    }

    /// <summary>
    /// Sends exactly one cancel message, chosen by priority: broadcast cancel, then cancel of an
    /// outgoing request, then rejection of an accepted challenge; with none of these set it only
    /// resets state.
    /// </summary>
    public void CancelChallengeFriends()
    {
        if (IsBroadcastChallenge)
        {
            IsBroadcastChallenge = false;

            ClientSession.instance.Send("ChallengeBroadcastCancel");
        }
        else
        {
            if (!string.IsNullOrEmpty(ChallengeRequestId))
            {
                ClientSession.instance.Send("ChallengeRequestCancel", ChallengeRequestId);
            }
            else
            {
                if (!string.IsNullOrEmpty(ChallengeAcceptedId))
                {
                    ClientSession.instance.Send("ChallengeRequestRejected", ChallengeAcceptedId);
                }
            }
        }

        resetChallenge();
    }

    /// <summary>
    /// Clears the per-challenge state but leaves the broadcast flags and ChallengeAcceptedAvatar
    /// untouched.
    /// </summary>
    private void resetChallenge()
    {
        SendChallengeReady = false;
        ChallengeReady = false;
        ChallengeReadyReceived = false;

        ChallengedFriends = 0;

        ChallengeRequestId = string.Empty;

        ChallengeAcceptedId = string.Empty;
        ChallengeAcceptedName = string.Empty;

        ChallengeRejectedIds.Clear();

        ChallengeNotificationId = string.Empty;
    }

    #endregion

    #region message processor

    /// <summary>
    /// Unknown message types return before the debug log, so only handled types are logged; the
    /// rejected-acceptance branch also returns early.
    /// </summary>
    private void OnMessage(ServiceMessages.Message m)
    {
        string type = m.Type;

        switch (type)
        {
            case "FriendsRequestReceived":
                {
                    NotificationController controller = PanelNotification.GetComponent<NotificationController>();
                    controller.OnFriendRequest(m.GetString(0), m.GetString(1));
                    break;
                }
            case "ChallengeBroadcastAnswer":
                {
                    if (IsSendingBroadcastChallenge)
                    {
                        IsSendingBroadcastChallenge = false;

                        ChallengedFriends = m.GetInt(0);

                        // For example, an answer of 3 shows the waiting broadcast panel; an answer
                        // of 0 ends the broadcast and shows the no-friends panel instead.
                        if (ChallengedFriends > 0)
                        {      
                            PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeBroadcast();
                        }
                        else
                        {
                            IsBroadcastChallenge = false;

                            PanelFriendsChallenge.SetActive(false);
                            PanelChallengeNoFriends.SetActive(true);
                        }
                    }
                    break;
                }
            case "ChallengeRequestNotificationAnswer":
                {
                    // The pending id is cleared whether or not the friend was marked challenged.
                    if (m.GetBoolean(0) && (!string.IsNullOrEmpty(ChallengeNotificationId)))
                    {
                        FriendsManager.Instance.SetFriendChallenged(ChallengeNotificationId, true);
                    }

                    ChallengeNotificationId = string.Empty;
                    break;
                }
            case "ChallengeRequest":
                {
                    NotificationController controller = PanelNotification.GetComponent<NotificationController>();
                    controller.OnChallengeRequest(m.GetString(0), m.GetString(1), m.GetString(2));
                    break;
                }
            case "ChallengeRequestCancel":
                {
                    // With nothing accepted yet, the cancel withdraws an incoming request's
                    // notification; once accepted, only a cancel from the accepted friend ends the
                    // challenge.
                    if (string.IsNullOrEmpty(ChallengeAcceptedId))
                    {
                        NotificationController controller = PanelNotification.GetComponent<NotificationController>();
                        controller.OnChallengeRequestCancel(m.GetString(0));

                        resetChallenge();
                    }
                    else
                    {
                        if (ChallengeAcceptedId == m.GetString(0))
                        {
                            PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);

                            resetChallenge();
                        }
                    }
                    break;
                }
            case "ChallengeRequestAccepted":
                {
                    // First accepter wins: a repeat from the same friend refreshes the data, while
                    // any other accepter is sent a cancel.
                    if (string.IsNullOrEmpty(ChallengeAcceptedId) || (ChallengeAcceptedId == m.GetString(0)))
                    {
                        ChallengeAcceptedId = m.GetString(0);
                        ChallengeAcceptedName = m.GetString(1);
                        ChallengeAcceptedAvatar = m.GetString(2);

                        FriendsChallengeManager challengeManager = PanelFriendsChallenge.GetComponent<FriendsChallengeManager>();
                        challengeManager.OnChallengeResponse(true, ChallengeAcceptedName, ChallengeAcceptedAvatar);
                    }
                    else
                    {
                        // Reject when already accepted someone
                        ClientSession.instance.Send("ChallengeRequestCancel", m.GetString(0));
                        return;
                    }
                    break;
                }
            case "ChallengeRequestRejected":
                {
                    // In a broadcast, e.g. two friends challenged: A rejects (1 left), A again is
                    // ignored, B rejects (0 left) and the broadcast is cancelled. A single request
                    // is cancelled only when the rejecter is the requested friend.
                    bool cancelRequest = false;

                    if (IsBroadcastChallenge)
                    {
                        string friendId = m.GetString(0);

                        if (!ChallengeRejectedIds.Contains(friendId))
                        {                        
                            ChallengeRejectedIds.Add(friendId);

                            ChallengedFriends--;

                            if (ChallengedFriends == 0)
                            {
                                cancelRequest = true;
                            }
                        }
                    }
                    else 
                    {
                        if (ChallengeRequestId == m.GetString(0))
                        {
                            cancelRequest = true;                   
                        }
                    }

                    if (cancelRequest)
                    {
                        // IsBroadcastChallenge is still set here during a broadcast, so this sends
                        // the broadcast cancel before the panel is told of the failure.
                        CancelChallengeFriends();

                        PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);
                    }

                    break;
                }
            case "ChallengeRequestReady":
                {
                    // Records the other side's ready; CheckStartChallenge asks for a room only if
                    // this side is ready too.
                    ChallengeReadyReceived = true;
                    CheckStartChallenge();

                    PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeReadyReceived();

                    break;
                }
            case "ChallengeAssignRoom":
                {
                    BattleConfig battleConfig = new BattleConfig();
                    // Fields are room id, team id, then the battle config serialized as a string.
                    battleConfig.DeserializeFromString(m.GetString(2));

                    OnAssignRoom(m.GetString(0), m.GetString(1), battleConfig);
                    break;
                }
            case "ChallengeAvailable":
                {
                    string friendId = m.GetString(0);
                    
                    // While a broadcast has no accepter, a friend who becomes available is sent
                    // the request directly; otherwise a friend flagged through
                    // ChallengeNotification gets an availability notification (when found in the
                    // friends list) and the flag is cleared.
                    if (IsBroadcastChallenge && string.IsNullOrEmpty(ChallengeAcceptedId))
                    {
                        // Re-send challenge to friend
                        ClientSession.instance.Send("ChallengeRequest", friendId);
                    }
                    else if (FriendsManager.Instance.IsFriendChallenged(friendId))
                    {
                        PublicProfile profile = FriendsManager.Instance.Friends.Find(p => p.id == friendId);

                        if (profile != null)
                        {
                            NotificationController controller = PanelNotification.GetComponent<NotificationController>();
                            controller.OnChallengeOfflineAvailable(friendId, profile.username, profile.avatar);
                        }
                            
                        FriendsManager.Instance.SetFriendChallenged(friendId, false);
                    }
                    break;
                }
            case "FriendsOnlineStatus":
                {
                    string friendId = m.GetString(0);

                    if (ChallengeRequestId == friendId || ChallengeAcceptedId == friendId)
                    {
                        // A status message without a second field counts as online.
                        bool online = (m.Count() > 1) ? m.GetBoolean(1) : true;

                        if (!online)
                        {
                            CancelChallengeFriends();

                            PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().OnChallengeResponse(false, string.Empty, string.Empty);
                        }
                    }
                    break;
                }

            //
            // ProfileFlush is sent when the sender has sent its deck after being challenged by a friend.
            // This is to make sure the message arrives AFTER the owner one
            //
            case "ProfileFlush":
                {
                    // The accepting side sends its ready only when its own flush comes back, so
                    // the ready message reaches the challenger after the profile.
                    if (SendChallengeReady)
                    {
                        SendChallengeReady = false;

                        ClientSession.instance.Send("ChallengeRequestReady", ChallengeAcceptedId);

                        CheckStartChallenge();
                    }
                    break;
                }
            default:
                {
                    return;
                }
        }

        Debug.Log("ChallengeClient.OnMessage : m.type=" + m.Type);
    }

    /// <summary>
    /// Only the challenger side (broadcast or single request) asks for a room, and only once both
    /// ready flags are set; it is called from both ChallengeRequestReady and ProfileFlush, so
    /// either arrival order works.
    /// </summary>
    private void CheckStartChallenge()
    {
        if (IsBroadcastChallenge || (!string.IsNullOrEmpty(ChallengeRequestId)))
        {
            if (ChallengeReady && ChallengeReadyReceived)
            {
                ClientSession.instance.Send("ChallengeAssignRoom", ChallengeAcceptedId);
            }
        }
    }

    #endregion

    #region interface callbacks

    /// <summary>
    /// Resets first and then stores the challenger's data, since resetChallenge would wipe it; open
    /// back navigation is closed before showing the challenge panel.
    /// </summary>
    public void OnAcceptChallenge(string friendId, string username, string avatar)
    {
        resetChallenge();

        ChallengeAcceptedId = friendId;
        ChallengeAcceptedName = username;
        ChallengeAcceptedAvatar = avatar;

        ClientSession.instance.Send("ChallengeRequestAccepted", friendId);

        if (PanelHeaderManager.instance.backButton.activeSelf)
        {
            PanelHeaderManager.instance.OnBackButtonPressed();
        }

        PanelHeaderManager.instance.SetButtonSelected("Button War Lobby");

        PanelFriendsChallenge.GetComponent<FriendsChallengeManager>().Activate();

        DynamicPanelsController.Instance.panelFriendProfile.SetActive(false);
    }

    /// <summary>
    /// Sends the rejection only; no local challenge state is changed.
    /// </summary>
    public void OnRejectChallenge(string friendId)
    {
        ClientSession.instance.Send("ChallengeRequestRejected", friendId);
    }

    public void OnChallengeReady()
    {
        // ChallengeReady feeds CheckStartChallenge, while SendChallengeReady waits for the
        // ProfileFlush echo.
        ChallengeReady = true;
        SendChallengeReady = true;

        // When accepting a challenge, the profile is not sent until the Loading screen begins
        // This message will be received by the challenger after it receives the 'profile' and so after processing it
        // we can finally assign room and start the fight
        ClientSession.instance.Send("ProfileFlush");
    }

    #endregion

    /// <summary>
    /// Reached through the ChallengeAssignRoom message; clears challenge state before launching the
    /// fight in the given room and team.
    /// </summary>
    public void OnAssignRoom(string roomId, string teamId, BattleConfig battleConfig)
    {
        Debug.Log("Loading...");

        resetChallenge();

        GameManager.NextGameMode = Common.EGameMode.Challenge;
        FightLauncher.LaunchOnRoom(roomId, teamId, battleConfig, false);
    }
}
