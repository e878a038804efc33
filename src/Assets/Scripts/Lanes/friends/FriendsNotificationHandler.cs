/*
 * Shows a notification badge whose number is the count of pending friend requests plus received
 * gifts, and hides the badge when that sum is zero. Start waits until the client session is
 * connected, then asks for the gift list, subscribes to session messages and listens for the
 * friends refresh event. Refresh events recount requests from FriendsManager, and session replies
 * update the gift count. Both paths end in UpdateLabel. OnDestroy unhooks the handlers only if
 * Start got past its wait.
 */
using UnityEngine;
using System.Collections;

public class FriendsNotification : MonoBehaviour
{
	public UILabel notification_value;
	int numRequests = 0;
	int numReceivedGifts = 0;
	/// <summary>
	/// Set only after the wait ends, so OnDestroy never removes handlers that were never added.
	/// </summary>
	bool isInitialized = false;
	
	IEnumerator Start()
	{
		// Polls once per frame until the session reports a connection.
		while(!Lanes.ClientSession.IsConnected)
		{
			yield return null;
		}
		
		isInitialized = true;
		Lanes.ClientSession.instance.Send( "GiftsList" );
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		UpdateValue();
		
		// Adding listener.
		Messenger.AddListener( MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue );
	}

	void OnDestroy()
	{
		if(isInitialized)
		{
			if(Lanes.ClientSession.IsConnected)
			{
				Lanes.ClientSession.instance.OnMessage -= OnMessage;
			}

			// Removing listener.
			Messenger.RemoveListener( MessengerEventsEnum.FRIENDS_REFRESH, UpdateValue );
		}
	}
	
	void UpdateValue()
	{
		// Updates the each kind of notification.
		
		// Friend requrests.
		if( FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded && FriendsManager.Instance.Requests != null )
		{
			numRequests = FriendsManager.Instance.Requests.Count;
		}
		else
		{
			numRequests = 0;
		}
		
		UpdateLabel();
	}
	
	void UpdateLabel()
	{
		// Updates the label.
		int num = numRequests + numReceivedGifts;
		notification_value.text = num.ToString();
		
		// Updates the button.
		notification_value.gameObject.SetActive( num > 0 );
	}
	
	void OnMessage( ServiceMessages.Message m )
	{
		if( m.Type == "GiftsReceived" )
		{
			// Asks for the gifts list.
			Lanes.ClientSession.instance.Send( "GiftsList" );
		}
		else if( m.Type == "GiftsListAnswer" )
		{
			ServiceMessages.GiftReceivedList message = new ServiceMessages.GiftReceivedList();
			message.ParseFromMessage( m );
			// Replaces the gift count rather than adding to it, so repeated list answers do not
			// double count.
			numReceivedGifts = message.gifts.Count;
			
			UpdateLabel();
		}
		else if( m.Type == "GiftsClaimAnswer" )
		{
			// A claim answer clears the gift count straight away, without asking for the list
			// again.
			numReceivedGifts = 0;
			UpdateLabel();
		}
	}
}
