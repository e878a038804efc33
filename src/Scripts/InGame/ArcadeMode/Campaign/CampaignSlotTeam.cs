/*
 * Shows one campaign battle slot on the map, chosen by num: the enemy team avatars, a row of
 * reward icons and one status panel picked from the player's saved battle status. Start reads that
 * status and draws the slot. Locked and Completed slots begin hidden and appear only when their
 * own campaign button is clicked, while Fight and Claim slots show at once. Map presses and button
 * clicks arrive as Messenger events and play show or hide tweens, guarded by isHidden. Claiming
 * applies the reward locally and on the server, animates the reward boxes, then hides the slot and
 * centers the camera on the next mission.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;
using System.Linq;
using System.Collections.Generic;
using Lanes;
using static Lanes.MetaContentParser.CampaignBattle;
using ServiceMessages;
using Campaign = Model.Campaign;
using Status = Model.Campaign.Status;
using Gacha = ServiceMessages.Gacha;

public class CampaignSlotTeam : MonoBehaviour {
  //Attribues
  public int num {get; set;}
  /// <summary>
  /// True when the parent sits at positive x and the slot is shifted to the left; it picks which
  /// arrow is shown.
  /// </summary>
  bool rightSide;
  public GameObject left_arrow;
  public GameObject right_arrow;
  public UIGrid gridTeam;
  public UIGrid gridRewards;
  public UIAtlas gemAtlas;
  public UIAtlas Atlas;
  /// <summary>
  /// Pool of reward slots that DrawReward fills in order; any slot left over stays inactive.
  /// </summary>
  public GameObject[] rewardItems;
  /// <summary>
  /// One panel per Status value, indexed by the enum's integer value; activateStatus shows only the
  /// matching one.
  /// </summary>
  public GameObject[] status;
  public GameObject tooltip;
  /// <summary>
  /// Reward slots filled by DrawReward, animated in order when the reward is claimed.
  /// </summary>
  List<GameObject> collectable_rewards = new List<GameObject>();
	//Stat Attribues
  Status currentStatus;
  /// <summary>
  /// Bundle actually shown, which may be a generated guaranteed box; it is also passed to the
  /// reward receptor on claim.
  /// </summary>
  Bundle reward;
  /// <summary>
  /// Handle to the running tooltip or tooltip-hide coroutine, so playTweensHide can stop it before
  /// starting a new cycle.
  /// </summary>
  Coroutine showTooltipCO;
  /// <summary>
  /// Keeps the hide tween from replaying: playTweensHide does nothing while this is true.
  /// </summary>
  bool isHidden;
  /// <summary>
  /// Remembered so Update can reapply the arrows after zoom2d has recomputed rightSide.
  /// </summary>
  bool lastArrowshow;
  /// <summary>
  /// True from claim until markAsCompleted runs; OnDisable uses it to close the receptor if the
  /// animation is cut short.
  /// </summary>
  bool doingAnimRewards;
  void Awake(){
    // Starts hidden until Start has read the real status.
    hidden();
  }

  //Initial campaign map
  void Start(){
    CampaignBattleStatus();
  }

  void OnEnable(){
    // Registered here and removed in OnDisable so a disabled slot gets no map or button events.
    Messenger<int>.AddListener(MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, modifyStatus);
    Messenger<int>.AddListener(MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, OnMapPressed);
  }

  void OnDisable(){
    Messenger<int>.RemoveListener(MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, modifyStatus);
    Messenger<int>.RemoveListener(MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, OnMapPressed);
     // Hero battles run the repeating tooltip coroutines, so those are stopped here.
     if(Campaign.isHero(num,Content.Parser)){
      StopAllCoroutines();
     }
   
   // Does what markAsCompleted would have done so the reward receptor is not left showing.
   if (doingAnimRewards){
     DynamicPanelsController.Instance.hideReceptorReward();
     playTweensHide();
     doingAnimRewards = false;
   }
      
  }

  void Update(){
    zoom2d();
    // zoom2d may have flipped rightSide this frame, so the arrows are set again.
    showArrow(lastArrowshow);
  }

  /// <summary>
  /// Scales the slot down as the parent rises: zoom is 1 - y/700, kept between 0.4 and 1, so y 350
  /// gives 0.5 and any y from 420 up gives 0.4. The x offset starts at 200 on the side opposite the
  /// parent and moves inward by y/4, stopping at 95; a parent at positive x and y 200 puts the slot
  /// at -150.
  /// </summary>
  void zoom2d(){
    float zoom;
    float fixx;
    float ypos = transform.parent.localPosition.y;
    zoom = 1.0f;
    if( ypos > 0) {
      zoom = 1.0f - ypos/700;

      if(zoom > 1)
        zoom = 1f;

      if (zoom < 0.4)
        zoom = 0.4f;
    }
    gameObject.transform.localScale = new Vector3(zoom, zoom, 1.0f);

    //Calculate fix position in X axis
    fixx = (transform.parent.localPosition.x > 0)
              ? -200
              : 200;
    if( ypos > 0) {
      // fixx was just set to exactly -200 or 200, so these exact comparisons select the branch.
      if(fixx == -200) {
        fixx += (ypos/4);
        if(fixx > -95) {
          fixx = -95;
        }
      }
      
      if(fixx == 200) {
        fixx -= (ypos/4);     
        if(fixx < 95) {
          fixx = 95;
        }
      }
    }

    gameObject.transform.localPosition = new Vector3(fixx, transform.localPosition.y, 0);
    rightSide = fixx < 0;
  }

  void showArrow(bool show) {
    lastArrowshow = show;
    right_arrow.SetActive(rightSide && lastArrowshow);
    left_arrow.SetActive(!rightSide && lastArrowshow);
  }

  /// <summary>
  /// The status must be read before DrawSlot, which switches on it.
  /// </summary>
  void CampaignBattleStatus(){
    //Show tooptip in new hero battle not unlocked
    if(Campaign.isHero(num,Content.Parser)){
      showTooltipCO = StartCoroutine(showTooltip());
    }

    //Get current status from PlayerProfile
    currentStatus = PlayerProfile.Instance.data.campaignBattles[num].status; 
    
    //Draw Layout Slot
    DrawSlot();
    DrawTeam();
    DrawReward(Content.Parser.campaignPVE[num+""].reward);
  }

  void DrawSlot(){

    // Set here too because Update has not run yet when Start draws the slot.
    rightSide = (transform.parent.localPosition.x > 0) ? true : false;

    switch(currentStatus){
      case Status.Locked:
        hidden();
        break;
      case Status.Completed:
        hidden();//initial Completed are hidden
        break;
      case Status.Claim:
        // The coroutine's first step waits for the end of the frame, so the show tween plays after
        // Claim has switched on the right panel.
        StartCoroutine(initTweensShow());
        Claim();
        break;
      case Status.Fight:
        StartCoroutine(initTweensShow());
        Fight();
        break;
    }
  }

  /// <summary>
  /// Re-reads the saved status, which may have changed since Start. Only Locked and Completed are
  /// revealed here; any other status only updates currentStatus.
  /// </summary>
  void ShowSlotWhenClicked(){
     //UPDATE CURRENT STATUS
     currentStatus = PlayerProfile.Instance.data.campaignBattles[num].status; 
    if(Campaign.isHero(num,Content.Parser)){
       tooltip.SetActive(false); 
       StopAllCoroutines();
    }

    switch(currentStatus){
      case Status.Locked:
        playTweensShow();
        Locked();
        break;
      case Status.Completed:
        playTweensShow();
        Completed();
        break;
    }
  }

  /// <summary>
  /// Hides every part directly without a tween and marks the slot Hidden, which is what lets a
  /// click reveal it later.
  /// </summary>
  public void hidden(){
    isHidden = true;
    gridTeam.gameObject.SetActive(false);
    gridRewards.gameObject.SetActive(false);
    foreach(GameObject st in status){
      st.SetActive(false);
    }
    currentStatus = Status.Hidden;
    showArrow(false);
  }

  /// <summary>
  /// Does not touch isHidden; playTweensShow, called just before, has already cleared it.
  /// </summary>
  void Locked(){
    gridTeam.gameObject.SetActive(true);
    gridRewards.gameObject.SetActive(true);
    activateStatus(Status.Locked);
    showArrow(true);
  }

  void Fight(){
    isHidden = false;
    gridTeam.gameObject.SetActive(true);
    gridRewards.gameObject.SetActive(true);
    activateStatus(Status.Fight);
    showArrow(true);
  }

  void Claim(){
    isHidden = false;
    gridTeam.gameObject.SetActive(false);
    gridRewards.gameObject.SetActive(true);
    activateStatus(Status.Claim);
    showArrow(true);
  }

  void Completed(){
    isHidden = false;
    gridTeam.gameObject.SetActive(true);
    gridRewards.gameObject.SetActive(false);
    activateStatus(Status.Completed);
    showArrow(true);
    // For num 2 or less the completed panel swaps its fight button and label for the tutorial
    // child.
    if (num<=2)
    {
      status[3].GetChildByName("buttonFight").gameObject.SetActive(false);
      status[3].GetChildByName("Label").gameObject.SetActive(false);
      status[3].GetChildByName("tutorial").gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Example: a status whose integer value is 1 activates status[1] and deactivates every other
  /// panel.
  /// </summary>
  void activateStatus(Status st){
    for(int i = 0;i < status.Length;i++){
      status[i].SetActive((int)st == i);
    }
  }

  /// <summary>
  /// Each grid child gets the avatar of the unit at the same position, so the content team must
  /// hold at least as many units as the grid has children.
  /// </summary>
  void DrawTeam(){
    List<TeamUnit> slotTeam = Content.Parser.campaignPVE[num+""].team;
    List<Transform> units = gridTeam.GetChildList();
    for(int i = 0; i < units.Count; i++){
      units[i].GetComponent<UI2DSprite>().sprite2D =  slotTeam[i].hero.GetUnitAvatar(Lanes.Avatar.Button);
    }
  }

  /// <summary>
  /// onNum is the button number sent by MapCameraController.OnPress, -1 by default. A Hidden slot
  /// can still be shown while its tooltip is up, so a press elsewhere hides it. Fight and Claim
  /// slots replay a tween only when the press is their own.
  /// </summary>
  void OnMapPressed(int onNum){
    switch(currentStatus){
      case Status.Locked:
        playTweensHide();
        break;
      case Status.Completed:
        playTweensHide();
        break;
      case Status.Hidden:
        if(num != onNum){
          playTweensHide();
        }
        break;
      case Status.Fight:
        if(num == onNum){
          PlayTweens.ResetAndPlay(gameObject,40);
        }
        break;
      case Status.Claim:
        if(num == onNum){
          PlayTweens.ResetAndPlay(gameObject,40);
        }
        break;
    }

  }

  /// <summary>
  /// Fight and Claim slots ignore clicks. Locked and Completed slots hide on any click. A Hidden
  /// slot is revealed only by its own number and hides for every other number.
  /// </summary>
  void modifyStatus(int onNum){
    switch(currentStatus){
      case Status.Locked:
        playTweensHide();
        break;
      case Status.Completed:
        playTweensHide();
        break;
      case Status.Hidden:
        if(num == onNum){ // ON CLICK SHOWING THE SELECTION
          ShowSlotWhenClicked();
        }else{
          playTweensHide();
        }
        break;
      case Status.Fight:
        break;
      case Status.Claim:
        break;
    }
  }

  public void FightButton(){
    // Disabled at once so repeated presses cannot start more than one launch.
    status[1].GetChildByName("buttonFight").GetComponent<UIButton>().isEnabled = false;
    StartCoroutine(InitFight());

  }

  /// <summary>
  /// Builds a battle config from the player's profile, points it at this battle's scene and index,
  /// and launches the fight in a private room after the frame ends.
  /// </summary>
  IEnumerator InitFight() {
    yield return new WaitForEndOfFrame();
    GameManager.NextGameMode = Common.EGameMode.Campaign;

    BattleConfig battleConfig = new [] { PlayerProfile.Instance.data }.CreateConfig(Content.Parser);

    battleConfig.sceneId =  Content.CampaignPVE[num+""].scene;
    battleConfig.campaignBattle = num;

    FightLauncher.LaunchOnRoom(FightLauncher.PrivateRoomName(), string.Empty, battleConfig);
  }

  public void ClaimButton(){
    // The claim is applied to the local profile, sent to the server, then animated, broadcast to
    // listeners and tracked, in that order.
    Campaign.Claim(num+"", PlayerProfile.Instance.data, Content.Parser);
    ClientSession.instance.Send("Campaign.Claim", num+"");
    animRewards(collectable_rewards);
    Messenger<int>.Broadcast(MessengerEventsEnum.CAMPAIGN_REWARD_CLAIMED, num);
    TrackingClient.trackReward(Content.Parser.campaignPVE[num+""].reward, "campaign_reward", num.ToString());
  }

  IEnumerator initTweensShow(){
    //I need call this to intialize active status in first child
    yield return new WaitForEndOfFrame();
    playTweensShow();
  }

  void playTweensShow(){
    isHidden = false;
    PlayTweens.ResetAndPlay(gameObject,38);
  }

  /// <summary>
  /// For hero battles, hiding restarts the random tooltip timer, so a locked hero slot keeps
  /// popping its tooltip while hidden.
  /// </summary>
  void playTweensHide() {
    if (!isHidden) {
      isHidden = true;
      PlayTweens.ResetAndPlay(gameObject, 39);
      if(Campaign.isHero(num,Content.Parser)){

        if( showTooltipCO != null){
          StopCoroutine(showTooltipCO);
        }
        showTooltipCO = StartCoroutine(showTooltip());
      }
    }
  }

  /// <summary>
  /// Builds the reward to show and fills the pool: gems first, then one slot per material, then one
  /// slot per distinct gacha type with the box count. Filling stops when the pool runs out.
  /// Example: gems 50, one material and types A, A, Guaranteed fill four slots as "50", the
  /// material, A "2" and Guaranteed with a blank label.
  /// </summary>
  void DrawReward(Bundle slotreward) {
    // Poner recompensa donde toca
    reward = new Bundle();
    if (slotreward.id == "Nothing"){
      // The id "Nothing" stands for one guaranteed box whose token matches the battle's hero;
      // First throws if no guaranteed box has that token.
      string heroToken = Content.Parser.campaignPVE[num + ""].hero;
      reward.gachas.Add( new Gacha
      {
        guaranteed_id = Lanes.Content.Parser.guaranteedboxes.Values.Where(b => b.token == heroToken).First().id,
        type = "Guaranteed"
      });
    } else { reward = slotreward; }

    List<GameObject> availableRewards = new List<GameObject>(rewardItems.Count());
    foreach (GameObject reward in rewardItems) 
    {
      reward.SetActive(false);
      availableRewards.Add(reward);
    }

    // Gems
    if (reward.gems != 0)
    {
      // A quantity of 1 leaves the amount label blank, as for materials and boxes below.
      availableRewards[0].GetChildByName("amount").GetComponent<UILabel>().text = (reward.gems != 1) ? "" + reward.gems : "";
      availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().atlas = gemAtlas;
      availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_currency";
      availableRewards[0].SetActive(true);
      // Each collectable box is given the map object it flies to: gems, team or altar.
      availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Gems);
      availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName= "icon_currency";
      availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas= gemAtlas;
      collectable_rewards.Add(availableRewards[0]);
      availableRewards.RemoveAt(0);
    }

    // Materials
    if (reward.materials.Count != 0 && availableRewards.Count() != 0)
    {
      for (int i = 0; i < reward.materials.Count; i++)
      {
        availableRewards[0].GetChildByName("amount").GetComponent<UILabel>().text = (reward.materials[i].quantity != 1) ? "" + reward.materials[i].quantity : "";
        availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
        availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Materials[reward.materials[i].id].icon;
        availableRewards[0].SetActive(true);
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Team);
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Materials[reward.materials[i].id].icon;
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = Atlas;
        collectable_rewards.Add(availableRewards[0]);
        availableRewards.RemoveAt(0);
        if(availableRewards.Count() == 0)
          break;
      }
    }
    if (reward.gachas.Count != 0 && availableRewards.Count() != 0)
    {
      // Distinct keeps the order in which each type first appears.
      IEnumerable<string> boxTypes = reward.gachas.Select(x => x.type).Distinct();
      foreach (string oneType in boxTypes)
      {
        int boxCount = reward.gachas.Where(x => x.type == oneType).Count();
        availableRewards[0].GetChildByName("amount").GetComponent<UILabel>().text = (boxCount != 1) ? "" + boxCount : "";
        availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
        availableRewards[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Boxes[oneType].image;
        availableRewards[0].SetActive(true);
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Boxes[oneType].image;
        availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().box_sprite.atlas = Atlas;
        collectable_rewards.Add(availableRewards[0]);

        if (oneType == "Guaranteed")
        {
          // Guaranteed boxes also show the hero's token sprite over the box icon.
          availableRewards[0].GetChildByName("icon").GetChildByName("token").GetComponent<UISprite>().spriteName = Content.Parser.campaignPVE[num + ""].hero +"_token2d" ;
          availableRewards[0].GetChildByName("icon").GetChildByName("token").SetActive(true);
          availableRewards[0].GetChildByName("Collectable_box").GetComponent<GachaBoxCollecting>().setGuaranteedToken(Content.Parser.campaignPVE[num + ""].hero);
        }
        availableRewards.RemoveAt(0);
        if(availableRewards.Count() == 0)
          break;
      }
    }

    // Asks the grid to lay out again now that slots have been turned on or off.
    gridRewards.repositionNow = true;

  }

  /// <summary>
  /// Box i starts after i seconds and the slot is marked done after count × 1.5 seconds; three
  /// rewards reveal at 0, 1 and 2 seconds and finish at 4.5.
  /// </summary>
  private void animRewards(List<GameObject> rewards){
    doingAnimRewards = true;
   for(int i = 0;i < rewards.Count ;i++){
     StartCoroutine(initAnim(i,rewards[i]));
   }
    DynamicPanelsController.Instance.showReceptorReward(reward);
    StartCoroutine(markAsCompleted(rewards.Count*1.5f));
  }

  /// <summary>
  /// Swaps the static icon and amount for the collectable box.
  /// </summary>
  IEnumerator initAnim(float delay,GameObject collectable){
    yield return new WaitForSeconds(delay);
    collectable.GetChildByName("Collectable_box").SetActive(true);
    collectable.GetChildByName("amount").gameObject.SetActive(false);
    collectable.GetChildByName("icon").gameObject.SetActive(false);
  }

  IEnumerator markAsCompleted(float delay){
    yield return new WaitForSeconds(delay);
    DynamicPanelsController.Instance.hideReceptorReward();
    playTweensHide();
    // MapCameraSpring clamps this to its last mission when num + 1 runs past the end.
    MapCameraController.Instance.CenterOnMission(num+1);
    doingAnimRewards = false;
  }

  IEnumerator hideCompleted(){
    yield return new WaitForSeconds(3f);
    hidden();
  }

  /// <summary>
  /// After a random 1 to 10 seconds, shows the tooltip only if the slot is still Hidden and the
  /// battle is still locked for the player, then waits for hideTooltip, whose handle is kept in
  /// showTooltipCO.
  /// </summary>
  IEnumerator showTooltip() {
    yield return new WaitForSeconds(Random.Range(1f,10f));//Random show toolti
    if(currentStatus == Status.Hidden && Campaign.isLocked(PlayerProfile.Instance.data,num)){
      tooltip.SetActive(true);
      showArrow(true);
      playTweensShow();
      yield return showTooltipCO = StartCoroutine(hideTooltip());
    }
  }

  IEnumerator hideTooltip(){

    yield return new WaitForSeconds(3f);//Always show toolti 3 secs
    // Cleared first so playTweensHide does not stop this still-running coroutine before it starts
    // the next tooltip cycle.
    showTooltipCO = null;
    playTweensHide();
  }
}
