/*
 * Starts battles. Every entry point subscribes to ClientSession, sends ProfileFlush, and acts only
 * on the matching reply. Launch then either plays a bot, at once during the tutorial or after a
 * fake 1.5–3 s wait otherwise, or connects a MatchMakingClient. Update polls that client to show
 * the bot and cancel buttons or the error view, and PresentBot later offers or forces a bot game.
 * Every fight goes through LaunchFight, which stores room, team and config in PhotonGameClient
 * statics, sets the next scene and loads the GameFlow scene.
 */
using System;
using System.Collections;
using Common;
using InGame.Utils;
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using GameObject = UnityEngine.GameObject;

public class FightLauncher : MonoBehaviour
{
    /// <summary>
    /// Used when the globals have no ACTIVATE_POPUP_DELAY.
    /// </summary>
    private const float ActivateBotPopupSeconds = 15f;
    /// <summary>
    /// The ACTIVATE_POPUP_NOPLAYERS value that shows the bot offer; any other value plays the bot
    /// without asking.
    /// </summary>
    private const int LaunchPopupWhenMatchMakingFails = 1;

    private MatchMakingClient matchMakingClient;

    public GameObject buttonsContainer;
    public GameObject errorContainer;
    /// <summary>
    /// Static because the static OnMsgPlayOnRoom reads it after the flush reply; a second
    /// LaunchOnRoom before that reply overwrites it.
    /// </summary>
    private static RoomConfig roomConfig;

    private void Awake()
    {
        errorContainer.SetActive(false);
        buttonsContainer.SetActive(false);
    }

    //Triggered by the PLAY! button 
    public void Launch()
    {
        errorContainer.SetActive(false);
        buttonsContainer.SetActive(false);

        // Resets tween group 90 so PresentBot can play it again.
        PlayTweens.ResetTweens(buttonsContainer, 90);

        // The handler is attached before sending, so the reply can't be missed; each handler
        // ignores other message types and removes itself on the first ProfileFlush.
        Lanes.ClientSession.instance.OnMessage += OnMsgConnectToMatchMaking;
        Lanes.ClientSession.instance.Send("ProfileFlush");
    }

    public static void LaunchAgainstBot()
    {
        Lanes.ClientSession.instance.OnMessage += OnMsgPlayAgainstBot;
        Lanes.ClientSession.instance.Send("ProfileFlush");
    }

    public static void LaunchOnRoom(string roomId, string teamId, BattleConfig battleConfig, bool againstBot = false)
    {
        roomConfig = new RoomConfig
        {
            roomId = roomId,
            teamId = teamId,
            battleConfig = battleConfig,
            againstBot = againstBot
        };

        Lanes.ClientSession.instance.OnMessage += OnMsgPlayOnRoom;
        Lanes.ClientSession.instance.Send("ProfileFlush");
    }

    public void OnButtonCloseError()
    {
        this.errorContainer.SetActive(false);
        this.buttonsContainer.SetActive(false);
        this.gameObject.SetActive(false);
        this.matchMakingClient = null;
    }

