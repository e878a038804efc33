/*
 * Builds and drives the PVE campaign map. Init spreads the creation of one hidden widget per PVE
 * mission over several frames. OnEnable shows the shared MapCameraController and broadcasts
 * CAMPAIGN_MAP_ENABLED. It then either plays a slow scripted scroll across the whole map for
 * players with at most one finished battle, or centres on the current mission. Input from the
 * map's own widgets is forwarded here and passed on to the camera controller.
 * CampaignMissionMarker later fetches each widget through GetMissionObject, which only works once
 * isInitialized is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using InGame.Utils;
using Model;
using ServiceMessages;
using UnityEngine;

public class CampaignContainerPVE : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so markers, dots and other map objects can reach the active container without a
	/// reference.
	/// </summary>
	public static CampaignContainerPVE Instance { get; private set; }

	/// <summary>
	/// One hidden root per PVE mission, indexed by mission number; filled only by CreateSlot, in
	/// order.
	/// </summary>
	readonly List<GameObject> widgets = new List<GameObject>();

	public Transform widgetsParent;

	public GameObject dot;

    public GameObject botInfo;

	public GameObject prefabMapCameraController;

	public GameObject headerInfo;
	bool headerInfoTweenPlayed = false;

	public float firstScrollTime = 7.5f;
	public AnimationCurve firstScrollCurve = AnimationCurve.Linear(0, 0, 1, 1);
		
	/// <summary>
	/// Progress of the first-look scroll, running from 1 down to 0; mapFirstLook feeds it through
	/// firstScrollCurve.
	/// </summary>
	private float initMapScroll = 1.0f;

	private bool isInitialized = false;
    /// <summary>
    /// initStart means frame-spread creation has begun; isInitialized means it has finished.
    /// </summary>
    private bool initStart = false;
	private bool scrollThroughAllTheMap = false;

	/// <summary>
	/// Integer arithmetic gives 1000*1/30 = 33, so the per-frame time budget passed to
	/// CreateOverManyFrames is 33 ms.
	/// </summary>
	static readonly TimeSpan ELAPSED_THRESHOLD = TimeSpan.FromMilliseconds(1000 * 1 / 30);
	
	void Awake()
	{
		Instance = this;
		
		// Creates the camera controller from the prefab only when none exists yet, then keeps it
		// hidden until the map is enabled.
		if (MapCameraController.Instance == null && prefabMapCameraController != null)
		{
			Instantiate(prefabMapCameraController);
		}

		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.gameObject.SetActive(false);
		}
	}
	void OnEnable()
	{		
		Init();
		
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.gameObject.SetActive(true);

			var campaignProgress = PlayerProfile.Instance.data.campaignBattles;
			// Counts battles that are Completed or Claim; with 0 or 1 such battles the player gets
			// the full-map fly-over instead of a jump to the current mission.
			if(campaignProgress.Count((ServiceMessages.CampaignBattle b) => b.status == Model.Campaign.Status.Completed || b.status == Model.Campaign.Status.Claim) <= 1) 
			{
				scrollThroughAllTheMap = true;
				MapCameraController.Instance.initialScroll = 1.0f;
				headerInfo.SetActive(false);
				StartCoroutine(mapFirstLook());
			} else 
			{
				centerOnCurrentMission();
			}
		}

		Messenger.Broadcast(MessengerEventsEnum.CAMPAIGN_MAP_ENABLED);

		PlayTweens.ResetTweens(headerInfo, 0);
		headerInfoTweenPlayed = false;
	}
	
	void OnDisable()
	{
		// If creation started but did not finish, clear the flag so the next Init starts creating
		// the remaining slots again.
		if (!isInitialized)
		{
			initStart = false;
		}
		
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.gameObject.SetActive(false);
		}
		
		Messenger.Broadcast(MessengerEventsEnum.CAMPAIGN_MAP_DISABLED);
	}

	public void OnScroll(float delta)
	{
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.OnScroll(delta);		
		}
	}
	
	public void OnClick()
	{
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.OnClick();
		}
	}
	
	public void OnPress(bool isDown)
	{
		OnPress(isDown, -1);
	}
	
	public void OnPress(bool isDown, int pressedButton)
	{	
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.OnPress(isDown, pressedButton);
		}
		// A press during the fly-over sets initMapScroll to 0, so mapFirstLook's loop ends on its
		// next check and shows the header; the camera jumps to the current mission right away.
		if (scrollThroughAllTheMap)
		{
			initMapScroll = 0.0f;
			centerOnCurrentMission();		
			StopCoroutine(mapFirstLook());
		}
	}

	void centerOnCurrentMission() {		
		// jump to final to avoid camera acceleartion
		MapCameraController.Instance.CenterOnMission(Model.Campaign.getCurrentMission(PlayerProfile.Instance.data)+10, true);
		MapCameraController.Instance.CenterOnMission(Model.Campaign.getCurrentMission(PlayerProfile.Instance.data));
	}
	
	public void OnDrag(Vector2 delta)
	{
		if (MapCameraController.Instance != null)
		{
			MapCameraController.Instance.OnDrag(delta);
		}
		hideHeaderInfo();
	}	
	
	public void Init()
	{
		if (initStart) return;
		
		StartCoroutine(CreateOverManyFrames());
	}
	
	/// <summary>
	/// Returns null instead of an enumerator when creation has already started, so callers must
	/// handle a null result.
	/// </summary>
	public IEnumerator InitInactive()
	{
		if (initStart) return null;
		
		return CreateOverManyFrames();
	}
	
	/// <summary>
	/// The index lambda yields only the indices not yet built (from widgets.Count up to the PVE
	/// mission count), and the i == widgets.Count guard creates each slot strictly in sequence, so
	/// that widgets[i] is always mission i.
	/// </summary>
	IEnumerator CreateOverManyFrames()
	{
		return UnityUtils.CreateOverManyFrames(
			delegate{
                initStart = true;
			},
			() => Enumerable.Range(widgets.Count, Content.CampaignPVE.Count - widgets.Count),
			i => { if (i == widgets.Count) CreateSlot(i); },
			delegate(int n)
			{
			},
			delegate(int n)
			{
				isInitialized = true;
			},
			ELAPSED_THRESHOLD
		);
	}
	
	void CreateSlot(int i)
	{
		// Each slot root gets a dot and a bot-info child, both stamped with the mission index, and
		// starts inactive until a marker activates it.
		var go = UnityUtils.CreateEmptyChild(widgetsParent.gameObject, "PVEmission" + i);
		
		GameObject cd = NGUITools.AddChild(go.gameObject, dot);
		cd.GetComponent<CampaignSlotDot>().num = i;

		GameObject cs = NGUITools.AddChild(go.gameObject, botInfo);
		cs.GetComponent<CampaignSlotTeam>().num = i;

		
		go.SetActive(false);
		
		widgets.Add(go);

	}
	
	internal GameObject GetMissionObject(int i)
	{
		// Returns null until every slot has been created, or for an index outside the list.
		if (isInitialized && i >= 0 && i < widgets.Count)
		{
			return widgets[i];
		}
		
		return null;
	}

	/// <summary>
	/// Plays the header's hide tween once per enable; OnEnable clears the flag.
	/// </summary>
	void hideHeaderInfo() {

		if (!headerInfoTweenPlayed) 
		{
			headerInfoTweenPlayed = true;
			PlayTweens.ResetAndPlay(headerInfo, 0);
		}

	}
		
	/// <summary>
	/// With firstScrollTime 7.5, each frame subtracts deltaTime/7.5, so the scroll goes from 1 to 0
	/// in about 7.5 seconds, each step shaped by firstScrollCurve.
	/// </summary>
	IEnumerator mapFirstLook() {
	
		// wait until the map is created
		while (!isInitialized)
		{
			yield return null;
		}

		while (initMapScroll>0) 
		{		
			MapCameraController.Instance.SetScrollAmount(firstScrollCurve.Evaluate(initMapScroll));
			yield return null;
			initMapScroll -= Time.deltaTime/firstScrollTime;
		}

		// Clamps the slight undershoot from the last subtraction, then restores the header and
		// ends fly-over mode, so later presses no longer recentre.
		initMapScroll = 0f;
		headerInfo.SetActive(true);
		PlayTweens.ResetAndPlay(headerInfo, 1);
		scrollThroughAllTheMap = false;
		
	}

}
