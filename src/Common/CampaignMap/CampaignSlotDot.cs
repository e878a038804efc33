/*
 * Shows one mission's state on the campaign map. At the end of the frame it is enabled, it reads
 * the battle status for mission num. It then shows either the reward-hero avatar or the status
 * button whose index equals the status value. It scales itself with its parent's height every
 * frame and forwards drag, press and scroll to CampaignContainerPVE. It marks a mission Completed
 * in the profile when a reward-claimed event names it.
 */
using Model;
using ServiceMessages;
using UnityEngine;
using System.Collections;

public class CampaignSlotDot : MonoBehaviour {
	
	public GameObject[] buttons;

    private Model.Campaign.Status currentStatus;

    public GameObject hero;
    public UISprite avatar;
    public UIAtlas colorAtlas;
    public UIAtlas blackWhiteAtlas;
    public GameObject locker;
	
	public int num {get; set;}

	
	void OnEnable () {
		StartCoroutine (CampaignBattleStatus ());
		Messenger<int>.AddListener(MessengerEventsEnum.CAMPAIGN_REWARD_CLAIMED, RewardClaimed);
	}
	
	void OnDisable () {
		Messenger<int>.RemoveListener(MessengerEventsEnum.CAMPAIGN_REWARD_CLAIMED, RewardClaimed);
	}

	void Update()
	{
		zoom2d();
	}

	/// <summary>
	/// Shrinks dots higher on the map: ypos 350 gives 1 - 350/700 = 0.5, ypos of 420 or more clamps
	/// to 0.4, and ypos 0 or below keeps 1.
	/// </summary>
	void zoom2d()
	{
		float ypos = transform.parent.localPosition.y;
		float zoom = 1f;
		if (ypos > 0) 
		{
			zoom = 1f-(ypos/700);
			if (zoom > 1f) {
				zoom = 1f;
			}
			if (zoom < 0.4f) {
				zoom = 0.4f;
			}
		}
		
		this.gameObject.transform.localScale = new Vector3 (zoom, zoom, 1f);
	}


	IEnumerator CampaignBattleStatus() { 
		// Waits to the end of the frame before reading the status, so num has been assigned by the
		// code that created this dot.
		yield return new WaitForEndOfFrame ();
		currentStatus = PlayerProfile.Instance.data.campaignBattles [num].status;
		if(!checkRewardHero(currentStatus))
			activateStatus (currentStatus);

	}

	public void Click(){
	
		Messenger<int>.Broadcast(MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, this.num);
	}
	
	void OnDrag(Vector2 delta)  
	{
		if (CampaignContainerPVE.Instance != null)
		{
			CampaignContainerPVE.Instance.OnDrag(delta);
		}
	}
	
	void OnPress(bool isDown)
	{
		if (CampaignContainerPVE.Instance != null)
		{
			// Passes num as the pressed button, so CampaignContainerPVE knows which mission was
			// touched.
			CampaignContainerPVE.Instance.OnPress(isDown, this.num);
		}
	}
	
	void OnScroll(float delta)  			
	{
		if (CampaignContainerPVE.Instance != null)
		{
			CampaignContainerPVE.Instance.OnScroll(delta);
		}
	}

    private void activateStatus(Model.Campaign.Status st)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Exactly one button is active: the one whose array index equals the status enum's
            // integer value.
            if ((int)st == i) buttons[i].SetActive(true);
            else buttons[i].SetActive(false);
        }
    }

    /// <summary>
    /// Completed missions never show the hero. Otherwise, if the mission has a hero, it shows the
    /// hero's "_token2d" sprite, in black and white for status value 0, with the locker shown only
    /// when Locked. Returns true when the hero is shown, so the status buttons are left untouched.
    /// </summary>
    private bool checkRewardHero (Model.Campaign.Status st){
        if (st == Model.Campaign.Status.Completed) return false;
        if (!string.IsNullOrEmpty(Lanes.Content.Parser.campaignPVE[num.ToString()].hero))
        {           
            avatar.atlas = ( (int) st == 0 ) ? blackWhiteAtlas : colorAtlas;
            avatar.spriteName = Lanes.Content.Parser.campaignPVE[num.ToString()].hero + "_token2d";
            hero.SetActive(true);
            locker.SetActive(st == Model.Campaign.Status.Locked);
            return true;
        }
        else return false;


    }

	private void RewardClaimed(int num) {
		if (this.num == num) {
			// Writes Completed into the profile's local battle list for the matching mission only.
			PlayerProfile.Instance.data.campaignBattles [num].status = Model.Campaign.Status.Completed;
			currentStatus = PlayerProfile.Instance.data.campaignBattles [num].status;
		}
	}

    		
}