    private void OnMsgConnectToMatchMaking(ServiceMessages.Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            var profile = PlayerProfile.Instance;
            // Unsubscribing here keeps later flush replies from restarting matchmaking.
            Lanes.ClientSession.instance.OnMessage -= OnMsgConnectToMatchMaking;

            if (Bot.ShouldFightAgainstVictimBot(profile.data, Content.Parser))
            {
                if (Tutorial.Running)
                {
                    PlayAgainstBot();
                }
                else
                {
                    StartCoroutine(FakeMatchMakingTime());
                }

                return;
            }

            // The bot timer runs alongside the matchmaking connection and stops only if this
            // object is deactivated or destroyed.
            StartCoroutine(PresentBot());

            // AddMissingComponent reuses a MatchMakingClient already on this object.
            this.matchMakingClient = this.gameObject.AddMissingComponent<MatchMakingClient>();
            this.matchMakingClient.Connect(OnTrackResult);
            TrackingClient.trackCustomEvent(
                "search_opponent",
                Tracking.Parameters(
                    "mode_id", GameManager.NextGameMode.ToString(),
                    "user_level", profile.data.GetLevel(Content.Parser).ToString(),
                    "elo", profile.data.pub.elo.ToString(),
                    "current_rank", profile.data.pub.rank.ToString()));
        }
    }

    private IEnumerator FakeMatchMakingTime()
    {
        yield return new WaitForSeconds(Random.Range(1.5f, 3f));
        PlayAgainstBot();
    }


    private static void OnMsgPlayAgainstBot(ServiceMessages.Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            Lanes.ClientSession.instance.OnMessage -= OnMsgPlayAgainstBot;
            PlayAgainstBot();
        }
    }

    private static void OnMsgPlayOnRoom(ServiceMessages.Message m)
    {
        if (m.Type == "ProfileFlush")
        {
            Lanes.ClientSession.instance.OnMessage -= OnMsgPlayOnRoom;
            LaunchFight(roomConfig.roomId, roomConfig.teamId, roomConfig.battleConfig, roomConfig.againstBot);
        }
    }

    private static void PlayAgainstBot()
    {
        var config = BattleConfigurator.CreateConfig(PlayerProfile.Instance.data.AsSingleElement(), Content.Parser);
        LaunchFight(PrivateRoomName(), string.Empty, config, true);
    }

    public static string PrivateRoomName()
    {
        // Joins the player id and the current local time as binary, giving a different room name
        // for each launch.
        return PlayerProfile.Instance.data.pub.id + "@" + DateTime.Now.ToBinary();
    }

    public void Update()
    {
        // No client means idle, cancelled or already failed.
        if (this.matchMakingClient == null)
        {
            return;
        }

        if (this.matchMakingClient.IsError)
        {
            this.matchMakingClient.Disconnect();
            this.errorContainer.SetActive(true);
            this.buttonsContainer.SetActive(false);
            // Deactivating this object also stops its coroutines, including PresentBot.
            this.gameObject.SetActive(false);

            return;
        }

        // The bot and cancel buttons are visible only while connected.
        this.buttonsContainer.SetActive(matchMakingClient.IsConnected);
    }

    public void Cancel()
    {
        // Needs a matchmaking client, and returns early while it is still connecting (neither
        // connected nor disconnected).
        if (!this.matchMakingClient.IsConnected && !this.matchMakingClient.IsDisconnected)
        {
            return;
        }

        if (this.matchMakingClient.IsConnected)
        {
            this.matchMakingClient.Disconnect();
        }

        var profile = PlayerProfile.Instance;
        TrackingClient.trackCustomEvent(
            "cancel_queue",
            Tracking.Parameters(
                "mode_id", GameManager.NextGameMode.ToString(),
                "time_on_queue", this.matchMakingClient.TimeElapsed().ToString(),
                "elo", profile.data.pub.elo.ToString(),
                "current_rank", profile.data.pub.rank.ToString()));
        this.gameObject.SetActive(false);
        this.matchMakingClient = null;
    }

    public void PlayWithBot()
    {
        // PresentBot also calls this, so a client that is still connecting gets no bot game.
        if (!this.matchMakingClient.IsConnected)
        {
            return;
        }

        this.matchMakingClient.Disconnect();
        LaunchAgainstBot();
    }

    private void OnTrackResult(bool result)
    {
        TrackingClient.trackCustomEvent(
            "matchmaking_result",
            Tracking.Parameters(
                "success", result ? bool.TrueString : bool.FalseString,
                "mode_id", GameManager.NextGameMode.ToString(),
                "time_on_queue", this.matchMakingClient.TimeElapsed().ToString()));
    }

    private static void LaunchFight(string roomId, string teamId, BattleConfig config, bool againstBot = false)
    {
        // Marks the player busy for friends and notifies listeners before the scene changes.
        FriendsManager.Instance.SetBusy();
        Messenger.Broadcast(MessengerEventsEnum.LAUNCH_FIGHT);

        GameManager.PlayAgainstBot = againstBot;
        // config.sceneId must be a key in Content.Parser.scenes.
        GameFlow.NextScene = Content.Parser.scenes[config.sceneId].scene;
        Debug.Log(string.Format("Launching fight on level {0}({1}). RoomId={2}", config.sceneId, GameFlow.NextScene, roomId, teamId));
        PhotonGameClient.RoomId = roomId;
        PhotonGameClient.TeamId = teamId;
        PhotonGameClient.BattleConfig = config;

        SceneManager.LoadScene("GameFlow");
    }

    private IEnumerator PresentBot()
    {
        yield return new WaitForSeconds(Content.Globals.GetFloat("ACTIVATE_POPUP_DELAY", ActivateBotPopupSeconds));

        // A missing ACTIVATE_POPUP_NOPLAYERS key means the popup shows; for example, 1 shows it
        // and any other value plays the bot at once.
        var contentHasKey = Content.Parser.Globals.ContainsKey("ACTIVATE_POPUP_NOPLAYERS");
        var showPopup = !contentHasKey ||
                         Content.Parser.Globals.GetInt("ACTIVATE_POPUP_NOPLAYERS") == LaunchPopupWhenMatchMakingFails;
        if (showPopup)
        {
            PlayTweens.ResetAndPlay(this.buttonsContainer, 90); //present bot
        }
        else
        {
            PlayWithBot(); // play bot without warning
        }
    }

    /// <summary>
    /// Holds the parameters between LaunchOnRoom and its flush reply.
    /// </summary>
    internal class RoomConfig
    {
        internal string roomId;
        internal string teamId;
        internal BattleConfig battleConfig;
        internal bool againstBot;
    }
}
