/*
 * Controls the hero profile screen and the hero upgrade flow. showHero picks between the locked
 * panel, the new-hero sequence and the normal or sponsored profile panels for CurrentHero.id. An
 * upgrade is sent to the server and applied to the local profile, and a timer event then polls
 * "UnitIsUpgradeReady" every two seconds until the server confirms. On confirmation the profile is
 * requested again, and ProfileLoaded shows the completion popup through the isUpgradeFinish flag.
 * Messenger listeners exist only while the object is enabled, but the server message handler stays
 * attached from Awake to OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lanes;

public class PanelProfileHeroManager : MonoBehaviour
{
    /// <summary>
    /// Refreshed by each showHero call; ProfileLoaded reads its level.
    /// </summary>
    public ServiceMessages.Unit hero; 

    public GameObject popupAbilityUpgradeCompleted;
    /// <summary>
    /// Tracks the panel that ChangePanel hides when it switches; it starts null.
    /// </summary>
    private GameObject currentPanel;

    public GameObject panelLocked;
    public GameObject panelProfileHero;
    public GameObject containerOptNavigations;

    public GameObject popupUpgradeCompleted;
    public GameObject popupTrainingBusy;

    public GameObject back_button;

    public GameObject panelSponsoredProfile;
    public GameObject panelHeader;

    /// <summary>
    /// Set when the server confirms an upgrade, and cleared by upgradeIsReady and showHero, so each
    /// confirmation shows at most one completion popup.
    /// </summary>
    private bool isUpgradeFinish = false;
    /// <summary>
    /// Holds one hero waiting to be upgraded after the current upgrade is confirmed; a new request
    /// replaces it.
    /// </summary>
    private string nextHeroToUpgrade;




    /// <summary>
    /// Subscribed for the object's lifetime rather than per enable, so confirmations are still
    /// handled while the panel is hidden.
    /// </summary>
    void Awake()
    {
        ClientSession.instance.OnMessage += UpgradeConfirmation;
    }

    void OnDestroy()
    {
        ClientSession.instance.OnMessage -= UpgradeConfirmation;
    }
    /// <summary>
    /// showHero runs before the LOAD_HERO listener is added, so the first display does not depend
    /// on that event. Any hero left queued from an earlier visit is cleared.
    /// </summary>
    void OnEnable()
    {
        panelHeader.SetActive(false);
        Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
        Messenger.AddListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
        Messenger<string>.AddListener(MessengerEventsEnum.UPGRADE_NEXT_HERO, delayUpgradeNextHero);
        Messenger.AddListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        showHero();
        Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, showHero);
        Messenger<bool>.AddListener(MessengerEventsEnum.ABILITY_UPGRADED, openPopupAbilityUpgradeCompleted);
        nextHeroToUpgrade = null;



    }
    /// <summary>
    /// The locked panel is used only when the hero has level 0 and is not sponsored, so a sponsored
    /// hero at level 0 still gets a profile panel. A new hero hides every panel and the back button
    /// until HERO_IS_NEW is handled.
    /// </summary>
    void showHero(){

        hero = Model.Unit.FindUnit(CurrentHero.id, PlayerProfile.Instance.data);
        bool isSponsored = Model.Sponsored.IsSponsored( PlayerProfile.Instance.data, Lanes.Content.Parser, hero.name );
        if ( hero.level == 0 && !isSponsored )
        {

			panelLocked.SetActive( true );
			panelProfileHero.SetActive( false );
			panelLocked.GetComponent<PanelHeroLocked>().createPanel();
            panelSponsoredProfile.SetActive(false);
            PlayTweens.ResetAndPlay( panelLocked, 0 );

        } 
        else if ( hero.isNew )
        {

            containerOptNavigations.SetActive( false );
            panelLocked.SetActive( false );
            panelProfileHero.SetActive( false );
            back_button.SetActive( false );
            StartCoroutine( heroIsNew() );
            panelSponsoredProfile.SetActive(false);

        } 
        else
        {
            // Uses Unity's object-to-bool conversion, which is false for a missing or destroyed
            // object; only this branch checks it.
            if((bool)containerOptNavigations) {
                containerOptNavigations.SetActive( true );
            }
            panelLocked.SetActive( false );
            // Sponsored heroes get the sponsored panel in place of the normal profile panel.
            panelProfileHero.SetActive( !isSponsored );
            panelSponsoredProfile.SetActive( isSponsored );
        }

        popupUpgradeCompleted.SetActive(false);
        isUpgradeFinish = false;
    }

    /// <summary>
    /// Waits until the end of the current frame before broadcasting HERO_IS_NEW.
    /// </summary>
    IEnumerator heroIsNew()
    {
        yield return new WaitForEndOfFrame();
        Messenger.Broadcast( MessengerEventsEnum.HERO_IS_NEW );
    }

    /// <summary>
    /// Removes the same delegates that OnEnable added; the header is shown again when the profile
    /// closes.
    /// </summary>
    void OnDisable()
    {
        panelHeader.SetActive(true);
        Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
        Messenger.RemoveListener(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP, OnButtonUpgradePressed);
        Messenger<string>.RemoveListener(MessengerEventsEnum.UPGRADE_NEXT_HERO, delayUpgradeNextHero);
        Messenger.RemoveListener(MessengerEventsEnum.IS_UPGRADE_READY, upgradeIsReady);
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, showHero);
        Messenger<bool>.RemoveListener(MessengerEventsEnum.ABILITY_UPGRADED, openPopupAbilityUpgradeCompleted);
    }
 
    /// <summary>
    /// Passing true includes inactive children, so every tween under the object restarts from its
    /// start.
    /// </summary>
    void ShowPanelAndTweens(GameObject go)
    {
        go.SetActive(true);
        UITweener[] uiTweens = go.GetComponentsInChildren<UITweener>(true);

        foreach (UITweener tween in uiTweens)
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }
    }

    /// <summary>
    /// Clears the anchor on every UIRect under the target, inactive ones included.
    /// </summary>
    private void DisableAnchors(GameObject target)
    {
        UIRect[] rects = target.GetComponentsInChildren<UIRect>(true);
        foreach (UIRect rect in rects)
        {
            rect.SetAnchor((Transform)null);
        }
    }


    public void openPopupAbilityUpgradeCompleted(bool isTotem)
    {

        popupAbilityUpgradeCompleted.GetComponent<PopupUpgradeAbilityComplete>().Initialize(isTotem);
    }

    #region upgrade
    /// <summary>
    /// Only one upgrade can run at a time: a non-null unit_upgrade means one is in progress, so the
    /// busy popup opens.
    /// </summary>
    public void OnButtonUpgradePressed()
    {
        if (PlayerProfile.Instance.data.unit_upgrade == null)
        {
            startUpgradingHero(CurrentHero.id);
        }
        else
        {
            popupTrainingBusy.SetActive(true);
        }
    }

    /// <summary>
    /// Sends the request to the server and then applies the upgrade to the local profile without
    /// waiting for a reply.
    /// </summary>
    private void startUpgradingHero(string unit)
    {
        ServiceMessages.Message message = ServiceMessages.Message.Create("UnitUpgrade", unit);
        ClientSession.instance.Send(message);
        Model.Unit.Upgrade(unit, PlayerProfile.Instance.data, Content.Parser, CurrentServerTime.Instance.now());
        Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADING);
        // The upgrade is read after the local Upgrade call. Its time in seconds schedules the
        // level-up notification, and its cost and level are sent to tracking; level + "" turns the
        // level into a string.
        ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(unit, PlayerProfile.Instance.data, Content.Parser);
        NotificationClient.ScheduleNotification(NotificationClient.NotificationID.HeroLevelUp, System.TimeSpan.FromSeconds(upgrade.time));
        TrackingClient.trackCost(upgrade.cost, "hero_level_up", unit, upgrade.level + "");
        TrackingClient.trackLevelUp(upgrade.level + "", "hero");
        
    }

    /// <summary>
    /// Only stores the hero. UpgradeConfirmation starts it after the current upgrade is confirmed.
    /// </summary>
    public void delayUpgradeNextHero(string hero)
    {
        nextHeroToUpgrade = hero;
    }


    /// <summary>
    /// Skips the readiness query while the busy popup is open.
    /// </summary>
    private void TimerHeroUpgradeFinished()
    {
        if (!popupTrainingBusy.activeSelf)
            ClientSession.instance.Send("UnitIsUpgradeReady");
    }

    private void UpgradeConfirmation(ServiceMessages.Message m)
    {
        if (m.Type == "UnitIsUpgradeReady")
        {
            // The first boolean argument of the reply says whether the upgrade has finished.
            if (m.GetBoolean(0))
            {
				isUpgradeFinish = true;
                // The training slot is cleared before any queued hero starts, so the queued
                // upgrade begins with a free slot.
                PlayerProfile.Instance.data.unit_upgrade = null;
                if (!string.IsNullOrEmpty(nextHeroToUpgrade))
                {
                    startUpgradingHero(nextHeroToUpgrade);
                    nextHeroToUpgrade = null;
                }
                // The refreshed profile leads to ProfileLoaded, which shows the completion popup
                // because isUpgradeFinish is now true.
                ClientSession.instance.Send("ProfileRequest");
                Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_LEVELUP, new Common.Parameters());
                
            }
            else
            {
                // Retries only while this behaviour is active and enabled; otherwise polling stops
                // until the next timer event.
                if (this.isActiveAndEnabled)
                    StartCoroutine(RepeatUpgradeConfirmation());
            }
        }

    }

    /// <summary>
    /// Also runs directly on IS_UPGRADE_READY. It resets the flag, updates the header, plays the
    /// completion popup's tweens and cancels the pending level-up notification.
    /// </summary>
    public void upgradeIsReady()
    {
        isUpgradeFinish = false;
        LabelsManager.instance.UpdateHeader();
        ShowPanelAndTweens(popupUpgradeCompleted);
        Messenger.Broadcast(MessengerEventsEnum.UNIT_UPGRADED);
       
        NotificationClient.CancelNotification(NotificationClient.NotificationID.HeroLevelUp);
    }

    void ProfileLoaded()
    {
		// A level-0 hero never shows the completion popup, even when the flag is set.
		if (hero.level != 0 && isUpgradeFinish)
        {
            upgradeIsReady();
        }
    }

    private IEnumerator RepeatUpgradeConfirmation()
    {
        // Polls the server again two seconds after a "not ready" reply.
        yield return new WaitForSeconds(2);
        ClientSession.instance.Send("UnitIsUpgradeReady");
    }
    #endregion
	
	/// <summary>
	/// Expects the panel's parent to have a TweenPosition, which is replayed from the start. It
	/// hides the previous panel and remembers the new one.
	/// </summary>
	private void ChangePanel( GameObject panel ) {
		NGUITools.SetActive( panel, true );
		TweenPosition panelTween = panel.transform.parent.GetComponent<TweenPosition>();
		panelTween.ResetToBeginning();
		panelTween.PlayForward();
		
		NGUITools.SetActive( currentPanel, false );
		currentPanel = panel;
	}
	
}
