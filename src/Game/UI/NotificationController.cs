/*
 * Shows friend-request and challenge popups, and queues challenges that arrive while one is
 * already on screen. OnChallengeNotification either makes the sender the current friend and shows
 * a panel through SetActiveOnIdle, or adds them to pendingRequests. The button handlers and the
 * cancel callback report to ChallengeClient and then call EndChallengeRequest. That clears the
 * current friend and, at the end of the frame, shows the next queued request or closes. Update and
 * SetActiveOnIdle hide the visible panel while IsLocked is true and bring it back once the lock
 * clears.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationController : MonoBehaviour
{
	private enum RequestType
	{
		Type_Friend,
		Type_Challenge,
		Type_ChallengeOffline,
		Type_MissingComplete
	}

	public GameObject PanelFriendRequest;

	public GameObject PanelFriendChallenge;

	public GameObject PanelCoopChallenge;

	public GameObject PanelOfflineChallenge;

	public UILabel LabelRequestUser;

	public UILabel LabelChallengeUser;

	public PlayerAvatarDisplay AvatarChallengeUser;

	public UILabel LabelOfflineChallengeUser;
	private GameObject activeObject;
	private bool isOpen;
	private bool isHidden;
	private string challengeFriendId = string.Empty;
	private string challengeFriendName = string.Empty;
	private string challengeFriendAvatar = string.Empty;
	private List<PendingRequest> pendingRequests = new List<PendingRequest>();

	private class PendingRequest
	{
		public RequestType type;
		public string friendId;
		public string friendName;
		public string friendAvatar;
	}

	/// <summary>
	/// True while any of the three external busy flags is set; popups are held back for that time.
	/// </summary>
	bool IsLocked()
	{
		return
			GachaController.isPlaying || 
			FriendsChallengeManager.IsPlaying ||
			DynamicPanelsController.IsLoading;
	}

	void Update()
	{
		// isHidden stops a second waiting coroutine from starting on every locked frame.
		if (activeObject != null && !isHidden && IsLocked())
		{
			isHidden = true;
			StartCoroutine(SetActiveOnIdle(activeObject));
		}
	}

	/// <summary>
	/// Hides all panels and marks the controller open, then polls each frame until the lock clears
	/// or Close sets isOpen false. The target is shown only if isOpen is still true, so a Close
	/// during the wait leaves it hidden.
	/// </summary>
	IEnumerator SetActiveOnIdle(GameObject targetObject)
	{
		Reset();

		isOpen = true;
		while (IsLocked() && isOpen)
			yield return null;

		isHidden = false;
		activeObject = targetObject;
		targetObject.SetActive(isOpen);
	}

	void Reset()
	{
		activeObject = null;
		PanelFriendRequest.SetActive(false);
		PanelFriendChallenge.SetActive(false);
		PanelCoopChallenge.SetActive(false);
		PanelOfflineChallenge.SetActive(false);
	}

	/// <summary>
	/// Unlike Reset, this also clears isOpen and isHidden, which ends any waiting SetActiveOnIdle
	/// loop and lets the next notification show at once.
	/// </summary>
	void Close()
	{
		Reset();
		isOpen = false;
		isHidden = false;
		activeObject = null;
	}

	public void OnFriendRequest(string publicId, string username)
	{
		if (Tutorial.Running)
			return;

		if (isOpen)
			return;

		gameObject.SetActive(true);

		LabelRequestUser.text = username;

		// This panel is shown directly, not through SetActiveOnIdle, so isOpen stays false and the
		// lock is not waited for.
		Reset();
		PanelFriendRequest.SetActive(true);
	}

	public void OnButtonFriendRequestClick(bool accept)
	{
	}

	void EndChallengeRequest()
	{
		// The current friend must be cleared before the queue is read. Otherwise the popped
		// request would meet the isOpen check in OnChallengeNotification and be queued again.
		challengeFriendId = string.Empty;
		challengeFriendName = string.Empty;
		challengeFriendAvatar = string.Empty;

		StartCoroutine(CheckPendingRequests());
	}

	IEnumerator CheckPendingRequests()
	{
		yield return new WaitForEndOfFrame();

		if (pendingRequests.Count > 0)
		{
			var request = pendingRequests.First();
			pendingRequests.Remove(request);

			if (request.type == RequestType.Type_Challenge)
				OnChallengeRequest(request.friendId, request.friendName, request.friendAvatar);
			else if (request.type == RequestType.Type_ChallengeOffline)
				OnChallengeOfflineAvailable(request.friendId, request.friendName, request.friendAvatar);
		}
		else
		{
			Close();
		}
	}

	void RejectPendingRequests()
	{
		foreach (var pending in pendingRequests)
		{
			// Only live challenges are rejected through ChallengeClient; queued offline entries
			// are dropped with no call.
			if (pending.type == RequestType.Type_Challenge)
				ChallengeClient.Instance.OnRejectChallenge(pending.friendId);
		}

		pendingRequests.Clear();
	}

	public void OnChallengeRequest(string publicId, string username, string avatar)
	{
		OnChallengeNotification(publicId, username, avatar, RequestType.Type_Challenge);
	}
	
	void OnChallengeNotification(string publicId, string username, string avatar, RequestType type)
	{
		Debug.Log(string.Format("OnChallengeNotification({0}, {1}, {2}, {3})", publicId, username, avatar, type));

		if (Tutorial.Running)
		{
			Debug.Log("Notification ignored because Tutorial.Running=true");
			return;
		}

		if (type != RequestType.Type_Challenge && type != RequestType.Type_ChallengeOffline)
		{
			Debug.Log("Notification ignored because type=" + type);
			return;
		}

		// While a challenge is on screen, a sender is queued at most once, and not at all if they
		// are the current friend. Example: current A with queue [B]; another B or A is ignored,
		// while C gives [B, C].
		if (isOpen && !string.IsNullOrEmpty(challengeFriendId))
		{
			var exist = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
			if (exist == null && challengeFriendId != publicId)
				pendingRequests.Add(new PendingRequest() { type = type, friendId = publicId, friendName = username, friendAvatar = avatar });

			Debug.Log("Notification postponed because isOpen=" + isOpen + " challengeFriendId=" + challengeFriendId);

			return;
		}

		gameObject.SetActive(true);

		// A repeat notification from the friend already shown changes nothing beyond activating
		// this object.
		if (challengeFriendId != publicId)
		{
			challengeFriendId = publicId;
			challengeFriendName = username;
			challengeFriendAvatar = avatar;

			if (AvatarChallengeUser)
			{
				AvatarChallengeUser.SetAvatarName(avatar, true);
			}

			if (type == RequestType.Type_Challenge)
			{
				LabelChallengeUser.text = username;
				StartCoroutine(SetActiveOnIdle(PanelFriendChallenge));
			}
			else if (type == RequestType.Type_ChallengeOffline)
			{
				LabelOfflineChallengeUser.text = username;
				StartCoroutine(SetActiveOnIdle(PanelOfflineChallenge));
			}
		}
	}

	public void OnChallengeRequestCancel(string publicId)
	{
		if (challengeFriendId == publicId)
		{
			Reset();
			EndChallengeRequest();
		}
		else
		{
			var pending = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
			if (pending != null)
				pendingRequests.Remove(pending);
		}
	}

	public void OnButtonAcceptChallengeClick()
	{
		Close();

		// Close does not clear the challenge fields, so the accepted friend's data is still here.
		// The queue is then emptied, so EndChallengeRequest ends in Close.
		ChallengeClient.Instance.OnAcceptChallenge(this.challengeFriendId, this.challengeFriendName, this.challengeFriendAvatar);

		RejectPendingRequests();
		EndChallengeRequest();
	}

	public void OnButtonCancelChallengeClick()
	{
		Reset();

		ChallengeClient.Instance.OnRejectChallenge(challengeFriendId);
		EndChallengeRequest();
	}

	public void OnChallengeOfflineAvailable(string publicId, string username, string avatar)
	{
		OnChallengeNotification(publicId, username, avatar, RequestType.Type_ChallengeOffline);
	}
	
	public void OnButtonAcceptChallengeOfflineClick()
	{
		Close();

		ChallengeClient.Instance.ChallengeFriend(challengeFriendId);

		RejectPendingRequests();
		EndChallengeRequest();
	}

	public void OnButtonCancelChallengeOfflineClick()
	{
		Reset();
		EndChallengeRequest();
	}
}
