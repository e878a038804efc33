/*
 * Drives one hero card on the deck and team screen. initialize reads the player profile and
 * content tables to set the card's level, upgrade cost, locked state, rarity frame, sponsored
 * state and effect prefab, and it runs again whenever the sponsored unit changes. While enabled,
 * the card listens on the Messenger for drag events, and while it is in the team it also listens
 * for drag positions; it answers each by playing tween groups 54 to 58 on its own GameObject. A
 * sponsored card that can be equipped refreshes a countdown every half second. When that countdown
 * reaches zero, the card resets the sponsored state, asks the server for a new sponsored hero and
 * a fresh profile, and broadcasts a change once the profile loads. Sibling indexes are captured
 * after the first frame so the card can later be put back in its deck or team slot.
 */
using System;
using UnityEngine;
using Lanes;
using ServiceMessages;
using System.Linq;
using System.Collections.Generic;
using InGame;
using Common;
using Model;
using DateTimeTools = InGame.Utils.DateTimeTools;
using GameObject = UnityEngine.GameObject;

public class HeroCardManager : MonoBehaviour {
	//--
	private enum CardBackground: int {
		Unlocked = 0,
		Locked = 1
	}
	/// <summary>
	/// Each value is a position in frame_rarity.
	/// </summary>
	private enum FrameRarity: int {
		Common = 0,
		Rare = 1,
		Epic = 2,
		Legend = 3
	}
	/// <summary>
	/// Each value is a position in sponsored_background.
	/// </summary>
	private enum SponsoredBackground : int {
		Watch = 0,
		Available = 1,
		Disabled = 2
	}

	/// <summary>
	/// -1 means not captured yet; saveSiblingIndex fills it at the end of the frame, and
	/// restoreSiblingIndex does nothing while it is -1.
	/// </summary>
	private int SessionSiblingIndex = -1;
	/// <summary>
	/// Stays -1 until it is assigned through DeckSiblingIndex.
	/// </summary>
	private int _DeckSiblingIndex = -1;

	public GameObject container_hero_data;
	public UISprite avatar;
	public UIAtlas atlasBW;
	public UIAtlas atlasColor;
	public UISprite unit_category_icon;
	public UILabel tks_quantity;
	public UISprite bar_fill;
	public UISprite token_icon;
	public UILabel levelValue;
	public GameObject maxLevelLabel;
	public GameObject containerBar;
	public GameObject new_Notification;
	public GameObject upgrade_Notification;
	public GameObject readyEffect;
	public GameObject locked;
	public GameObject tooltip;
	public UILabel tooltip_text;

	public UILabel sponsoredTimer;

	public GameObject[] card_background;
	public GameObject[] frame_rarity;
	public GameObject[] sponsored_background;
	//--

	public string heroName;
	public bool isSelected {get; set;}
	//--
	private bool isSponsored;
	private bool isSponsoredAdAvailable;
	private bool isReadyToEquip;
	private bool isLocked;
	private bool isDragging;
	/// <summary>
	/// Set by dragDeckToTeam, and isCandidate needs it to be true before it highlights the card.
	/// </summary>
	private bool isSameTier;
	private ServiceMessages.Unit unit;
	private GameObject fx;
	/// <summary>
	/// Records whether the candidate tween 58 is showing, so isCandidate plays tweens only when the
	/// state changes rather than on every drag position.
	/// </summary>
	private bool candidateHighlight;
	
	//--
	public int DeckSiblingIndex {
		set {
			_DeckSiblingIndex = value;
		}
		get {
			return _DeckSiblingIndex;
		}
	}

	bool inTeam;
	/// <summary>
	/// The early return on an unchanged value keeps isCandidate from being added twice or removed
	/// when it was never added. OnEnable and OnDisable apply the same isInTeam check.
	/// </summary>
	public bool isInTeam {
		get {
			return inTeam;
		}
		set {
			if(inTeam == value) {
				return;
			}
			inTeam = value;
			if(inTeam) {
				Messenger<UnityEngine.Vector2>.AddListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
			} else {
				Messenger<UnityEngine.Vector2>.RemoveListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
			}
		}
	}

