using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using InGame.Utils;
using Lanes;
using Model;
using ServiceMessages;

using UnityEngine;
using GameObject = UnityEngine.GameObject;

// top-level logic for handling the content of the missions panels
public class PanelQuestsController : MonoBehaviour
{
    public QuestStageController[] tasks;

    public QuestButtonController button1;
    public QuestButtonController button2;
    public QuestButtonController button3;

    public UILabel timeForNextLbl;
    public UIButton claimButton;
    public SkipButtonController paidSkipButton;
    public SkipButtonController skipButton;
    public UILabel costToSkipLabel;

    [Tooltip("(if true, it only shows when you can use it)")]
    public bool disableClaimIfNotCompleted;

    [Tooltip("(if false, the button doesn't disappear after using it")]
    public bool disableClaimIfLocked;

    public GameObject countdown;

    public GameObject nextMissionWhenPanel;
    public GameObject nextMissionReadyPanel;

    public UIPlayTween playOnClaimSkip;
    public UIPlayTween playOnClaimNoSkip;

    public GameObject label_Completed;

    PlayerProfileData playerProfileData;
    private QuestOrder currentQuest = QuestOrder.Quest1;
    private int replacedQuest;
    public GameObject new_notification;
    public GameObject icon_progression;
    public GameObject this_panel;

    public GameObject popup_confirmation_skip;

    bool[] newSeenNext = new bool[3];
    bool[] newQuest = new bool[3];

    [Tooltip("(otherwise, paying skips just makes the mission ready and can be skipped)")]
    public bool payingSkipAutoSkips = true;

    [Tooltip("(if possible)")]
    public bool claimingAutoSkips = true;

    QuestStageController GetStageController(int i)
    {
        return i < tasks.Length ? tasks[i] : null;
    }

