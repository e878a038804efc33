/*
 * Keeps a label showing how many friends are online, refreshed on FRIENDS_REFRESH and on
 * FriendsManager.OnlineChanged.
 */
using UnityEngine;


public class NumFriendsOnLine : MonoBehaviour
{
	UILabel label;
	// Use this for initialization
	void Start ()
	{
		label = GetComponent<UILabel>();
		
		UpdateValue();
		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
		FriendsManager.Instance.OnlineChanged += UpdateValue;
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue);
		// Both subscriptions are removed so a destroyed label is never updated.
		FriendsManager.Instance.OnlineChanged -= UpdateValue;
	}
	
	void UpdateValue()
	{
		// Shows 0 until the friends list has loaded.
		int friendsOnline = 0;
		
		if(FriendsManager.Instance.FriendsLoaded)
		{
			friendsOnline = FriendsManager.Instance.FriendsOnline;
		}
		
		label.text = friendsOnline.ToString();
	}
}