	private void OnEnable() {
		Messenger<int>.AddListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, dragTeamToDeck);
		Messenger<int>.AddListener(MessengerEventsEnum.DRAG_DECK_TO_TEAM, dragDeckToTeam);
		Messenger.AddListener(MessengerEventsEnum.RESET_ALL_TWEENS, resetTweens);
		Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
		if(isInTeam) {
			Messenger<Vector2>.AddListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
		}
		StartCoroutine(resetingTweens());
	}

	private void OnDisable() {
		DeleteFx();
		Messenger<int>.RemoveListener(MessengerEventsEnum.DRAG_TEAM_TO_DECK, dragTeamToDeck);
		Messenger<int>.RemoveListener(MessengerEventsEnum.DRAG_DECK_TO_TEAM, dragDeckToTeam);
		Messenger.RemoveListener(MessengerEventsEnum.RESET_ALL_TWEENS, resetTweens);
		Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);

		if(isInTeam) {
			Messenger<Vector2>.RemoveListener(MessengerEventsEnum.CARD_DRAGGING_POS, isCandidate);
		}
	}

	/// <summary>
	/// Rereading everything from the profile lets sponsoredChanged call this again safely. Note
	/// that the lock state and the shown level come from the sponsored level when the hero is
	/// sponsored, while the cost text, the max-level label and the effect prefab use the unit's own
	/// level.
	/// </summary>
	public void initialize(string heroName) {
		this.heroName = heroName;
		var playerData = PlayerProfile.Instance.data;
		tooltip.SetActive(false); 

		isSponsored = Sponsored.IsSponsored(playerData, Lanes.Content.Parser, heroName);
		isSponsoredAdAvailable = AdsController.instance.isAdAvailable;
		isReadyToEquip = Sponsored.CanEquip(playerData, Lanes.Content.Parser, heroName);
		unit = Model.Unit.FindUnit(heroName, playerData, false);
		// For example, a sponsored hero with own level 0 and sponsored level 3 shows "3" and is
		// unlocked, yet its cost text stays empty.
		int unit_level = !isSponsored ? unit.level : Sponsored.GetLevel(playerData, heroName);
		
		isLocked = unit_level == 0; 
		isDragging = false;
		
		levelValue.text = unit_level.ToString();
		avatar.atlas = !isLocked ? atlasColor : atlasBW;
		avatar.spriteName = heroName + "_avatar_long";
		
		unit_category_icon.spriteName = UnitCategory.spriteName(heroName);

		bar_fill.fillAmount = FillBarRequeriments.fillBar(heroName, FillBarRequeriments.Type.Unit, false);
		// The cost text is blank when the unit's own level is 0 or has reached MAX_UNIT_LEVEL.
		tks_quantity.text = unit.level == 0 || unit.level >= Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL") ? string.Empty : setUpgradeCost(unit.name); 
		
		var token_name = Lanes.Content.UnitsData[heroName].token_name;
		token_icon.spriteName = token_name + "_token2d";
		
		// This uses exact equality with the maximum, unlike the >= check above.
		bool isMaxUnitLevel = unit.level == Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL");
		maxLevelLabel.SetActive(isMaxUnitLevel);
		containerBar.SetActive(!isMaxUnitLevel);

		container_hero_data.SetActive(!isLocked);
		locked.SetActive(isLocked);
		// The progress bar is hidden for locked cards and for sponsored cards.
		bar_fill.gameObject.SetActive(!isLocked && !isSponsored);

		// && binds tighter than ||, so this means: (a unit upgrade is ready and this hero is not
		// the one currently upgrading) or a power upgrade is ready.
		bool canUpgrade = Model.Unit.isUpgradeUnitReady(heroName, playerData, Lanes.Content.Parser) && (playerData.unit_upgrade == null || playerData.unit_upgrade.unit != heroName) || Model.Unit.isUpgradePowerReady(heroName, playerData, Lanes.Content.Parser);
		// New units show new_Notification instead of the upgrade badge.
		upgrade_Notification.SetActive(canUpgrade && !unit.isNew);
		readyEffect.gameObject.SetActive(Model.Unit.isUpgradeUnitReady(heroName, playerData, Lanes.Content.Parser));
		
		new_Notification.SetActive(unit.isNew);

		setBackground();
		setFrameRarity();
		setSponsored();
        setParticlesFX();

        // Captured only on the first call; later calls see an index that is no longer -1.
        if(SessionSiblingIndex == -1) {
			StartCoroutine(saveSiblingIndex());
		}
	}
	
	/// <summary>
	/// DeleteFx runs first so that calling initialize again does not stack effects. The prefab
	/// comes from Resources at Avatars/fx/&lt;unit name&gt;_fx and is added only when the unit's
	/// own level is above 0.
	/// </summary>
	private void setParticlesFX() {
		DeleteFx();		
		GameObject fxPrefab = Resources.Load("Avatars/fx/" + unit.name + "_fx") as GameObject;
		if(fxPrefab != null && unit.level != 0) {
			fx = NGUITools.AddChild(gameObject, fxPrefab);
		}
	}
	
	private void DeleteFx() {
		if(fx != null) {
			Destroy(fx);
		}
	}

	/// <summary>
	/// Looks the unit up in the current profile on every call instead of using the cached unit.
	/// </summary>
	public int getTier() {
		var hero = Model.Unit.FindUnit(heroName, PlayerProfile.Instance.data, false);
		return hero.GetTier();
	}

	/// <summary>
	/// An equippable sponsored hero can be dragged even when its own level is 0; any other card
	/// needs its own level above 0.
	/// </summary>
	public bool isDraggable() {		
		if(isReadyToEquip) {
			return true;
		} else {
			if(unit.level == 0) {
				// unit not unlocked yet
				return false;
			} else {
				return true;
			}
		}
	}

	/// <summary>
	/// Tween 55 is played while dragging and the idle tween 54 on release.
	/// </summary>
	public void startDragging(bool b) {
		isDragging = b;
		int tween = isDragging ? 55 : 54;
		PlayTweens.ResetAndPlay(gameObject, tween);
	}

	/// <summary>
	/// The card being dragged ignores this. Any other card plays 56 only if it is in the deck, has
	/// the same tier and is unlocked; otherwise it plays 57. For example, a drag from tier 2 gives
	/// 56 to an unlocked deck card of tier 2.
	/// </summary>
	void dragTeamToDeck(int originTier) {
		if(isDragging) { return; } 
		int tween = isInTeam || getTier() != originTier || isLocked ? 57 : 56;
		PlayTweens.ResetAndPlay(gameObject, tween);
	}

	/// <summary>
	/// Only team cards of the origin tier get 56. isSameTier is stored here for the isCandidate
	/// checks made during the drag.
	/// </summary>
	void dragDeckToTeam(int originTier) {
		if(isDragging) { return; } 
		isSameTier = getTier() == originTier;
		int tween = !isInTeam || getTier() != originTier ? 57 : 56;
		PlayTweens.ResetAndPlay(gameObject, tween);
	}

	/// <summary>
	/// Resets all tween groups at the end of the frame rather than immediately.
	/// </summary>
	System.Collections.IEnumerator resetingTweens() {
		yield return new WaitForEndOfFrame();
		resetTweens();
	}

	void resetTweens() {
		PlayTweens.ResetTweens(gameObject, 54);	// idle
		PlayTweens.ResetTweens(gameObject, 55);	// dragging
		PlayTweens.ResetTweens(gameObject, 56);	// dropteam
		PlayTweens.ResetTweens(gameObject, 57);	// incompatible
		PlayTweens.ResetTweens(gameObject, 58);	// candidate
	}

	void setBackground() {
		card_background[(int)CardBackground.Locked].SetActive(isLocked);
		card_background[(int)CardBackground.Unlocked].SetActive(!isLocked);
	}

	/// <summary>
	/// Any rarity other than Common, Rare or Epic falls back to the Common frame.
	/// </summary>
	void setFrameRarity() {
		Rarity unitRarity = Lanes.Content.UnitsData[heroName].rarity;
		FrameRarity rarity;
		switch(unitRarity) {
			case Rarity.Common: 	rarity = FrameRarity.Common; 	break;
			case Rarity.Rare:  		rarity = FrameRarity.Rare; 		break; 
			case Rarity.Epic: 		rarity = FrameRarity.Epic; 		break;
			default: rarity = FrameRarity.Common; break;
		}		
		
		// Turns on only the frame whose index matches the rarity and turns off every other frame.
		for(int i = 0; i < frame_rarity.Count(); i++){
			frame_rarity[i].SetActive((int)rarity == i);
		}
	}

	void setSponsored() {
		if(!isSponsored) {
			for(int i = 0; i < sponsored_background.Count(); i++) {
				sponsored_background[i].SetActive(false); 
			}
		}
		else {
			// Available outranks Watch, which outranks Disabled. For example, with an ad available
			// and the hero equippable, the card shows Available.
			var actived = SponsoredBackground.Disabled;		
			if (isSponsoredAdAvailable)
				actived = SponsoredBackground.Watch;
			if (isReadyToEquip) 
				actived = SponsoredBackground.Available;

			for(int i = 0; i < sponsored_background.Count(); i++){
				sponsored_background[i].SetActive((int)actived == i);
			}
			
			if(isReadyToEquip)
				countDownSponsored();
		}
	}

	/// <summary>
	/// Builds an NGUI color-tagged "owned/needed" string: red when too few tokens are owned, green
	/// otherwise. For example, 12 owned and 20 needed gives "[D51D1DFF]12[FFFFFFFF]/20". Each token
	/// entry with a nonzero quantity overwrites the string, so only the last such entry is kept. If
	/// every quantity is 0, the result is empty.
	/// </summary>
	private string setUpgradeCost(string unitName) {
		string content = string.Empty;
		var upgrade = Model.Unit.FindUpgrade(unitName, PlayerProfile.Instance.data, Lanes.Content.Parser);
		var upgradeNumTokens = PlayerProfile.Instance.data.GetNumTokens(Lanes.Content.Parser, unitName);
		foreach (var t in upgrade.cost.tokens) {
			if(t.quantity != 0) {
				string colorChominance = upgradeNumTokens < t.quantity ? "[D51D1DFF]" : "[B5FF49FF]";
				content = colorChominance + upgradeNumTokens.ToString() + "[FFFFFFFF]/" + t.quantity.ToString();
			}
		}
		return content;
	}
	
	public void OnClick() {
		if(isSelected) return;
		PanelHeaderManager.instance.HeroButtonClicked(heroName, true, false);		
	}
	
	/// <summary>
	/// Deck cards go back to DeckSiblingIndex and team cards go back to SessionSiblingIndex.
	/// </summary>
	public void restoreSiblingIndex() {
		if(SessionSiblingIndex == -1 || DeckSiblingIndex == -1 ) return;
		gameObject.transform.SetSiblingIndex(!isInTeam ? DeckSiblingIndex : SessionSiblingIndex);
	}

	private System.Collections.IEnumerator saveSiblingIndex() {
		yield return new WaitForEndOfFrame();
		SessionSiblingIndex = gameObject.transform.GetSiblingIndex();
	}

	/// <summary>
	/// The text changes only for sponsored or locked cards, with sponsored taking precedence; any
	/// other card keeps its previous text.
	/// </summary>
	public void showTooltip(bool b) {
		tooltip.SetActive(b);
		
		if(isSponsored) {
			tooltip_text.text = InGame.Utils.LocUtils.Localize("TID_HEROCARD_TOOLTIP_SPONSORED");
		} else if(isLocked) {
			tooltip_text.text = InGame.Utils.LocUtils.Localize("TID_HEROCARD_TOOLTIP_LOCKED");
		}
	}

	void countDownSponsored() {
		StartCoroutine(UpdateSponsoredTimer());
	}
	
	/// <summary>
	/// The remaining seconds are SPONSORED_DURATION minus the seconds since sponsored.started. For
	/// example, with a duration of 3600 and 3500 seconds gone, 100 seconds remain. While time
	/// remains, each tick starts a new copy of this coroutine after its half-second wait.
	/// </summary>
	System.Collections.IEnumerator UpdateSponsoredTimer() {
		yield return new WaitForSeconds(0.5f);

		int timer = Lanes.Content.Globals.GetInt("SPONSORED_DURATION");
		double elapsedTime = timer - (CurrentServerTime.Instance.now() - PlayerProfile.Instance.data.sponsored.started).TotalSeconds;
		sponsoredTimer.text = DateTimeTools.countDownHigherDigit(elapsedTime);
		if(elapsedTime > 0) {
			StartCoroutine(UpdateSponsoredTimer());			
		} else {
			Sponsored.SpnosoredHardReset(PlayerProfile.Instance.data);
			Lanes.ClientSession.instance.Send("GetNewSponsored");
			// The listener is attached before ProfileRequest is sent, so the ProfileLoaded reply
			// is handled.
			Lanes.ClientSession.instance.OnMessage += changeSponsoredHero;			
			Lanes.ClientSession.instance.Send("ProfileRequest");
			Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
		}	
	}

	/// <summary>
	/// Unsubscribes on the first ProfileLoaded so it broadcasts only once; the broadcast reaches
	/// the sponsoredChanged handler of every enabled card.
	/// </summary>
	private void changeSponsoredHero(ServiceMessages.Message m) {
		if(m.Type == "ProfileLoaded") {
			Lanes.ClientSession.instance.OnMessage -= changeSponsoredHero;
			Messenger.Broadcast(MessengerEventsEnum.CHANGE_SPONSORED_UNIT);
		}
	}

	void sponsoredChanged() {
		initialize(heroName);
	}

	/// <summary>
	/// Converts the drag position from screen space to world space with UICamera.currentCamera. The
	/// card is a candidate when that point is inside its BoxCollider bounds and it has the origin
	/// tier; entering swaps tween 56 for 58, and leaving swaps them back.
	/// </summary>
	void isCandidate(Vector2 pos) {
		var cardCollider = gameObject.GetComponent<BoxCollider>();
		var worldPoint = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(pos.x,pos.y, 0f));
		
		bool candidate = cardCollider.bounds.Contains(worldPoint) && isSameTier;
		
		if(candidate && !candidateHighlight) {
			PlayTweens.ResetTweens(gameObject, 56);
			PlayTweens.ResetAndPlay(gameObject, 58);
			candidateHighlight = true;
		}
		else if(!candidate && candidateHighlight) {
			PlayTweens.ResetAndPlay(gameObject, 56);
			PlayTweens.ResetTweens(gameObject, 58);
			candidateHighlight = false;
		}
	}
}
