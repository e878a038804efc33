/*
 * Builds the friends ranking scroll list: one BadgeLogic badge for each rank from the highest
 * number down to 1, with the elite badge for rank 0 added last. A rank maps to a list index as
 * RankStars.Count - 1 - rank, and index badges.Count returns the elite badge. When the panel is
 * enabled, it waits for the player profile, builds the badges once, lights stars, centers the
 * player's own rank and places friends on their rank badges. Scroll start and stop callbacks play
 * the reward and highlight tweens, and checkSelected polls to reset highlighted badges that are no
 * longer centered.
 */
using System.Collections;
using System;
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class PanelFriendsRanking : MonoBehaviour  {

	public GameObject grid;
	public GameObject scrollView;

	public GameObject badge_prefab;
	public GameObject badge_elite_prefab;

	public GameObject rank_selected;
	public GameObject rewards;

	private int currentRank;
	private int nStars;
	private UICenterOnChild centerOnchild;

	private GameObject _badgeElite;

	private List<GameObject> badges = new List<GameObject>();
	/// <summary>
	/// Replaced on the first build by RankStars.Count - 1, which is the list index of rank 0 (the
	/// elite badge).
	/// </summary>
	private int nbadges = 25;

	/// <summary>
	/// Marks that the listeners were added, so OnDisable removes them only after Enable has got
	/// that far.
	/// </summary>
	private bool isEnabled;

	private bool badgesCreated;

	void Awake(){
		badgesCreated = false;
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
		// Enable may have to wait for the profile, so it runs as a coroutine and OnEnable returns
		// at once.
		StartCoroutine (Enable ());
	}

	IEnumerator Enable()
	{
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
		{
			yield return null;
		}

		centerOnchild = grid.GetComponent<UICenterOnChild> ();

		// The callbacks are assigned, not added, so enabling the panel again replaces them rather
		// than stacking them.
		scrollView.GetComponent<UIScrollView>().onStoppedMoving = scrollStopped;
		scrollView.GetComponent<UIScrollView> ().onDragStarted = scrollStart;

		if (!badgesCreated) {
			nbadges = (Lanes.Content.RankStars.Count - 1);
			// The list runs from the highest rank down to 1. If there are 26 rewards, badges[0] is
			// rank 25 and badges[24] is rank 1. Rank 0 is left to the elite prefab below, so the
			// elite badge sits at index badges.Count.
			for (int i = PlayerProfile.Instance.data.ranking_rewards.Count - 1; i > 0; i--) {
				addBadge (badge_prefab, i);
			}

			_badgeElite	= NGUITools.AddChild (grid.gameObject, badge_elite_prefab);
			_badgeElite.GetComponent<BadgeEliteLogic>().Initialize(0);
			badgesCreated = true;
		}
		// With sorting off, the grid keeps the order in which children were added, which the index
		// mapping relies on.
		grid.GetComponent<UIGrid> ().sorting = UIGrid.Sorting.None;
		grid.GetComponent<UIGrid> ().repositionNow = true;

		if (centerOnchild) {
			centerOnchild.springStrength = 10f;
		}

		// Converts the player's rank to a list index: with nbadges 25, rank 3 gives 22.
		currentRank = (nbadges - PlayerProfile.Instance.data.pub.rank);
		nStars = PlayerProfile.Instance.data.stars;

		validateBadges ();

		StartCoroutine (SetInitialPosition (nbadges - PlayerProfile.Instance.data.pub.rank));

		onFriendsRefresh ();
		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, onFriendsRefresh);
		Messenger<int>.AddListener (MessengerEventsEnum.CENTER_BADGE_RANKING, centerBadge);
		isEnabled = true;

	}

	private void addBadge(GameObject prefab, int pos){

		// The star count comes from content data keyed by the rank written as a string.
		int nstars = Lanes.Content.RankStars [pos.ToString ()].stars;

		GameObject new_child = NGUITools.AddChild (grid.gameObject, prefab);

		new_child.GetComponent<BadgeLogic> ().Initialize (pos, nstars, PlayerProfile.Instance);
		new_child.name = "Badge"+pos;
		badges.Add(new_child);
	}

	private void validateBadges(){
		foreach(GameObject badge in badges){

			// Badges whose rank number is greater than the player's are filled completely. The
			// player's own badge lights only the stars earned so far.
			if (badge.GetComponent<BadgeLogic> ().rank () > PlayerProfile.Instance.data.pub.rank) {
				badge.GetComponent<BadgeLogic> ().activateAll ();
			}

			if (badge.GetComponent<BadgeLogic> ().rank () == PlayerProfile.Instance.data.pub.rank) {
				badge.GetComponent<BadgeLogic> ().activateStars (nStars);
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

		// The elite badge carries a different component, so the call goes through whichever one
		// the badge has.
		if (badge == _badgeElite) {
			badge.GetComponent<BadgeEliteLogic> ().setAsMyRank ();
		} else {
			badge.GetComponent<BadgeLogic> ().setAsMyRank ();
		}
	}

	IEnumerator checkSelected()
	{
		// Restarts itself by name every 0.4 s until scrollStart stops it. Each pass resets every
		// selected badge except the one now centered.
		yield return new WaitForSeconds (0.4f);
		int current = getCenteredBadged ();

		foreach (GameObject badge in badges) {
			if (badge.GetComponent<BadgeLogic> ().rank () == current) {
				continue;
			}
			if (badge.GetComponent<BadgeLogic> ().isSelected) {
				badge.GetComponent<BadgeLogic> ().reset ();
			}
		}
		StartCoroutine ("checkSelected");
	}

	void centerBadge(int rank)
	{	
		if (getCenteredBadged () == rank)
			return;

		scrollStart ();

		// Same rank-to-index mapping: with 26 entries, rank 3 gives index 22.
		int i = (Lanes.Content.RankStars.Count - rank - 1);
		centerOnchild.CenterOn(getBadge(i).transform);
	}

	void scrollStopped()
	{	
		// Shows the rewards for the badge that is now centered and plays the highlight on it.
		currentRank = getCenteredBadged ();

		rewards.GetComponent<RankingReward> ().show (currentRank, PlayerProfile.Instance);

		PlayTweens.ResetAndPlay (rewards, PlayTweens.TweenType.RANK_REWARDS);
		PlayTweens.ResetAndPlay (rank_selected, PlayTweens.TweenType.RANK_BADGE_OVER);

		PlayTweens.ResetAndPlay (getBadge (nbadges - currentRank), PlayTweens.TweenType.RANK_BADGE_OVER);
	}

	void scrollStart()
	{
		// Stopping by name before starting keeps a single polling loop running.
		StopCoroutine ("checkSelected");
		StartCoroutine ("checkSelected");
		PlayTweens.ResetAndPlayReverse (rewards, PlayTweens.TweenType.RANK_REWARDS);
		PlayTweens.ResetAndPlayReverse (rank_selected, PlayTweens.TweenType.RANK_BADGE_OVER);

		// Reverses the highlight on the badge that was centered when scrolling last stopped.
		PlayTweens.ResetAndPlay (getBadge (nbadges - currentRank), PlayTweens.TweenType.RANK_BADGE_OVER_REVERSE);
	}

	private int getCenteredBadged()
	{
		// Only the elite badge lacks BadgeLogic, so a missing component means rank 0.
		if (centerOnchild.centeredObject.GetComponent<BadgeLogic>() == null) {
			return centerOnchild.centeredObject.GetComponent<BadgeEliteLogic>().rank();
		}
		return centerOnchild.centeredObject.GetComponent<BadgeLogic>().rank();
	}

	void onFriendsRefresh()
	{

		if (FriendsManager.Instance.FriendsLoaded) {
			
			List<PublicProfile> friends = FriendsManager.Instance.Friends;
			foreach (PublicProfile friend in friends) {
				setPlayerInRank(friend.rank, friend);
			}

			foreach(GameObject badge in badges){
				badge.GetComponent<BadgeLogic> ().showFriends ();
			}

			_badgeElite.GetComponent<BadgeEliteLogic> ().showFriends ();
		}
	}

	private void setPlayerInRank(int rank, PublicProfile player){

		//Rank 1 is in the position rank+1 = length-rank
		if (rank == 0) {
			getBadge (Lanes.Content.RankStars.Count - rank - 1).GetComponent<BadgeEliteLogic> ().addFriend (player);
		} else {
			getBadge (Lanes.Content.RankStars.Count - rank - 1).GetComponent<BadgeLogic> ().addFriend (player);
		}
	}

	private GameObject getBadge(int rank){
		// The index one past the last regular badge is the elite badge.
		if (rank == badges.Count) {
			return _badgeElite;
		}
		return badges [rank];
	}


}
