/*
 * Runs the friend-challenge waiting screen and switches labels and buttons as a small state
 * machine advances. Activate resets the state to None, sets IsPlaying, and picks the starting view
 * from ChallengeClient. A broadcast challenge shows the waiting view, an empty accepted id means a
 * sent challenge, and otherwise the accepted friend is shown at once. Later calls for sent,
 * broadcast, response and ready each pass through changeState. It refuses a return to Waiting
 * after an answer and, while Waiting, allows only Accepted or Rejected. The Ready and Cancel
 * buttons report back to ChallengeClient.
 */
using System;
using UnityEngine;
using ServiceMessages;
using Lanes;

public class FriendsChallengeManager : MonoBehaviour 
{
	public UILabel LabelWaiting;
	public UILabel LabelWaitingFriend;
	
	public GameObject ButtonCancel;
	
	public GameObject TextFriendsOnline;
	public UILabel LabelFriendsOnline;
	public GameObject LabelFriendJoined;
	public GameObject LabelFriendRejected;
	
	public GameObject ButtonReady;
	
	public UILabel LabelFriendName;
	public PlayerAvatarDisplay LabelFriendAvatar;
	public GameObject LabelFriendNotReady;
	public GameObject LabelFriendReady;
	public GameObject FriendAvatarMask;
	
	public UIButton buttonPrevTeam;
	public UIButton buttonNextTeam;
	
	public GameObject yourAvatarMask;
	public UILabel yourName;

	/// <summary>
	/// Set in Awake, so the most recently awakened component is the one returned.
	/// </summary>
	static FriendsChallengeManager instance;
	public static FriendsChallengeManager Instance { get { return instance; } }
	
	/// <summary>
	/// True from Activate until the object is disabled or the challenge is rejected.
	/// </summary>
	public static bool IsPlaying { get; private set; }
	
	enum ChallengeState
	{
		None,
		Waiting,
		Accepted,
		Rejected,
		Ready
	}
	
	/// <summary>
	/// Reset to None by Activate and changed only through changeState.
	/// </summary>
	ChallengeState curState;
	
	void Awake ()
	{
		instance = this;
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		curState = ChallengeState.None;
		IsPlaying = true;

		if(FriendAvatarMask != null)
		{
			AvatarManager.Instance.Show(yourAvatarMask, PlayerProfile.Instance.data.pub.avatar, AvatarManager.Type.sprite);
		}
		if(yourName != null)
		{
			yourName.text = PlayerProfile.Instance.data.pub.username;
		}
		
		if(ChallengeClient.Instance.IsBroadcastChallenge)
		{
			LabelWaiting.gameObject.SetActive(true);
			LabelFriendJoined.SetActive(false);
			LabelFriendRejected.SetActive(false);
			
			ButtonCancel.SetActive(true);
			ButtonReady.SetActive(false);
			
			// When this client sends the broadcast, the online-friends count stays hidden.
			if(ChallengeClient.Instance.IsSendingBroadcastChallenge)
			{
				TextFriendsOnline.gameObject.SetActive(false);
				LabelFriendsOnline.gameObject.SetActive(false);
			}
		}
		else if(string.IsNullOrEmpty(ChallengeClient.Instance.ChallengeAcceptedId))
		{
			OnChallengeSent();
		}
		else
		{
			// An accepted id that is already set means the friend joined before this panel opened,
			// so the panel goes straight to the accepted view.
			OnChallengeResponse(true, ChallengeClient.Instance.ChallengeAcceptedName, ChallengeClient.Instance.ChallengeAcceptedAvatar);
		}

		// Team switching stays allowed until the player presses Ready.
		SetTeamButtonsEnabled(true);
	}

	void OnDisable()
	{
		IsPlaying = false;
	}
	
	/// <summary>
	/// Toggles the ChangeTeamButton scripts. Passing false also greys out both buttons, while
	/// passing true leaves their isEnabled unchanged.
	/// </summary>
	void SetTeamButtonsEnabled(bool active)
	{
		buttonNextTeam.GetComponent<ChangeTeamButton>().enabled = active;
		buttonPrevTeam.GetComponent<ChangeTeamButton>().enabled = active;

		if(!active)
		{
			buttonNextTeam.isEnabled = false;
			buttonPrevTeam.isEnabled = false;
		}
	}
	
