/*
 * Runs the add-friend search panel. A friend-code search or a Facebook search is sent through the
 * client session, and the server's answers come back to OnMessage, which rebuilds the result grid
 * with one FriendSlot row per profile. While a request is pending panelSearching is shown, and any
 * incoming message hides it again. Help text lives in a separate panel, switched by broadcasting
 * an action string. The Facebook path takes an extra step: SocialManager supplies the friend list,
 * and only its ids are forwarded to the server.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PanelSearchFriendsManager : MonoBehaviour {

	public GameObject grid;
	public GameObject rowPrefab;
	public UIScrollView scrollView;

	public UILabel labelFriendCode;
	public UILabel labelFacebookSearch;
	public UILabel labelFacebookConnect;
	public UIButton buttonUsernameSearch;

	public GameObject panelSearching;
	public GameObject panelResults; // List all results.
	public GameObject panelInvite;
	public GameObject backButton;
	
	/// <summary>
	/// Result rows under grid, cleared together with the grid's children so the two stay in step.
	/// </summary>
	private List<GameObject> rows = new List<GameObject>();

	/// <summary>
	/// Coroutine start: polls once per frame until the session is connected, and only then
	/// subscribes OnMessage, so no answer is handled before a connection exists.
	/// </summary>
	private System.Collections.IEnumerator Start() {
		
		while(! Lanes.ClientSession.IsConnected) {
			yield return null;
		}
		
		panelSearching.SetActive(false);
		
		Lanes.ClientSession.instance.OnMessage += OnMessage;		
	}
	
	void OnEnable() {

		Reset();
		if (rows != null) {
			for (int i = 0; i < rows.Count; i++) {
				FriendSlot slot = rows[i].GetComponent<FriendSlot>();
				if (slot.FriendRequestSent) {
					Destroy(rows[i]);
					rows.RemoveAt(i);
				}
			}
		}

		string action = rows.Count == 0 ? "instructions" :  "disable_panel";
		showHelpPanel(action);

		// repositionNow defers the grid layout to NGUI's next update instead of laying out
		// immediately.
		grid.GetComponent<UIGrid>().repositionNow = true;

		// The Android back-button handler is active only while this panel is enabled; OnDisable
		// turns it off again.
		var backButtonScript = backButton.GetComponent<ButtonBackAndroid>();
		backButtonScript.enabled = true;
	}

	void OnDisable() {
		var backButtonScript = backButton.GetComponent<ButtonBackAndroid>();
		backButtonScript.enabled = false;
	}

	/// <summary>
	/// Guarded against a null session instance so teardown does not throw.
	/// </summary>
	void OnDestroy() {
		if (Lanes.ClientSession.instance != null) {
			Lanes.ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	/// <summary>
	/// Returns the panel to its start state: empty grid, search button disabled until text is
	/// typed, invite panel shown, results and spinner hidden, and instructions help shown.
	/// </summary>
	private void Reset()
	{
		rows.Clear();
		NGUITools.DestroyChildren(grid.transform);
		
		buttonUsernameSearch.isEnabled = false;
		labelFriendCode.text = String.Empty;
		panelInvite.SetActive(true);
		panelResults.SetActive(false);
		panelSearching.SetActive(false);

		showHelpPanel("instructions");
	}

	private void OnMessage(ServiceMessages.Message m)
	{
		// Every incoming session message hides the searching spinner, including message types this
		// switch ignores.
		panelSearching.SetActive(false);

		switch (m.Type) {

		// Send back the results that were searched for.
		case "FriendsSearchAnswer":
		{
			NGUITools.DestroyChildren(grid.transform);
			rows.Clear();

			// A count above one is taken as a found profile. The whole message is parsed as a
			// single PublicProfile, so this path shows at most one row; otherwise the no-results
			// help is shown.
			if (m.Count() > 1) {
				// We got a valid answer.
				UIGrid slotGrid = grid.GetComponent<UIGrid>();
				GameObject slot = NGUITools.AddChild(grid, rowPrefab);
				ServiceMessages.PublicProfile profile = new ServiceMessages.PublicProfile();
				profile.ParseFromMessage(m);
				slot.GetComponent<FriendSlot>().InitWithSearchResult(profile, "friendcode");
				rows.Add(slot.gameObject);
				slotGrid.Reposition();
				panelResults.SetActive(true);
				panelInvite.SetActive(true);				
			} else {
				showHelpPanel("no_players_found");
			}
			break;
		}
		// Facebook friends search results returned by the server.
		case "FriendsSearchFacebookAnswer": 
		{
			NGUITools.DestroyChildren(grid.transform);
			rows.Clear();

			ServiceMessages.PublicProfileList list = new ServiceMessages.PublicProfileList();
			list.ParseFromMessage(m);
			// Profiles already in the friends list are skipped, so the results panel can open with
			// zero rows when every returned profile is a friend.
			if (list.profiles.Count > 0) {
				UIGrid slotGrid = grid.GetComponent<UIGrid>();
				foreach(var profile in list.profiles) {
					if (!FriendsController.Instance.IsFriend(profile.id)) {
						GameObject slot = NGUITools.AddChild(grid, rowPrefab);
						slot.GetComponent<FriendSlot>().InitWithSearchResult(profile, "facebook");
						rows.Add(slot.gameObject);
					}
				}
				slotGrid.Reposition();
				panelResults.SetActive(true);
				// Unlike the friend-code answer, the invite panel is hidden for Facebook results.
				panelInvite.SetActive(false);
			} else {
				showHelpPanel("no_players_found");
			}
			break;
		}
		// Friends list was refreshed.
		case "FriendsRefresh":		
		{			
			// A friends-list refresh discards any results on screen.
			Reset();
			break;
		}
		}
	}

	public void OnInputSearchChange()
	{
		// Bound to the input's change event: the search button is usable only while the
		// friend-code label is non-empty.
		buttonUsernameSearch.isEnabled = !String.IsNullOrEmpty(labelFriendCode.text);
	}
	
	public void OnButtonSearchClick()
	{
		string friendcode = labelFriendCode.text;
		if (!string.IsNullOrEmpty(friendcode)) {
			Lanes.ClientSession.instance.Send("FriendsSearch", friendcode);
			panelResults.SetActive(false);
			panelSearching.SetActive(true);

			showHelpPanel("disable_panel");

			FriendsController.Instance.TrackSearchFriend(friendcode, "friendcode");
		}
	}
	
	public void OnButtonFacebookClick()
	{
		// Without a Facebook session this only starts the login, and the user must click again
		// afterwards to search.
		if (SocialManager.Instance.IsFacebookLoggedIn) {
			// The friend list arrives later through OnFacebookGetFriends, which forwards it to the
			// server; the spinner shows in the meantime.
			SocialManager.Instance.FacebookGetFriends(new SocialManager.FacebookGetFriendsDelegate(OnFacebookGetFriends));
			panelResults.SetActive(false);
			panelSearching.SetActive(true);
			showHelpPanel("disable_panel");
			FriendsController.Instance.TrackSearchFriend(String.Empty, "facebook");
		} else {
			SocialManager.Instance.FacebookLogin();
		}
	}
	
	/// <summary>
	/// Expects a list of dictionaries, each with an "id" entry, and sends the ids joined by commas.
	/// For example, ids 12 and 34 become "12,34", and an empty list sends an empty string.
	/// </summary>
	private void OnFacebookGetFriends(object response)
	{
		List<object> dataList = response as List<object>;
		
		List<string> idList = new List<string>();
		foreach(object data in dataList) {
			Dictionary<string, object> dataDict = data as Dictionary<string, object>;
			idList.Add(dataDict["id"].ToString());
		}
		
		string searchString = string.Join(",", idList.ToArray());

		Lanes.ClientSession.instance.Send("FriendsSearchFacebook", searchString);
	}

	/// <summary>
	/// This only broadcasts which help state to show; the help panel itself is driven by its
	/// listener.
	/// </summary>
	private void showHelpPanel(string action) {
		Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
	}
}
