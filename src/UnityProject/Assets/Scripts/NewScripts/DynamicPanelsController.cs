/*
 * Opens the game's overlay panels on demand, fills them with data and gives each newly opened
 * panel a higher draw depth so it sits above earlier ones. Every show method follows the same
 * order: addToStack computes the new depth, the panel is activated, its component is initialised,
 * then PanelChangeDepth.setDepth applies the depth. Other scripts reach the instance registered in
 * Awake through Instance, and the static IsLoading flag tracks the action-in-progress panel.
 * Broadcasts of BATTLELOG_LOADED and CLAN_SET_DEPTH reapply the depth to panels already open, and
 * CLAN_SHOW_INFO opens the clan info panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using UnityEngine;

public class DynamicPanelsController : MonoBehaviour {

	public GameObject MasterFolder;
	public GameObject confirmationPopup;

	public GameObject panelFriendClan;
	public GameObject panelFriendProfile;
	public GameObject panelBattleLog;
	public GameObject panelBattleLogDetail;
	public GameObject panelActionInProgress;
	public GameObject panelClanEdit;
	public GameObject panelClanInfo;
	public GameObject panelClanSearch;
	public GameObject panelNoGems;
	public GameObject panelReceptorReward;


	public static DynamicPanelsController Instance {
		get;
		private set;
	}

	public static bool IsLoading {
		get;
		private set;
	}

	/// <summary>
	/// Depth given to the most recently opened panel: 500 for a panel added to an empty stack, then
	/// 100 more for each later one.
	/// </summary>
	private int depth = 0;
	/// <summary>
	/// Open panels, newest first; each panel appears at most once.
	/// </summary>
	private List<GameObject> stack = new List<GameObject> ();

	#region observers
	void Awake(){
		Instance = this;
	}

	void OnEnable(){
		// Activates the panels' parent whenever this controller is enabled.
		MasterFolder.SetActive(true);
		Messenger.AddListener (MessengerEventsEnum.BATTLELOG_LOADED, battleLogSetDepth);
		Messenger.AddListener (MessengerEventsEnum.CLAN_SET_DEPTH, friendClanSetDepth);

        Messenger<Clan>.AddListener(MessengerEventsEnum.CLAN_SHOW_INFO, showClanInfo);
	}

	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.BATTLELOG_LOADED, battleLogSetDepth);
		Messenger.RemoveListener (MessengerEventsEnum.CLAN_SET_DEPTH, friendClanSetDepth);

        Messenger<Clan>.RemoveListener(MessengerEventsEnum.CLAN_SHOW_INFO, showClanInfo);
	}
	#endregion

	#region actions
	public ServiceMessages.Clan playerClan;

	public void showClanProfile(ServiceMessages.Clan clan){
		playerClan = clan;

		addToStack (panelFriendClan);
		panelFriendClan.SetActive (true);
		panelFriendClan.GetComponent<PanelFriendClan> ().init (clan);
	}

	/// <summary>
	/// Applies the current depth, the one from the latest addToStack, which may be higher than the
	/// value computed when the clan panel was opened.
	/// </summary>
	private void friendClanSetDepth(){
		if (panelFriendClan.activeInHierarchy) {
			panelFriendClan.GetComponent<PanelChangeDepth>().setDepth(depth);
		}
	}


	public void showPlayerProfile(PublicProfile profile){

		addToStack (panelFriendProfile);
		panelFriendProfile.SetActive(true);

		// Blocked players count as friends here, so InitWithProfile receives true for them too.
		bool isFriend = FriendsManager.Instance.IsFriend( profile.id ) || FriendsManager.Instance.IsBlocked( profile.id );

		panelFriendProfile.GetComponent<FriendProfileManager>().InitWithProfile( profile , isFriend );
		panelFriendProfile.GetComponent<PanelChangeDepth>().setDepth (depth);

	}

	public void showPlayerBattleLog(string id){
		addToStack (panelBattleLog);
		panelBattleLog.SetActive(true);
		panelBattleLog.GetComponent<PanelBattleLog>().showBattleLog(id);
	}

	public void showPlayerBattleLogDetail(BattleLog battle, string uid){
		addToStack (panelBattleLogDetail);
		panelBattleLogDetail.SetActive(true);
        PlayTweens.ResetAndPlay(panelBattleLogDetail, 25);
		panelBattleLogDetail.GetComponent<SlotBattleLog>().Initialize(battle, uid, true);
		panelBattleLogDetail.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

    public void showClanInfo(Clan clan)
    {
        addToStack(panelClanInfo);
        panelClanInfo.SetActive(true);
        panelClanInfo.GetComponent<ClanShowInfo>().init(clan);
        panelClanInfo.GetComponent<PanelChangeDepth>().setDepth(depth);
    }

	/// <summary>
	/// showClanEdit and showClanCreate share one panel; the ClanEditInfo call made decides between
	/// editing an existing clan and creating one from a name.
	/// </summary>
	public void showClanEdit(Clan clan){
		addToStack (panelClanEdit);
		panelClanEdit.SetActive(true);
		panelClanEdit.GetComponent<ClanEditInfo>().initEditClan(clan);
		panelClanEdit.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

	public void showClanCreate(string clan_name){
		addToStack (panelClanEdit);
		panelClanEdit.SetActive(true);
		panelClanEdit.GetComponent<ClanEditInfo>().initCreateClan(clan_name);
		panelClanEdit.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

	public void showClanSearch(){
		addToStack(panelClanSearch);
		panelClanSearch.SetActive(true);
		panelClanSearch.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

    /// <summary>
    /// Every popup field is assigned, nulls included, before show, so values from an earlier use do
    /// not carry over; show reads profile or clan for some events.
    /// </summary>
    public void showConfirmationPopup(MessengerEventsEnum eventType, PublicProfile profile = null, Clan clan = null, ClanInfo claninfo = null, bool sendValue = false)
    {
		addToStack(confirmationPopup);
		confirmationPopup.SetActive(true);
		confirmationPopup.GetComponent<ConfirmationPopup>().profile = profile;
		confirmationPopup.GetComponent<ConfirmationPopup>().clan = clan;
		confirmationPopup.GetComponent<ConfirmationPopup>().sendValue = sendValue;
		confirmationPopup.GetComponent<ConfirmationPopup>().clanInfo = claninfo;
		confirmationPopup.GetComponent<ConfirmationPopup>().show(eventType);
		confirmationPopup.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

	private void battleLogSetDepth(){
		if (panelBattleLog.activeInHierarchy) {
			panelBattleLog.GetComponent<PanelChangeDepth>().setDepth(depth);
		}
	}
	#endregion

	#region loading

	public void showLoading(){

		// The flag is set even when no progress panel is assigned; the Unity object check on the
		// field skips only the panel work.
		IsLoading = true;

		if (panelActionInProgress) {
			addToStack(panelActionInProgress);
			panelActionInProgress.SetActive(true);
			panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.LOADING);
			panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth (depth);
		}
	}
		
	public void showError(string TID, float time = 1.5f, bool error = false){
		
		IsLoading = true;
		
		if (panelActionInProgress) {
			addToStack(panelActionInProgress);
			panelActionInProgress.SetActive(true);
			panelActionInProgress.GetComponent<ActionInProgress>().init(TID, time, error);
			panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth (depth);
		}
	}
	
	/// <summary>
	/// Clears the flag and hides the panel but leaves it in the stack, so the next addToStack still
	/// adds 100 to the current depth.
	/// </summary>
	public void hideLoading(){
		
		IsLoading = false;
		
		if (panelActionInProgress) {
			panelActionInProgress.SetActive (false);
		}
	}
	
	public void showRequestJoinClan(){
		
		if (panelActionInProgress) {
			addToStack(panelActionInProgress);
			panelActionInProgress.SetActive(true);
			panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.JOINING_REQUEST);
			panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth (depth);
		}
	}

	public void showInviteToClan(){

		if (panelActionInProgress) {
			addToStack(panelActionInProgress);
			panelActionInProgress.SetActive(true);
			panelActionInProgress.GetComponent<ActionInProgress>().init(ActionInProgress.Type.INVITING_REQUEST);
			panelActionInProgress.GetComponent<PanelChangeDepth>().setDepth (depth);
		}
	}

	public void showPanelNoGems(){
		addToStack(panelNoGems);
		panelNoGems.SetActive(true);
		panelNoGems.GetComponent<PanelChangeDepth>().setDepth (depth);
	}
	#endregion

	/// <summary>
	/// Does not call addToStack, so the reward panel takes the current depth without raising it; a
	/// null reward returns before any panel change.
	/// </summary>
	public void showReceptorReward(Bundle reward){

		if (reward == null) {
			return;
		}

		if(reward.gems != 0){
			panelReceptorReward.GetComponent<ReceptorRewardController> ().gemsRewarded (reward.gems);
		}

		// Makes one boxesRewarded call per distinct gacha type with that type's count; types A, A,
		// B give calls with 2 and 1.
		if (reward.gachas.Count != 0) {
			var boxes = from x in reward.gachas select x.type;
			int quantity;
			foreach (string oneType in boxes.Distinct()) {
				
				quantity = (from x in reward.gachas where x.type == oneType select x).Count ();

				panelReceptorReward.GetComponent<ReceptorRewardController> ().boxesRewarded (quantity);
			}
		}

		panelReceptorReward.SetActive (true);
		panelReceptorReward.GetComponent<ReceptorRewardController> ().startAnim ();
		panelReceptorReward.GetComponent<PanelChangeDepth>().setDepth (depth);
	}

	public void hideReceptorReward(){
		panelReceptorReward.GetComponent<ReceptorRewardController> ().finishAnim ();
	}

	/// <summary>
	/// Removing first keeps each panel once and moves a reopened panel to the front. Example:
	/// opening A on an empty stack gives 500, then B gives 600; reopening A removes it, B is still
	/// in the stack, so depth becomes 700. Only an empty stack resets depth to 500.
	/// </summary>
	private void addToStack(GameObject go){
		remove (go);

		if (stack.Count == 0) {
			depth = 500;
		} else {
			depth += 100;
		}
		stack.Insert (0, go);
	}

	/// <summary>
	/// Takes a panel off the stack without changing depth; a panel not in the stack is ignored.
	/// </summary>
	public void remove(GameObject go){
		if (stack.Contains (go)) {
			stack.Remove(go);
		}
	}

}