    private void OnEnable()
    {
    	Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.AddListener(MessengerEventsEnum.CLOSE_THIS_PANEL, closeThisPanel);
        playerProfileData = PlayerProfile.Instance.data;
        UpdateData();
        UpdateBodyButton(playerProfileData.quests[(int)currentQuest]);

        for (int i = 0; i < newSeenNext.Length; i++)
        {
            newSeenNext[i] = false;
        }

        for (int i = 0; i < newSeenNext.Length; i++)
        {
            newQuest[i] = false;
        }

        UpdateNewSeen();
        StartCoroutine(mainThread());
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.CLOSE_THIS_PANEL, closeThisPanel);
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
    }

    private void closeThisPanel()
    {
        this_panel.SetActive (false);
    }

    // returns the quest button currently in use, or null
    QuestButtonController CurrentQuestButton
    {
        get
        {
            switch (currentQuest)
            {
                case QuestOrder.Quest1: return button1;
                case QuestOrder.Quest2: return button2;
                case QuestOrder.Quest3: return button3;
                default: return null;
            }
        }
    }

    // returns the quest buttons that aren't in use
    QuestButtonController[] OtherQuestButtons
    {
        get
        {
            switch (currentQuest)
            {
                case QuestOrder.Quest1: return new[] { button2, button3 };
                case QuestOrder.Quest2: return new[] { button1, button3 };
                case QuestOrder.Quest3: return new[] { button1, button2 };
                default: return null;
            }
        }
    }

    void SetupQuestInfo(QuestOrder which)
    {
        currentQuest = which;
        QuestProgress quest = playerProfileData.quests[(int)which];

        for (int i = 0; i < tasks.Length; i++)
        {
            QuestStageController task = tasks[i];
            if (task) task.Setup (quest, i);
        }

        CurrentQuestButton.Selected = true;
        foreach (var otherQuest in OtherQuestButtons) otherQuest.Selected = false;
        UpdateOnTime();
    }

    public void SetupQuest1()
    {
        SetupQuestInfo(QuestOrder.Quest1);
    }

    public void SetupQuest2()
    {
        SetupQuestInfo(QuestOrder.Quest2);
    }

    public void SetupQuest3()
    {
        SetupQuestInfo (QuestOrder.Quest3);
    }

    void UpdateData()
    {
        SetupQuestInfo(currentQuest);
        DateTime now = CurrentServerTime.Instance.now();
        button1.Setup(playerProfileData, now, newSeenNext[0]);
        button2.Setup(playerProfileData, now, newSeenNext[1]);
        button3.Setup(playerProfileData, now, newSeenNext[2]);
    }

    void ReloadDataFromServer(int replacedQuest)
    {
        newSeenNext[replacedQuest] = false;
        newQuest[replacedQuest] = true;
        this.replacedQuest = replacedQuest;
        ClientSession.instance.Send("ProfileRequest");
    }

    void ProfileLoaded()
    {
        string questId = playerProfileData.quests[replacedQuest].id;
        if (Content.Quests.Keys.Contains(questId))
        {
            Model.Quest quest = Content.Quests[questId];
            NotificationClient.ScheduleNotification(NotificationClient.NotificationID.NewMissionReady, TimeSpan.FromHours(quest.timeNext));
        }

        // update the quests on the top
        UpdateData();
    }

    IEnumerator mainThread()
    {
        yield return new WaitForSeconds(0.1f);
        UpdateOnTime();
        StartCoroutine(mainThread());
    }

    void UpdateOnTime()
    {
        UpdateNewSeen();

        QuestProgress questProgess = playerProfileData.quests[(int)currentQuest];
        Quest questModel = Content.Quests[questProgess.id];

        bool skippable;
        string timeForNextStr;
        if (questProgess.locked || questModel.timePass >= 0f)
        {
            timeForNextStr = QuestUtils.GetRemainingTimeString(
                questProgess.locked ? questModel.timeNext : questModel.timePass,
                questProgess.timestamp,
                CurrentServerTime.Instance.now(),
                out skippable);
        }
        else
        {
            timeForNextStr = string.Empty;
            skippable = false;
        }

        if (timeForNextLbl) timeForNextLbl.text = timeForNextStr;

        if (newSeenNext[(int)currentQuest])
        {
            Model.Quests.MarkAsSeenNextReady(playerProfileData, (int)currentQuest, true);
            ClientSession.instance.Send("QuestsMarkSeenNextReady", (int)currentQuest, true);
        }

        if (new_notification) new_notification.SetActive(newQuest[(int)currentQuest]);


        // if can get next anyways, skip and restart from zero

        if (Model.Quests.CanGetNext(playerProfileData, Content.Parser, (int)currentQuest, CurrentServerTime.Instance.now()))
        {
            ProceedSkip();
        }

        UpdateBodyButton(questProgess, skippable);

        UpdateQuestButtons();
    }

    void UpdateNewSeen()
    {
        for (int i = 0; i < newSeenNext.Length; i++)
        {
            QuestProgress questProgess = playerProfileData.quests[i];
            newSeenNext[i] |= !questProgess.seenNextReady && Model.Quests.CanGetNext(playerProfileData, Content.Parser, i, CurrentServerTime.Instance.now());
        }
    }

    void UpdateQuestButtons()
    {
        QuestButtonController[] qc = new QuestButtonController[] { this.button1, this.button2, this.button3 };

        for (int i = 0; i < Content.Globals.GetInt("NUM_QUESTS") && i < qc.Length && i < newSeenNext.Length; i++)
        {
            qc[i].SetNewLabel(newSeenNext[i]);
        }
    }

    void UpdateBodyButton(QuestProgress progress, bool skippable = false)
    {
        bool canClaim = Model.Quests.CanClaim(playerProfileData, Content.Parser, (int)currentQuest);

        int costToNext = Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, CurrentServerTime.Instance.now());

        // ability to skip
        // show this only if the button to skip is on (can skip) and we haven't completed the quest yet (can be claimed)
        if (skipButton)
        {
            skipButton.gameObject.SetActive(skippable && !canClaim);
            skipButton.SetState(canClaim, true);
        }

        // ability to claim
        // show this only if we can skip and we can claim, or if we can claim and we don't want to hide the panel if we can't claim
        if (claimButton)
        {
            claimButton.gameObject.SetActive(
                ( !progress.locked || !disableClaimIfLocked ) &&
                ( ( !progress.locked && ( !canClaim || !disableClaimIfNotCompleted ) ) ));

            claimButton.isEnabled = canClaim;
            Color col = claimButton.GetComponent<UIButtonColor>().defaultColor;
            col.a = 1f;
        }


        // ability to instantly skip
        if (paidSkipButton)
        {
            paidSkipButton.gameObject.SetActive(!skippable && progress.locked);
            paidSkipButton.SetState(canClaim, playerProfileData.gems >= costToNext);
        }

        if (nextMissionWhenPanel) nextMissionWhenPanel.SetActive(!skippable);
        if (nextMissionReadyPanel) nextMissionReadyPanel.SetActive(skippable);
        if (countdown) countdown.SetActive(!skippable && progress.locked);
        if (icon_progression) icon_progression.SetActive(!progress.locked);

        label_Completed.SetActive(!skippable && progress.locked);

        if (costToSkipLabel)
            costToSkipLabel.text = costToNext.ToString();
    }

    public void PayToSkip()
    {
        TrackPayToSkip();

        DateTime now = CurrentServerTime.Instance.now();

        Model.Quests.PayToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now);
        ClientSession.instance.Send("QuestsPayToGetNext", (int)currentQuest);

        if (payingSkipAutoSkips)
        {
            TrackSkip(playerProfileData.quests[(int)currentQuest]);
            Model.Quests.GetNext(playerProfileData, Content.Parser, (int)currentQuest, StringDate.String(now));
            ClientSession.instance.Send("QuestsGetNext", (int)currentQuest);
        }

        UpdateData();
        ReloadDataFromServer((int)currentQuest);
        skipButton.GetComponent<SkipButtonController>().playTweensSkipping ();
    }

    public void Skip()
    {
        popup_confirmation_skip.SetActive (true);
    }

    public void closePopupSkip ()
    {
        popup_confirmation_skip.SetActive (false);
    }

    public void ProceedSkip ()
    {
        closePopupSkip ();
        QuestProgress progress = playerProfileData.quests[(int)currentQuest];
        TrackSkip(progress);

        if (progress.locked)
        {
            ClientSession.instance.Send ("QuestsGetNext", (int)currentQuest);
            Model.Quests.GetNext (playerProfileData, Content.Parser, (int)currentQuest, StringDate.String (CurrentServerTime.Instance.now ()));
        }
        else
        {
            ClientSession.instance.Send ("QuestsPass", (int)currentQuest);
            Model.Quests.Pass (playerProfileData, Content.Parser, (int)currentQuest, StringDate.String (CurrentServerTime.Instance.now ()));
        }

        UpdateData ();
        ReloadDataFromServer ((int)currentQuest);
        skipButton.GetComponent<SkipButtonController>().playTweensSkipping();
    }

    void TrackPayToSkip()
    {
        DateTime now = CurrentServerTime.Instance.now();
        QuestProgress progress = playerProfileData.quests[(int)currentQuest];
        TrackingClient.trackSkipTimer(InGame.Utils.Utils.GetRemainingTime(Content.Quests[progress.id].timeNext, progress.timestamp, now), "quest_skip", progress.id, 
            Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now));

        TrackingClient.trackSpendCurrency("gems", Model.Quests.CostToGetNext(Content.Parser, (int)currentQuest, playerProfileData, now), "quest_skip", progress.id, string.Empty);
    }

    void TrackSkip(QuestProgress progress)
    {
        string name = "load_mission";
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("mission_id", progress.id);
        data.Add("mission_type", QuestType(progress));
        TrackingClient.trackCustomEvent(name, data);
    }

    public void Claim()
    {
        QuestProgress progress = playerProfileData.quests[(int)currentQuest];
        DateTime now = CurrentServerTime.Instance.now();
        TrackClaim(progress);

        // talk with the server
        ClientSession.instance.Send("QuestsClaim", (int)currentQuest);
        Model.Quests.Claim(playerProfileData, Content.Parser, (int)currentQuest, StringDate.String(now));

        // animate rewards
        for (int i = 0; i < progress.stages.Count; i++)
        {
            if (progress.stages[i].completed)
            {
                QuestStageController stage = GetStageController(i);
                if (stage && stage.reward) stage.reward.Claim();
            }
        }

        // do a skip if it's possible
        if (claimingAutoSkips && Model.Quests.CanGetNext(playerProfileData, Content.Parser, (int)currentQuest, now))
        {
            TrackSkip(progress);
            Model.Quests.GetNext(playerProfileData, Content.Parser, (int)currentQuest, StringDate.String(now));
            ClientSession.instance.Send("QuestsGetNext", (int)currentQuest);

            if (playOnClaimSkip) 
            {
                playOnClaimSkip.enabled = true;
                playOnClaimSkip.Play(true);
            }
        }
        else
        {
            if (playOnClaimNoSkip) 
            {
                playOnClaimNoSkip.enabled = true;
                playOnClaimNoSkip.Play(true);
            }
        }

        UpdateData();
        ReloadDataFromServer((int)currentQuest);
    }

    void TrackClaim(QuestProgress progress)
    {
        bool successful = true;
        foreach (QuestStage stage in progress.stages)
        {
            successful &= stage.completed;
        }

        Model.Quest model = Content.Quests[progress.id];

        TimeSpan t = InGame.Utils.Utils.GetRemainingTime(model.timePass, progress.timestamp, CurrentServerTime.Instance.now());

        string name = "claim_mission";
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("mission_id", model.ParametrizedId(progress.parameters));
        data.Add("mission_type", QuestType(progress));
        data.Add("mission_timer", ((int)t.TotalSeconds).ToString());
        data.Add("user_level", Model.Profile.GetLevel(playerProfileData, Content.Parser).ToString());
        TrackingClient.trackCustomEvent(name, data);



        Bundle reward = new Bundle();
        reward.id = model.ParametrizedId(progress.parameters) + "_";
        for (int i = 0; i < progress.stages.Count; i++)
        {
            if (progress.stages.Count > i && progress.stages[i].completed)
            {
                // account the reward
                reward.id += i.ToString();
                if (Content.Bundles.ContainsKey(model.stages[i].reward))
                {
                    ServiceUtils.AddAssign(reward, Content.Bundles[model.stages[i].reward]);
                }
            }
        }

        TrackingClient.trackReward(reward, "quest_claim", model.ParametrizedId(progress.parameters));
    }

    static string QuestType(QuestProgress progress)
    {
        return Lanes.Content.Quests[progress.id].timeNext.ToString();
    }

    public void OnNotAffordableSkip()
    {
        DynamicPanelsController.Instance.showPanelNoGems();
    }

    internal enum QuestOrder
    {
        Quest1 = 0,
        Quest2 = 1,
        Quest3 = 2,
    }
}
