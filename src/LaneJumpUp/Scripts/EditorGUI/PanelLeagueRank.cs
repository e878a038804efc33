/*
 * Builds the league ranking scroll list: one LeagueRankLogic badge for every rank, from the
 * highest number down to 0, so the list index is RankStars.Count - 1 - rank. Enabling waits for
 * the profile, builds the badges once, centers the player's rank and starts InitStars. InitStars
 * creates the stars after a one-second delay the first time, then lights them and places friends.
 * Friends are placed only after the stars exist, because each badge's friends widget is created
 * with its stars. Scroll callbacks and the checkSelected loop work the same way as in the friends
 * panel, with the running loop tracked through checkSelectedRoutine.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class PanelLeagueRank : MonoBehaviour  {

	public GameObject grid;
	public GameObject scrollView;

	public GameObject badge_prefab;

	public GameObject rank_selected;
	public GameObject rewards;

	private int currentRank, nbadges = 25;
	private UICenterOnChild centerOnchild;

	private bool isEnabled;

	private bool badgesCreated;
	/// <summary>
	/// Becomes true only when SetStars has finished; onFriendsRefresh waits on it, because badges
	/// get their friends widget there.
	/// </summary>
	private bool starsCreated;

	private List<GameObject> badges = new List<GameObject>();

	/// <summary>
	/// Holds the latest checkSelected run, so scrollStart can stop that exact coroutine.
	/// </summary>
	private Coroutine checkSelectedRoutine;

	void Awake(){
		badgesCreated = false;
		starsCreated = false;
	}

	void OnDisable()
	{
		if (isEnabled) {
			isEnabled = false;
			Messenger<int>.RemoveListener (MessengerEventsEnum.CENTER_BADGE_RANKING, centerBadge);
			Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, onFriendsRefresh);
		}
	}

	void OnEnable()
	{
		StartCoroutine (Enable ());
	}

	IEnumerator Enable()
	{
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
		{
			yield return null;
		}

		centerOnchild = grid.GetComponent<UICenterOnChild> ();

		scrollView.GetComponent<UIScrollView>().onStoppedMoving = scrollStopped;
		scrollView.GetComponent<UIScrollView> ().onDragStarted = scrollStart;
		if (!badgesCreated) {
			nbadges = (Lanes.Content.RankStars.Count - 1);
			// Includes rank 0, so with 26 rewards badges[0] is rank 25 and badges[25] is rank 0.
			for (int i = PlayerProfile.Instance.data.ranking_rewards.Count - 1; i >= 0; i--) {
				addBadge (badge_prefab, i);
			}

			badgesCreated = true;
		}
		grid.GetComponent<UIGrid> ().sorting = UIGrid.Sorting.None;
		grid.GetComponent<UIGrid> ().repositionNow = true;

		if (centerOnchild) {
			centerOnchild.springStrength = 10f;
		}

		// Player rank to list index: with nbadges 25, rank 0 gives index 25, the last badge.
		currentRank = (nbadges - PlayerProfile.Instance.data.pub.rank);

		// Runs before the listeners are registered below, so a friends refresh on the first enable
		// is handled by SetStars.
		InitStars ();

		StartCoroutine (SetInitialPosition (nbadges - PlayerProfile.Instance.data.pub.rank));

		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, onFriendsRefresh);
		Messenger<int>.AddListener (MessengerEventsEnum.CENTER_BADGE_RANKING, centerBadge);
		isEnabled = true;

	}

	private void addBadge(GameObject prefab, int rank){
		GameObject new_child = NGUITools.AddChild (grid.gameObject, prefab);
		new_child.GetComponent<LeagueRankLogic> ().Initialize (rank, PlayerProfile.Instance);
		new_child.name = "Badge"+rank;
		badges.Add(new_child);
	}

	private void InitStars()
	{
		if (!starsCreated)
			StartCoroutine (SetStars());
		else {
			// Later enables already have stars, so they light them and place friends right away.
			ShowStars (PlayerProfile.Instance.data.stars);
			onFriendsRefresh ();
		}
	}

	IEnumerator SetStars()
	{
		// Stars are built one second after the first enable, from the grid's child list rather
		// than from badges.
		yield return new WaitForSeconds (1f);
		List<Transform> ranks = grid.GetComponent<UIGrid> ().GetChildList ();

		foreach (Transform rank in ranks)
		{
			// The star count is looked up by the badge's rank written as a string.
			int n = Lanes.Content.RankStars[rank.GetComponent<LeagueRankLogic>().rank.ToString()].stars;
			rank.GetComponent<LeagueRankLogic>().SetStars(n);
		}

		starsCreated = true;

		ShowStars (PlayerProfile.Instance.data.stars);
		onFriendsRefresh ();
	}

	private void ShowStars(int nStars)
	{
		foreach(GameObject badge in badges){
			// Badges whose rank number is greater than the player's are filled completely. The
			// player's own badge lights only nStars.
			if (badge.GetComponent<LeagueRankLogic> ().rank > PlayerProfile.Instance.data.pub.rank) {
				badge.GetComponent<LeagueRankLogic> ().activateAll ();
			}

			if (badge.GetComponent<LeagueRankLogic> ().rank == PlayerProfile.Instance.data.pub.rank) {
				badge.GetComponent<LeagueRankLogic> ().activateStars (nStars);
			}
		}	
	}

	IEnumerator SetInitialPosition(int rank)
	{
		// Waits briefly before centering so the grid's requested reposition has been applied.
		yield return new WaitForSeconds (0.1f);
		centerOnchild.onFinished = scrollStopped;
		centerOnchild.CenterOn(getBadge(rank).transform);
		GameObject badge = getBadge (rank);
		badge.GetComponent<LeagueRankLogic> ().setAsMyRank ();
	}

	IEnumerator checkSelected()
	{
		// Every 0.4 s, resets selected badges other than the centered one, then schedules itself
		// again and stores the new handle.
		yield return new WaitForSeconds (0.4f);
		int current = getCenteredBadged ();

		foreach (GameObject badge in badges) {
			if (badge.GetComponent<LeagueRankLogic> ().rank == current) {
				continue;
			}
			if (badge.GetComponent<LeagueRankLogic> ().isSelected) {
				badge.GetComponent<LeagueRankLogic> ().reset ();
			}
		}
		checkSelectedRoutine = StartCoroutine (checkSelected ());
	}

	void centerBadge(int rank)
	{	
		if (getCenteredBadged () == rank)
			return;

		scrollStart ();

		// Rank to index: with 26 entries, rank 3 gives index 22.
		int i = (Lanes.Content.RankStars.Count - rank - 1);
		centerOnchild.CenterOn(getBadge(i).transform);
	}

	void scrollStopped()
	{	
		currentRank = getCenteredBadged ();

		rewards.GetComponent<RankingReward> ().show (currentRank, PlayerProfile.Instance);

		PlayTweens.ResetAndPlay (rewards, PlayTweens.TweenType.RANK_REWARDS);
		PlayTweens.ResetAndPlay (rank_selected, PlayTweens.TweenType.RANK_BADGE_OVER);

		// nbadges - currentRank gives the same index as RankStars.Count - 1 - rank.
		PlayTweens.ResetAndPlay (getBadge (nbadges - currentRank), PlayTweens.TweenType.RANK_BADGE_OVER);
	}

	void scrollStart()
	{
		if (checkSelectedRoutine != null)
			StopCoroutine (checkSelectedRoutine);
		checkSelectedRoutine = StartCoroutine (checkSelected ());
		PlayTweens.ResetAndPlayReverse (rewards, PlayTweens.TweenType.RANK_REWARDS);
		PlayTweens.ResetAndPlayReverse (rank_selected, PlayTweens.TweenType.RANK_BADGE_OVER);

		// Uses currentRank from the last stop, so the badge that was centered before this scroll
		// gets the reverse highlight.
		PlayTweens.ResetAndPlay (getBadge (nbadges - currentRank), PlayTweens.TweenType.RANK_BADGE_OVER_REVERSE);
	}

	private int getCenteredBadged()
	{
		return centerOnchild.centeredObject.GetComponent<LeagueRankLogic>().rank;
	}

	void onFriendsRefresh()
	{
		// Friends are only placed after SetStars has created each badge's friends widget.
		if (starsCreated && FriendsManager.Instance.FriendsLoaded) {
			
			List<PublicProfile> friends = FriendsManager.Instance.Friends;
			foreach (PublicProfile friend in friends) {
				setPlayerInRank(friend.rank, friend);
			}
			foreach (GameObject badge in badges) {
				badge.GetComponent<LeagueRankLogic> ().showFriends ();
			}
		}
	}

	private void setPlayerInRank(int rank, PublicProfile player){
		//Rank 1 is in the position rank+1 = length-rank
		getBadge (Lanes.Content.RankStars.Count - rank - 1).GetComponent<LeagueRankLogic> ().addFriend (player);
	}

	private GameObject getBadge(int rank){
		return badges [rank];
	}


}
