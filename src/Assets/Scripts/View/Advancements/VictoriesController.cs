/*
 * Fills a grid of BadgeRanking icons with either the player's progress toward the next rank or the
 * last three elite results, depending on screenType. Existing badge children are collected once in
 * Awake. NthBadge reuses them by index and creates more from the prefab as needed, and badges past
 * the required count are deactivated. Initialize runs once the profile is ready, waiting in a
 * coroutine if needed, and again on every PROFILE_LOADED event while enabled.
 */
using System.Linq;
using System.Collections.Generic;
using Lanes;
using UnityEngine;

public class VictoriesController : MonoBehaviour
{
	public BadgeRanking badgePrefab;
	public UIGrid grid;

	List<BadgeRanking> children;

	public enum ScreenType
	{
		Rank,
		Elite
	}
	public ScreenType screenType;

	void Awake ()
	{
		// With hideInactive set, deactivated surplus badges take no space when the grid
		// repositions.
		grid.hideInactive = true;

		children = Enumerable.Range (0, grid.transform.childCount)
				.Select (i => grid.transform.GetChild (i).GetComponent<BadgeRanking> ())
				.Where (o => o)
				.ToList ();

		grid.Reposition ();
	}

	void OnEnable ()
	{
		if (!PlayerProfile.Instance || PlayerProfile.Instance.data == null) {
			StartCoroutine (InitializeWhenProfileIsReady ());
		} else {
			Initialize ();
		}

		Messenger.AddListener (MessengerEventsEnum.PROFILE_LOADED, Initialize);
	}

	void OnDisable ()
	{
		Messenger.RemoveListener (MessengerEventsEnum.PROFILE_LOADED, Initialize);
	}

	System.Collections.IEnumerator InitializeWhenProfileIsReady ()
	{
		while (!PlayerProfile.Instance || PlayerProfile.Instance.data == null) {
			yield return null;
		}
		Initialize ();
	}

	void Initialize ()
	{
		switch (screenType) {
		case ScreenType.Rank:
			FillRankVictories ();
			break;
		case ScreenType.Elite:
			FillEliteResults ();
			break;
		}
	}

	void FillRankVictories ()
	{
		var rank = PlayerProfile.Instance.data.pub.rank;
		// The rank's star count sets how many badges show: the first wonBattles are Star and the
		// rest NotPlayed, e.g. 5 needed with 2 won gives two stars and three empty badges.
		var numVictories = Content.RankStars [rank.ToString ()].stars;
		var wonBattles = PlayerProfile.Instance.data.stars;

		var i = 0;
		var newElements = false;

		// enable and configure the matches we need
		for (i = 0; i < numVictories; ++i) {
			var child = NthBadge(i, ref newElements);
			if (child) {
				child.gameObject.SetActive(true);
				child.GetComponent<UIWidget> ().width = 20;
				child.GetComponent<UIWidget> ().height = 20;
				child.Type =  i >= wonBattles ? BadgeRanking.TypeEnum.NotPlayed : BadgeRanking.TypeEnum.Star;
			} else {
				Debug.LogError("Couldn't find a BadgeRanking to assign a rank to!");
			}
		}

		// disable anything else remaining
		for (; i < children.Count; ++i) {
			// Any surplus child forces a reposition even when no badge was added.
			newElements = true;
			children[i].gameObject.SetActive(false);
		}

		if (newElements) {
			grid.Reposition ();
		}
	}

	BadgeRanking NthBadge (int i, ref bool newElements)
	{
		BadgeRanking child = null;

		if (children.Count > i) {
			child = children[i];
		} else {
			var go = NGUITools.AddChild (grid.gameObject, badgePrefab.gameObject).GetComponent<BadgeRanking> ();
			newElements = true;
			if (go) {
				child = go;
				children.Add (go);
			}
		}

		return child;
	}

	void FillEliteResults ()
	{
		var matches = PlayerProfile.Instance.data.pub.last_wins;

		var newElements = false;

		for (var i = 0; i < 3; ++i) {
			var child = NthBadge(i, ref newElements);
			if (child) {
				child.gameObject.SetActive(true);
				child.GetComponent<UIWidget> ().width = 20;
				child.GetComponent<UIWidget> ().height = 20;
				// last_wins is read in order, with true as Won and false as Lost; slots past its
				// length are NotPlayed.
				child.Type = i >= matches.Count ? BadgeRanking.TypeEnum.NotPlayed :
										          matches [i] ? BadgeRanking.TypeEnum.Won : BadgeRanking.TypeEnum.Lost;
			} else {
				Debug.LogError("Couldn't find a BadgeRanking to assign a rank to!");
			}
		}

		// disable anything else remaining
		for (var i = 3; i < children.Count; ++i) {
			newElements = true;
			children[i].gameObject.SetActive(false);
		}

		if (newElements) {
			grid.Reposition ();
		}
	}
}
