/*
 * Shows the unit currently being upgraded, with its avatar, level and element colour, and switches
 * between the speed-up and ready buttons. While enabled it listens for the upgrade timer
 * finishing, which swaps speed-up for ready. Pressing ready opens that unit in the header's hero
 * view, points the back button at the inventory panel and sends UnitIsUpgradeReady. Pressing speed
 * up broadcasts a gem payment request with the remaining milliseconds, then waits for the next
 * profile load before opening the same upgrade view.
 */
using UnityEngine;
using ServiceMessages;
using InGame.Utils;
using Lanes;
using System;

public class UnitUpgradeSlot : MonoBehaviour
{
    public GameObject content;
    public UI2DSprite sprite_avatar;
    public UILabel level_value;
    public UILabel time_value;
    public GameObject[] colors;
    public GameObject button_speed_up;
    public GameObject button_ready;
    public GameObject popupTrainingBusy;
	public GameObject panelInventory;


    /// <summary>
    /// Unit name captured when speed up is pressed and read back in ProfileLoaded.
    /// </summary>
    private string tmp_hero_name;
    /// <summary>
    /// Filled only when the training-busy popup is set, and broadcast after the ready request is
    /// sent.
    /// </summary>
    string next_hero_to_upgrade;

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
        // Speed up stays hidden unless an upgrade exists for a unit above level 0.
        button_speed_up.SetActive(false);
        UnitUpgrade unit_upgrade = PlayerProfile.Instance.data.unit_upgrade;
        if (unit_upgrade != null)
        {
            ServiceMessages.Unit unit = PlayerProfile.Instance.data.units.Find(o => o.name == unit_upgrade.unit);
            if (unit.level > 0)
            {
                sprite_avatar.sprite2D = unit.GetAvatarS(Lanes.Avatar.Button);
                level_value.text = LocUtils.Localize("TID_LEVEL_CHAR") + unit.level;
                SetElementColor(unit_upgrade.unit);
                button_ready.SetActive(false);
                button_speed_up.SetActive(true);
            }

            // A level-0 unit hides the whole slot.
            content.SetActive(unit.level > 0);

        }
        else
        {
            content.SetActive(false);
        }       
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED, TimerHeroUpgradeFinished);
    }

    void TimerHeroUpgradeFinished()
    {
        button_speed_up.SetActive(false);
        button_ready.SetActive(true);
    }

    void SetElementColor(string hero_name)
    {
        foreach (GameObject color in colors)
        {
            color.SetActive(false);
        }

        // water, nature and fire select colors[0], [1] and [2] respectively; any other element
        // leaves all of them hidden.
        string element = Inventory.CardController.GetElement(hero_name);

        if (element == "water")
            colors[0].SetActive(true);
        else if (element == "nature")
            colors[1].SetActive(true);
        else if (element == "fire")
            colors[2].SetActive(true);
    }

    public void OnButtonReadyPressed()
    {
        if (PlayerProfile.Instance.data.unit_upgrade == null)
        {
            Debug.Log("ERROR: Esto no deberia ocurrir");
            return;
        }

        if (popupTrainingBusy != null)
        {
            // Read before HeroButtonClicked runs, so it holds the hero that was current when the
            // button was pressed.
            next_hero_to_upgrade = CurrentHero.id;
        }

        PanelHeaderManager.instance.HeroButtonClicked(PlayerProfile.Instance.data.unit_upgrade.unit, true, false);

		PanelHeaderManager.instance.SetBackButtonTarget(panelInventory);
		

		Lanes.ClientSession.instance.Send("UnitIsUpgradeReady");
		
        if (popupTrainingBusy != null)
        {
            Messenger<string>.Broadcast(MessengerEventsEnum.UPGRADE_NEXT_HERO, next_hero_to_upgrade);
            popupTrainingBusy.SetActive(false);
        }
    }

    public void OnButtonSpeedUpPressed()
    {
        tmp_hero_name = PlayerProfile.Instance.data.unit_upgrade.unit;
        TimeSpan remaining_time = time_value.GetComponent<TimerHeroUpgrade>().remainingTime;
        Messenger<string>.Broadcast(MessengerEventsEnum.PAY_GEMS_TO_UPGRADE, remaining_time.TotalMilliseconds.ToString());
        // Registered after the broadcast; ProfileLoaded removes itself, so it reacts to one
        // profile load per press.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        

    }

    void ProfileLoaded()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        if (popupTrainingBusy != null)
        {
            popupTrainingBusy.SetActive(false);
            Messenger.Broadcast(MessengerEventsEnum.UPGRADE_HERO_FROM_TRAINING_POPUP);
        }

        loadHeroUpgradePopup(tmp_hero_name);

    }

    void loadHeroUpgradePopup(string unit)
    { 
        PanelHeaderManager.instance.HeroButtonClicked(unit, true, false);
		PanelHeaderManager.instance.SetBackButtonTarget(panelInventory);
        // Lets listeners know the upgrade view was opened from a finished or paid upgrade.
        Messenger.Broadcast(MessengerEventsEnum.IS_UPGRADE_READY);
    }
}
