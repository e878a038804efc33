/*
 * Drives one mission card bound to a quest slot in the player profile. Each frame it reads the
 * model's quest rules at server time to choose which buttons, countdowns and labels to show.
 * Claiming, skipping and paying to skip send their requests, stop the per-frame refresh, play an
 * animation and request a new profile. When that profile arrives, ProfileLoaded binds the slot
 * again and, if a new mission is loading, plays the reveal once the remaining delay has passed.
 * Cards share a short claim lockout through a broadcast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

using UnityEngine;

using Lanes;
using Common;

using InGame.Utils;
using GameObject = UnityEngine.GameObject;

public class ContainerMissionController : MonoBehaviour
{

    public GameObject new_notification;
    public GameObject buttonClaim;
    public GameObject buttonNextMission;
    public GameObject container_paid_to_skip;
    public UILabel next_mission_countdown;
    public UILabel cost_to_get_next;
    public GameObject icon_gems;
    public GameObject label_Completed;
    public UILabel mission_info;
    public UI2DSprite header_mission_sprite;
    public UILabel amount_progress;
    public GameObject progress_completed;

    public UISprite mission_reward;
    public GameObject collectable_box;

    public GameObject xp_value;

    /// <summary>
    /// Content-side quest, instantiated with the slot's parameters, and its first stage; only stage
    /// 0 is displayed.
    /// </summary>
    private Model.Quest.Stage quest_stage;
    private Model.Quest quest;

    /// <summary>
    /// Player-side progress for the slot and its first stage, both set in initialize.
    /// </summary>
    private QuestStage currentMission_stage;
    private QuestProgress currentMission;


    /// <summary>
    /// Recomputed by MissionState; MissionInfo reads isProgressCompleted, so MissionState has to
    /// run first.
    /// </summary>
    bool isProgressCompleted;
    bool isRewardClaimed;
    bool isSkippable;
    bool canGetNext;

    /// <summary>
    /// Index into the profile's quests list; it is also matched against the mission IDs carried by
    /// broadcasts.
    /// </summary>
    public int _currentMissionID;
    public int currentMissionID { get { return _currentMissionID; } set { _currentMissionID = value; } }
    /// <summary>
    /// Gates the per-frame MissionState. It is set at the end of initialize and cleared by every
    /// action that sends a request, until the next initialize.
    /// </summary>
    bool bUpdate;

    /// <summary>
    /// RealTime moment before which the reveal of a newly loaded mission should not play; -1 means
    /// no load is pending.
    /// </summary>
    float delayLoadNewMission;

    /// <summary>
    /// Slot whose profile reply ProfileLoaded should handle; -1 means none, so replies requested by
    /// other cards are ignored.
    /// </summary>
    int actionOnMission;

    void OnEnable()
    {
        // Resetting on enable drops any pending load or profile action left over from before the
        // card was disabled.
        delayLoadNewMission = -1;
        actionOnMission = -1;

        collectable_box.SetActive(false);
        xp_value.SetActive(false);

        // Attach Messenger
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        // The int handlers receive a mission ID. ProceedSkip ignores IDs other than this card's,
        // and wait4claim ignores this card's own ID.
        Messenger<int>.AddListener(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, ProceedSkip);
        Messenger<int>.AddListener(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, wait4claim);
        Messenger.AddListener(MessengerEventsEnum.XP_END_ANIM, xpArrived);
    }

    void OnDisable()
    {
        // Dettach Messenger
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger<int>.RemoveListener(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, ProceedSkip);
        Messenger<int>.RemoveListener(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, wait4claim);
        Messenger.RemoveListener(MessengerEventsEnum.XP_END_ANIM, xpArrived);
    }

    void Update()
    {
        if (!bUpdate)
            return;

        MissionState();
    }


    /// <summary>
    /// Binds the card to a profile slot. bUpdate is set last so Update never runs MissionState
    /// before the quest fields exist.
    /// </summary>
    public void initialize(int index)
    {
        currentMissionID = index;
        currentMission = PlayerProfile.Instance.data.quests[currentMissionID];

        quest = Content.Quests[currentMission.id].Instantiate(Content.Parser, PlayerProfile.Instance.data, currentMission.parameters);
        quest_stage = quest.stages[0];

        currentMission_stage = currentMission.stages[0];

        new_notification.SetActive(false);

        MissionState();
        MissionInfo();
        bUpdate = true;
    }

    void MissionInfo()
    {
        header_mission_sprite.sprite2D = QuestUtils.GetMissionsHeader(quest.icon);
        mission_info.text = QuestUtils.BakeConditionText(quest_stage.text, quest_stage.textArgs);
        
        Bundle bundle = Content.Bundles[quest_stage.reward];
        mission_reward.spriteName = QuestUtils.getGachaIcon(bundle);

        amount_progress.text = QuestUtils.DisplayProgress(currentMission_stage,quest_stage);
        amount_progress.gameObject.SetActive(!isProgressCompleted);
        progress_completed.SetActive(isProgressCompleted);


    }


    /// <summary>
    /// Cases: progress not complete, so Claim is shown but disabled; complete but unclaimed, so
    /// Claim is enabled; claimed with the next mission not yet available, so the countdown, skip
    /// cost and Completed label are shown; next mission available, so the card moves to it.
    /// </summary>
    void MissionState()
    {
        isProgressCompleted = currentMission_stage.completed;
        isRewardClaimed = Model.Quests.Completed(PlayerProfile.Instance.data,Content.Parser,currentMissionID, CurrentServerTime.Instance.now());
        canGetNext = Model.Quests.CanGetNext(PlayerProfile.Instance.data, Content.Parser, currentMissionID, CurrentServerTime.Instance.now());
        isSkippable = Model.Quests.CanPass(PlayerProfile.Instance.data,Content.Parser,currentMissionID, CurrentServerTime.Instance.now());


        // The next-mission button appears only when passing is allowed and the progress is not
        // already complete.
        buttonNextMission.SetActive(isSkippable && !isProgressCompleted);


        buttonClaim.SetActive(!isRewardClaimed);
        buttonClaim.GetComponent<UIButton>().isEnabled = isProgressCompleted;

        container_paid_to_skip.SetActive(isRewardClaimed && !canGetNext);
        mission_reward.gameObject.SetActive(!isRewardClaimed);
 
        if (isRewardClaimed && !canGetNext) {
            next_mission_countdown.text = QuestUtils.getRemainingTime(quest.timeNext,currentMission.timestamp,CurrentServerTime.Instance.now());

            int cost = Model.Quests.CostToGetNext(Content.Parser, currentMissionID, PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
            // A cost of 0 leaves the cost text empty and hides the gem icon.
            cost_to_get_next.text = (cost == 0) ? string.Empty : cost.ToString();
            icon_gems.SetActive(cost != 0);

        }

        label_Completed.SetActive(isRewardClaimed && !canGetNext);

        // ProceedSkip clears bUpdate, so this fires once rather than every frame.
        if (canGetNext)
        {
            ProceedSkip(currentMissionID);
        }

    }

    /// <summary>
    /// Another card has claimed, so Claim on this card is blocked for half a second. The card that
    /// sent the broadcast returns here because it is already handling its own claim.
    /// </summary>
    void wait4claim(int mission)
    {
        if (mission == currentMissionID)
            return;
        _wait4claim = true;
        StartCoroutine(allow2claim());
    }

    IEnumerator allow2claim()
    {
        yield return new WaitForSeconds(0.5f);
        _wait4claim = false;
    }

    bool _wait4claim = false;
    /// <summary>
    /// Broadcasts first so other cards lock out, then stops the refresh, sends the claim and
    /// applies it to the local model so that CanGetNext below sees it as claimed.
    /// </summary>
    public void Claim()
    {
        if (_wait4claim)
            return;
        
        Messenger<int>.Broadcast(MessengerEventsEnum.WAIT_FOR_NEXT_CLAIM, currentMissionID);

        bUpdate = false;
        QuestProgress progress = PlayerProfile.Instance.data.quests[currentMissionID];

        DateTime current_time = CurrentServerTime.Instance.now();

        ClientSession.instance.Send("QuestsClaim", currentMissionID);
        Model.Quests.Claim(PlayerProfile.Instance.data, Content.Parser, currentMissionID, StringDate.String(current_time));

        // If the next mission is available at once, it is requested and loaded after 1.5 s.
        // Otherwise this slot is marked so that the requested profile rebuilds the card in
        // ProfileLoaded.
        if (Model.Quests.CanGetNext(PlayerProfile.Instance.data, Content.Parser, currentMissionID, current_time))
        {
            ClientSession.instance.Send("QuestsGetNext", currentMissionID);
            StartCoroutine(loadNewMission(1.5f));
        }
        else
        {
            actionOnMission = currentMissionID;
            ClientSession.instance.Send("ProfileRequest");

        }

        // The collectable box is aimed at the altar position and takes the reward's sprite, while
        // the card's own reward icon is hidden.
        collectable_box.GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
        collectable_box.GetComponent<GachaBoxCollecting>().box_sprite.spriteName = mission_reward.spriteName;

        collectable_box.SetActive(true);
        mission_reward.gameObject.SetActive(false);

        // The XP display is shown at the end of the frame and hidden again when XP_END_ANIM
        // arrives.
        StartCoroutine(initXPreward());


        TrackClaim(progress);
        TrackSkip(progress);
    }

    IEnumerator initXPreward()
    {
        yield return new WaitForEndOfFrame();
        xp_value.SetActive(true);
    }

    void xpArrived()
    {
        xp_value.SetActive(false);
    }


    /// <summary>
    /// Reached from the skip confirmation broadcast and from MissionState when the next mission is
    /// ready. A locked slot asks for the next mission; any other slot asks to pass the current one.
    /// </summary>
    public void ProceedSkip(int missionToSkip)
    {
        if (missionToSkip != currentMissionID)
            return;
        

        bUpdate = false;
        QuestProgress progress = PlayerProfile.Instance.data.quests[currentMissionID];

        if (progress.locked)
        {
            ClientSession.instance.Send("QuestsGetNext", currentMissionID);
        }
        else
        {
            ClientSession.instance.Send("QuestsPass", currentMissionID);
        }

        StartCoroutine(loadNewMission(0.1f));


        TrackSkip(progress);
    }

    public void PayToSkip()
    {
        int cost = Model.Quests.CostToGetNext(Content.Parser, currentMissionID, PlayerProfile.Instance.data, CurrentServerTime.Instance.now());
        int gems = PlayerProfile.Instance.data.gems;

        // If the player has too few gems, only the no-gems panel opens and the card keeps
        // refreshing.
        if (cost > gems)
        {
            DynamicPanelsController.Instance.showPanelNoGems();
            return;
        }

        bUpdate = false;
        // The payment request is sent before the next-mission request.
        ClientSession.instance.Send("QuestsPayToGetNext", currentMissionID);
        ClientSession.instance.Send("QuestsGetNext", currentMissionID);

        StartCoroutine(loadNewMission(0.1f));

        TrackPayToSkip();
        TrackSkip(PlayerProfile.Instance.data.quests[currentMissionID]);
    }

    /// <summary>
    /// mission_timer is the remaining pass time in whole seconds, with the fraction dropped.
    /// </summary>
    private void TrackClaim(QuestProgress progress)
    {

        Model.Quest quest = Content.Quests[progress.id].Instantiate(Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        TimeSpan remainingTime = Utils.GetRemainingTime(quest.timePass, progress.timestamp, CurrentServerTime.Instance.now());

        string parametrizedId = quest.ParametrizedId(progress.parameters);

        string action = "claim_mission";

        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "mission_id", parametrizedId },
            { "mission_type", QuestType(progress) },
            { "mission_timer", ( (int)remainingTime.TotalSeconds).ToString()},
            { "user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data,Content.Parser).ToString() }
        };


        TrackingClient.trackCustomEvent(action, parameters);


        // Track the Rewards Earned
        Bundle mission = new Bundle();
        // The bundle adds up the rewards of every completed stage, and each completed stage's
        // index is appended to the ID; for example, completed stages 0 and 2 give an ID ending in
        // "_02".
        mission.id = parametrizedId + "_";
        for (int i = 0; i < progress.stages.Count; i++)
        {
            if (progress.stages.Count > i && progress.stages[i].completed)
            {
                mission.id += i.ToString();
                var bundle = Content.Bundles[quest.stages[i].reward];
                ServiceUtils.AddAssign(mission, bundle);
            }
        }

        TrackingClient.trackReward(mission, "quest_claim", parametrizedId);

    }

    private void TrackPayToSkip()
    {

        DateTime current_time = CurrentServerTime.Instance.now();


        QuestProgress progress = PlayerProfile.Instance.data.quests[currentMissionID];
        var quest = Content.Quests[progress.id].Instantiate(Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        string parametrizedId = quest.ParametrizedId(progress.parameters);


        // The time left on the next-mission timer and the gem cost are both computed at the same
        // server time.
        TrackingClient.trackSkipTimer(Utils.GetRemainingTime(quest.timeNext, progress.timestamp, current_time), "quest_skip", parametrizedId, Model.Quests.CostToGetNext(Content.Parser, currentMissionID, PlayerProfile.Instance.data, current_time));
        TrackingClient.trackSpendCurrency("gems", Model.Quests.CostToGetNext(Content.Parser, currentMissionID, PlayerProfile.Instance.data, current_time), "quest_skip", parametrizedId, string.Empty);
    }

    void TrackSkip(QuestProgress progress)
    {

        Model.Quest quest = Content.Quests[progress.id].Instantiate(Content.Parser, PlayerProfile.Instance.data, progress.parameters);
        string parametrizedId = quest.ParametrizedId(progress.parameters);


        string action = "load_mission";

        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "mission_id", parametrizedId },
            { "mission_type", QuestType(progress) }
        };


        TrackingClient.trackCustomEvent(action, parameters);
    }

    /// <summary>
    /// The type reported for tracking is the quest content's timeNext value as text.
    /// </summary>
    private static string QuestType(QuestProgress progress)
    {
        return Content.Quests[progress.id].timeNext.ToString();
    }

    /// <summary>
    /// Only asks for confirmation; the skip runs when SKIP_MISSION_CONFIRMATED returns this ID to
    /// ProceedSkip.
    /// </summary>
    public void ConfirmSkip()
    {
        Messenger<int>.Broadcast(MessengerEventsEnum.SKIP_MISSION, currentMissionID);
        
    }

    /// <summary>
    /// Runs only if this card requested the profile. A new-mission notification is scheduled
    /// timeNext hours ahead, provided the slot's quest ID exists in content.
    /// </summary>
    void ProfileLoaded()
    {
        if (actionOnMission != currentMissionID)
            return;

        Debug.Log("profile loaded " + currentMissionID);

        var quest_id = PlayerProfile.Instance.data.quests[currentMissionID].id;
        if (Content.Quests.Keys.Contains(quest_id)) {
            var quest = Content.Quests[quest_id];
            NotificationClient.ScheduleNotification(NotificationClient.NotificationID.NewMissionReady, TimeSpan.FromHours(quest.timeNext));
        }

        initialize(currentMissionID);

        // A pending load makes the reveal wait until 3 s after the load began, or 0.1 s if that
        // moment has passed; for example, a profile arriving 1 s into the load waits 2 s.
        if (delayLoadNewMission != -1)
        {
            float delay;
            if (delayLoadNewMission > RealTime.time)
                delay = delayLoadNewMission - RealTime.time  ;
            else
                delay = 0.1f;

            Debug.Log("delayLoadNewMission " + currentMissionID);

            StartCoroutine(showNewMission(delay));
        }

        actionOnMission = -1;
    }

    /// <summary>
    /// Clearing delayLoadNewMission here ends the pending load, so later profile replies do not
    /// replay the reveal.
    /// </summary>
    IEnumerator showNewMission(float delay)
    {
        yield return new WaitForSeconds(delay);

        Debug.Log("showNewMission " + currentMissionID);

        transform.gameObject.ResetAndPlay(80);

        delayLoadNewMission = -1;

        verifyMissionIsSeen();
    }


    /// <summary>
    /// After the delay it plays the outgoing animation, broadcasts LOAD_NEW_MISSION, sets the
    /// reveal time 3 s ahead and requests the profile that ProfileLoaded will handle.
    /// </summary>
    IEnumerator loadNewMission(float delay)
    {
        yield return new WaitForSeconds(delay);

        Debug.Log("loadNewMission " + currentMissionID);
        transform.gameObject.ResetAndPlay(81);

        Messenger.Broadcast(MessengerEventsEnum.LOAD_NEW_MISSION);

        delayLoadNewMission = RealTime.time + 3;
        actionOnMission = currentMissionID;
        ClientSession.instance.Send("ProfileRequest");
    }



    /// <summary>
    /// If the next-ready state has not been seen yet, the new badge shows for 2 s and then the
    /// state is marked seen, both locally and on the server.
    /// </summary>
    public void verifyMissionIsSeen()
    {
        if (!currentMission.seenNextReady)
        {
            new_notification.SetActive(true);
            StartCoroutine(showNewNotification());
        }

    }


    IEnumerator showNewNotification()
    {
        yield return new WaitForSeconds(2);
        new_notification.SetActive(false);
        Model.Quests.MarkAsSeenNextReady(PlayerProfile.Instance.data, currentMissionID, true);
        ClientSession.instance.Send("QuestsMarkSeenNextReady", currentMissionID, true);
    }

}
