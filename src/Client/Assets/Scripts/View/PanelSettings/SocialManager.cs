/*
 * Logs in to Facebook one attempt at a time, recording success, ID and name.
 * FACEBOOK_STATUS_CHANGED is broadcast after every attempt and FACEBOOK_ID_CHANGED after a
 * success. The login flags are static, so they outlive this instance, and friends are fetched only
 * while logged in.
 */
using UnityEngine;
using Facebook;

public class SocialManager : MonoBehaviour
{
	public delegate void FacebookGetFriendsDelegate(object response);

	public static SocialManager Instance { get; private set; }

	public static bool LoginInProgress { get; private set; }

	public static bool FacebookLoggedIn { get; private set; }

	public bool IsFacebookLoggedIn { get { return FacebookLoggedIn; } }

	public bool IsUserLoginComplete { get; private set; }

	public string FacebookId { get; private set; }

	public string FacebookName { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void FacebookLogin()
	{
		if (LoginInProgress)
		{
			return;
		}
		LoginInProgress = true;
		FB.LogIn(OnFacebookLogin);
	}

	void OnFacebookLogin(bool success)
	{
		LoginInProgress = false;
		FacebookLoggedIn = success;
		IsUserLoginComplete = success;
		// A failed login clears the ID and name, even ones left by an earlier success.
		FacebookId = success ? FB.AccountId : null;
		FacebookName = success ? FB.AccountName : null;
		Debug.Log("SocialManager : facebook logged in=" + success);

		Messenger.Broadcast(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED);
		if (success)
		{
			Messenger<string>.Broadcast(MessengerEventsEnum.FACEBOOK_ID_CHANGED, FacebookId);
		}
	}

	public void FacebookGetFriends(FacebookGetFriendsDelegate callback)
	{
		// When not logged in, the callback never runs.
		if (FacebookLoggedIn)
		{
			FB.GetFriends(friends => callback(friends));
		}
	}
}
