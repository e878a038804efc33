/*
 * Badge for one numbered ranking league. It shows the rank number and league flag and builds a row
 * of star children plus a friends-animation child once. It also shows a notification while that
 * rank's reward is unlocked but not yet claimed. The notification refreshes on Initialize and on
 * every gacha box counter broadcast, which the badge listens for only while enabled. Stars are lit
 * by activateStars or activateAll, and a click broadcasts the rank.
 */
using System; 
using System.Collections.Generic;
using Assets.Scripts.Menus.PanelControllers;
using UnityEngine;
using ServiceMessages;

public class BadgeLogic : MonoBehaviour
{
	public UILabel label;
	public UIGrid grid;
	public GameObject badge_star_prefab;

	private int _rank;
	private int maxStars;
	public GameObject friends_grid;
	public GameObject friends_prefab;
	private GameObject friend;
	private List<GameObject> starsList = new List<GameObject>();
	public GameObject myRankSelection;
	public GameObject flag;
	public GameObject notification;
	private PlayerProfile profile;
	private bool _isSelected;
	private bool starsCreated;

	public bool isSelected
	{
		get { return _isSelected; }
		set { _isSelected = value;} 
	}
	void Awake() {
		starsCreated = false;
	}

	void OnEnable()
	{
		Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
	}
	
	public void Initialize(int pos, int stars, PlayerProfile profile)
	{	
		this.profile = profile;
		friends_grid.SetActive (false);
		myRankSelection.SetActive(false);
		// Stars are cleared only before the first build, and later calls keep the existing row, so
		// its size stays as first built even if stars changes.
		if (!starsCreated)
			starsList.Clear ();
		maxStars = stars;
		_rank = pos;
		label.text = pos.ToString ();
		String prefix = "rank_league_icon_0";
		// Example: rank 12 maps to 3, so the sprite becomes rank_league_icon_03.
		flag.GetComponent<UISprite> ().spriteName = prefix + getRankSprite (_rank).ToString ();

		setData ();
		updateNotification ();
	}	

	void OnDisable()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
	}

	private void updateNotification() {
		// _rank is the index into ranking_rewards, so the profile needs a reward entry for every
		// rank that is shown.
		notification.SetActive (profile.data.ranking_rewards [_rank].unlocked && !profile.data.ranking_rewards [_rank].claimed);
	}
	public void addFriend(PublicProfile friendprofile)
	{
		friend.GetComponent<AnimationFriendsController>().addFriend(friendprofile);
	}

	public void showFriends()
	{
		friends_grid.SetActive(friend.GetComponent<AnimationFriendsController>().hasFriends());
		friend.GetComponent<AnimationFriendsController>().showFriends();
	}

	public int rank()
	{
		return _rank;
	}
	
	public void setAsMyRank()
	{
		myRankSelection.SetActive(true);
		label.color = new Color(1, 1, 1, 1);
	}

	public void activateAll() {
		foreach (GameObject star in starsList)
			star.GetChildByName ("won").gameObject.SetActive (true);
	}

	public void activateStars(int nstars) {
		// Asking for more stars than exist lights none; a count up to the list size lights the
		// first nstars.
		if (nstars > starsList.Count)
			return;
		for (int i = 0; i < nstars; i++)
		{
			starsList[i].GetChildByName("won").gameObject.SetActive(true);
		}
	}
	
	public void setSelected()
	{
		isSelected = true;
	}

	public void setUnselected()
	{		
		isSelected = false;
	}

	public void reset()
	{
		PlayTweens.ResetTweens (flag, (int)PlayTweens.ePlayOrder.BADGE_RESET);
		PlayTweens.ResetTweens (flag, (int)PlayTweens.ePlayOrder.FLAG_RESET);
		flag.transform.localPosition = new Vector3(0,0,0);
		flag.transform.localScale = new Vector3(1,1,1);
	}

	void OnClick()
	{
		Messenger<int>.Broadcast(MessengerEventsEnum.CENTER_BADGE_RANKING, rank());
	}

	/// <summary>
	/// Mapping: above 20 gives 1, 16–20 gives 2, 11–15 gives 3, 6–10 gives 4, 1–5 gives 5, and zero
	/// or negative gives 6.
	/// </summary>
	private int getRankSprite(int value) {
		if (value > 20)
			return 1;
		if (value > 15 && value <= 20)
			return 2;
		if (value > 10 && value <= 15)
			return 3;
		if (value > 5 && value <= 10)
			return 4;
		if (value > 0 && value <= 5)
			return 5;
		return 6;
	}
	
	private void setData()
	{
		// This runs once per badge: the stars and the friends child are created on the first
		// Initialize and reused afterwards.
		if(starsCreated)
			return;
		for (int i = 0; i < maxStars; i++)
		{
			GameObject child = NGUITools.AddChild(grid.gameObject, badge_star_prefab);
			starsList.Add(child);
		}
		friend = NGUITools.AddChild(friends_grid, friends_prefab);
		starsCreated = true;
	}
}
