/*
 * Runs one league-rank badge in the ranking scroll list. The owning panel first calls Initialize
 * to set the rank, the label and the league flag. It then calls SetStars once to build the star
 * children and the friends widget. After that, activateStars or activateAll light stars, and
 * addFriend and showFriends fill the friends widget. Clicking the badge broadcasts its rank so the
 * panel can center it. While the object is enabled, the reward notification follows the profile's
 * ranking_rewards entry for this rank.
 */
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class LeagueRankLogic : MonoBehaviour {

	public UILabel label;
	public UIGrid grid;

	/// <summary>
	/// Template for each star child; each instance must contain a child named "won", which is
	/// switched on to light the star.
	/// </summary>
	public GameObject badge_star_prefab;

	public GameObject friends_grid;
	public GameObject friends_prefab;
	/// <summary>
	/// Created in SetStars. addFriend and showFriends use it, so they must only run after SetStars.
	/// </summary>
	private GameObject friend;

	public GameObject myRankSelection;

	public GameObject flag;

	public GameObject notification;

	private PlayerProfile profile;

	private List<GameObject> starsList = new List<GameObject>();
	private bool _isSelected = false;
	/// <summary>
	/// Keeps SetStars from adding a second set of stars and friends widgets if the panel calls it
	/// again.
	/// </summary>
	private bool starsCreated = false;

	private bool isElite;

	public int rank
	{  
		get{ return _rank; }
		set{ _rank = value; }
	}

	public bool isSelected
	{  
		get{ return _isSelected; }
		set{ _isSelected = value; }
	}

	private int _rank;

	void Awake(){
		starsCreated = false;
	}

	void OnEnable(){
		// Paired with the RemoveListener in OnDisable, so only enabled badges react to
		// reward-counter updates.
		Messenger.AddListener (MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
	}

	/// <summary>
	/// Rank 0 is the elite badge, which shows no numeral. Every other rank shows its Roman numeral,
	/// and the flag sprite is chosen from the league number that Model.Rank derives from the rank.
	/// </summary>
	public void Initialize(int rank, PlayerProfile profile){

		Debug.Log ("init rank:" + rank);

		isElite = (rank == 0);

		this.profile = profile;

		friends_grid.SetActive (false);
		myRankSelection.SetActive (false);

		// Clearing only forgets the references; any star objects already under the grid stay in
		// the scene.
		starsList.Clear ();

		this.rank = rank;

		label.text = isElite ? string.Empty : Model.Rank.ConvertRankToRomanNumbers (rank);

		string str = "rank_league_icon_";
		flag.GetComponent<UISprite> ().spriteName = str + Model.Rank.GetNumLeague (this.rank).ToString ();

		updateNotification ();
	}

	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
	}

	void updateNotification(){
		// Uses the profile and _rank stored by Initialize. The notification shows only while this
		// rank's reward is unlocked but not yet claimed.
		notification.SetActive (profile.data.ranking_rewards[_rank].unlocked && !profile.data.ranking_rewards[_rank].claimed);
	}

	public void addFriend(PublicProfile friendprofile){
		friend.GetComponent<AnimationFriendsController> ().addFriend (friendprofile);
	}

	public void showFriends(){
		friends_grid.SetActive (friend.GetComponent<AnimationFriendsController> ().hasFriends ());
		friend.GetComponent<AnimationFriendsController> ().showFriends ();
	}

	public void setAsMyRank(){
		myRankSelection.SetActive (true);
		label.color = new Color (1, 1, 1, 1);
	}

	public void activateAll(){
		foreach(GameObject star in starsList){
			star.GetChildByName("won").gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// If nstars is more than the stars built, nothing is lit at all rather than a capped number;
	/// with 3 stars, a request for 5 lights none.
	/// </summary>
	public void activateStars(int nstars){
		if (nstars > starsList.Count)
			return;

		for(int i = 0; i < nstars; i++){
			starsList [i].GetChildByName("won").gameObject.SetActive(true);
		}
	}

	public void setSelected(){
		isSelected = true;
	}

	public void setUnselected(){
		isSelected = false;
	}


	public void reset(){

		// Clears both the hover tweens and puts the flag back at its rest position and scale.
		PlayTweens.ResetTweens(flag, PlayTweens.TweenType.RANK_BADGE_OVER);
		PlayTweens.ResetTweens(flag, PlayTweens.TweenType.RANK_BADGE_OVER_REVERSE);
		flag.transform.localPosition = new Vector3 (0, 0, 0);
		flag.transform.localScale = new Vector3 (1, 1, 1);
	}

	void OnClick()
	{
		// The panels listen for this event in centerBadge and scroll this rank to the middle.
		Messenger<int>.Broadcast(MessengerEventsEnum.CENTER_BADGE_RANKING, rank);
	}

	public void SetStars(int maxStars)
	{
		if (starsCreated)
			return;

		for (int i = 0; i < maxStars; i++) {
			// One star child per star that the rank needs; the grid lays them out when
			// repositionNow is handled.
			GameObject new_child = NGUITools.AddChild (grid.gameObject, badge_star_prefab);
			starsList.Add(new_child);
		}

		friend = NGUITools.AddChild (friends_grid, friends_prefab);
		grid.repositionNow = true;

		starsCreated = true;
	}
}
