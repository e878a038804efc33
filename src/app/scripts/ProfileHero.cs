/*
 * Keeps the hero profile header in line with CurrentHero.id: name and rarity in the rarity colour,
 * category label, icon and tooltip, range and attack speed. It refreshes on enable and on the
 * profile-loaded and load-hero messages. When that hero's upgrade ends within a minute, it
 * schedules the upgrade-finished message.
 */
using UnityEngine;
using System;
using System.Collections;

public class ProfileHero : MonoBehaviour {

	public UILabel unit_name;
    public UILabel rarity;
    public UILabel unit_category_label;
    public UISprite unit_category_icon;
    public GameObject unit_category_tooltip;

    public UILabel unit_range;
    public UILabel unit_speed;
    
    /** called when the object become active */
    void OnEnable(){
        // Listeners added here are removed in OnDisable, so the panel reacts to these messages
        // only while enabled.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.AddListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);
		if (!string.IsNullOrEmpty (CurrentHero.id)) {
			UpdateHeroProfile(CurrentHero.id);
		}
	}
	
	void OnDisable(){
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.RemoveListener(MessengerEventsEnum.LOAD_HERO, loadNewHero);
	}

    void ProfileLoaded()
    {
        UpdateHeroProfile(CurrentHero.id);
    }

    void loadNewHero()
    {
        UpdateHeroProfile(CurrentHero.id);
        PlayTweens.ResetAndPlay(gameObject, 5); //riavvia l'animazione del pannello per non mostrare la precedente eroina
    }

    

	/** aggiorna i dati del personaggio */
	public void UpdateHeroProfile(string hero_name){


        bool is_invoker = Lanes.Content.UnitsData[hero_name].category == Common.Category.Invoker;

        string colorRarity = HeroStatsTexts.setColorRarity(Lanes.Content.UnitsData[hero_name].rarity);
        rarity.text = colorRarity + HeroStatsTexts.setRarity(Lanes.Content.UnitsData[hero_name].rarity, Lanes.Content.UnitsData[CurrentHero.id].category);
		unit_name.text = colorRarity + InGame.Utils.LocUtils.Localize (Lanes.Content.UnitsData[hero_name].name);
        unit_category_label.text = InGame.Utils.LocUtils.Localize(getCategoryLabel(Lanes.Content.UnitsData[hero_name].category));
        unit_category_icon.spriteName = UnitCategory.spriteName(hero_name);
        unit_category_tooltip.GetComponent<Tooltip>().tidText = UnitCategory.tid(hero_name);

        // Range and speed are read from the core description of CurrentHero.id.
        Messages.UnitDescription unitDescr = Lanes.CoreContent.Units[CurrentHero.id];

        float range = unitDescr.stats.range;
        unit_range.text = HeroStatsTexts.rangeStatsText(range);
      

        // solo per dps, morph e tank mostro la velocità di attacco
        float speed = unitDescr.stats.speed;
        unit_speed.text = HeroStatsTexts.speedStatsText(speed);
        unit_speed.gameObject.SetActive(!is_invoker);

		checkIsUpgrading();
	}

    string getCategoryLabel(Common.Category category)
    {
        // Checks run in this order, and any category that is none of dps, tank or support gets the
        // invoker key.
        if (Common.EnumUtils.IsDps(category)) return "TID_DPS";
        if (Common.EnumUtils.IsTank(category)) return "TID_TANK";
        if (Common.EnumUtils.IsSupport(category)) return "TID_SUPPORT";
        return "TID_INVOKER";
    }

	/** check if the selected hero is upgrading. if yes setup counter and setup a callback to at the finished upgrade time */
    void checkIsUpgrading(){
		// Acts only when the profile's pending upgrade is for the hero on screen.
		if(PlayerProfile.Instance.data.unit_upgrade != null && PlayerProfile.Instance.data.unit_upgrade.unit != null && PlayerProfile.Instance.data.unit_upgrade.unit == CurrentHero.id ){
			ServiceMessages.Upgrade upg = Model.Unit.FindUpgrade(PlayerProfile.Instance.data.unit_upgrade.unit,  PlayerProfile.Instance.data, Lanes.Content.Parser  ) ;
            TimeSpan ts = new TimeSpan(0,0,upg.time);
			DateTime duration = PlayerProfile.Instance.data.unit_upgrade.started + ts ;	
            // Remaining time is the upgrade end minus server now, plus one second. Example: a 300
            // s upgrade started 270 s ago leaves 31 s, so the delay is 36 s; an end already past
            // gives 5 s. Waits of 60 s or more schedule nothing here.
            TimeSpan elapsedTime = duration - CurrentServerTime.Instance.now() + TimeSpan.FromSeconds(1);
            if (elapsedTime.TotalSeconds < 60)
            {
                float delay = elapsedTime.TotalSeconds > 0 ? (float)elapsedTime.TotalSeconds + 5f : 5f; 
                StartCoroutine(checkUpgradingTime(delay));
            }
		}
		
	}

    IEnumerator checkUpgradingTime(float delay)
    {
		yield return new WaitForSeconds(delay);
        // After the wait, the message is sent only if the panel is still shown and an upgrade is
        // still recorded.
        if (gameObject.activeInHierarchy && PlayerProfile.Instance.data.unit_upgrade != null)
        {
            Messenger.Broadcast(MessengerEventsEnum.TIMER_HERO_UPGRADE_FINISHED);
        }
    }
}