	public void OnChallengeSent()
	{
		if(!changeState(ChallengeState.Waiting))
			return;
		
		LabelWaiting.gameObject.SetActive(true);
		// Keeps the object active but hides the generic waiting text in favour of the
		// friend-specific one.
		LabelWaiting.enabled = false;
		LabelWaitingFriend.gameObject.SetActive(true);

		LabelFriendJoined.SetActive(false);
		LabelFriendRejected.SetActive(false);
		
		TextFriendsOnline.SetActive(false);
		LabelFriendsOnline.gameObject.SetActive(false);
	}
	
	public void OnChallengeBroadcast()
	{
		if(!changeState(ChallengeState.Waiting))
			return;

		LabelWaiting.gameObject.SetActive(true);
		
		TextFriendsOnline.gameObject.SetActive(true);
		LabelFriendsOnline.gameObject.SetActive(true);
		// Shows the number of friends ChallengeClient reports as challenged.
		LabelFriendsOnline.text = ChallengeClient.Instance.ChallengedFriends.ToString();
		
		LabelFriendJoined.SetActive(false);
	}
	
	public void OnChallengeResponse(bool accepted, string username = "", string avatar = "")
	{
		if(accepted)
		{
			if(!changeState(ChallengeState.Accepted))
				return;
			
			// These checks use Unity's bool conversion, so any unassigned reference is skipped
			// instead of throwing.
			if(LabelWaiting)	LabelWaiting.gameObject.SetActive(false);
			if(LabelFriendJoined)LabelFriendJoined.SetActive(true);
			if(LabelFriendRejected)LabelFriendRejected.SetActive(false);
			if(LabelFriendNotReady)	LabelFriendNotReady.SetActive(true);
			if(LabelFriendReady)	LabelFriendReady.SetActive(false);
			if(ButtonReady)	ButtonReady.SetActive(true);
			
			if(LabelFriendName)	LabelFriendName.text = username;
			// The avatar display is used only when there is no mask; with a mask, AvatarManager
			// draws the avatar instead.
			if(LabelFriendAvatar && FriendAvatarMask == null)
			{
				LabelFriendAvatar.SetAvatarName(avatar, true);
			}
			if(FriendAvatarMask != null)
			{
				AvatarManager.Instance.Show(FriendAvatarMask, avatar, AvatarManager.Type.sprite);
			}
		}
		else
		{
			if(!changeState(ChallengeState.Rejected))
				return;
			
			if(LabelWaiting)	LabelWaiting.gameObject.SetActive(false);
			if(LabelFriendJoined)LabelFriendJoined.SetActive(false);
			if(LabelFriendRejected)LabelFriendRejected.SetActive(true);
			
			// A rejection ends play immediately, without waiting for the object to be disabled.
			IsPlaying = false;
		}
	}
	
	public void OnChallengeReadyReceived()
	{
		if(!changeState(ChallengeState.Ready))
			return;
		
		if(LabelFriendNotReady)	LabelFriendNotReady.SetActive(false);
		if(LabelFriendReady)	LabelFriendReady.SetActive(true);
	}
	
	public void OnButtonCancelClick()
	{
		// Shows the rejected view locally first, then asks ChallengeClient to cancel.
		OnChallengeResponse(false, string.Empty, string.Empty);
		
		ChallengeClient.Instance.CancelChallengeFriends();
	}

	public void OnButtonReadyClick()
	{
		// Hides Ready and locks the team choice, so the team can't change after the player is
		// ready.
		ButtonReady.SetActive(false);
		SetTeamButtonsEnabled(false);
		
		ChallengeClient.Instance.OnChallengeReady();
	}
	
	/// <summary>
	/// Returns false to drop the caller's update. For example, Waiting to Ready is refused,
	/// Accepted to Waiting is refused, and Accepted to Ready passes. From None, any state passes.
	/// </summary>
	bool changeState(ChallengeState state)
	{
		if(curState == ChallengeState.Accepted || curState == ChallengeState.Rejected)
		{
			if(state == ChallengeState.Waiting)
				return false;
		}
		
		if(curState == ChallengeState.Waiting)
		{
			if(state != ChallengeState.Accepted && state != ChallengeState.Rejected)
				return false;
		}
		
		curState = state;
		return true;
	}
}
