/*
 * Connects to matchmaking and hands the player over to a game room. Connect stores the result
 * callback and the start time, then opens the connection. OnConnected starts a timeout and joins
 * the shared MatchMaking room with rank, elo and level as properties. A MatchMakingAssignRoom
 * message disconnects, reports success and launches the fight in the assigned room, while errors
 * report failure and broadcast GAME_ON_ERROR.
 */
using UnityEngine;
using System;
using ServiceMessages;
using System.Collections.Generic;
using Lanes;
using ExitGames.Client.Photon;

class MatchMakingClient : PhotonBaseClient
{
	Action<bool> onTrackResult;
	DateTime timeStart;
	TimeOut timeout;

	public void Connect(Action<bool> onResult)
	{
		// The TimeOut component must sit on the same object, because the connect, join and error
		// handlers use it.
		timeout = GetComponent<TimeOut>();
		
		Connect();
		timeStart = DateTime.Now;
		onTrackResult = onResult;
	}
	
	protected override void OnConnected()
	{
		timeout.Begin("game_timeout");
		
        PlayerProfile profile = PlayerProfile.Instance;
        // Rank falls back to 1 when there is no profile data.
        int rank = 1;

        if (profile != null && profile.data != null)
        {
            rank = profile.data.pub.rank;
        }

        List<string> teamIds = new List<string>();
        Hashtable customProperties = new Hashtable();
        customProperties.Add("rank", rank);
        customProperties.Add("elo", Mathf.RoundToInt(profile.data.pub.elo));
        customProperties.Add("level", Model.Profile.GetLevel(profile.data, Content.Parser));
        CreateJoinRoom("MatchMaking", teamIds, customProperties, 255);
	}
	
	public int TimeElapsed()
	{
		// Whole seconds since Connect, truncated.
		return (int)(DateTime.Now - timeStart).TotalSeconds;
	}
	
	protected override void OnRoomJoined()
	{
		timeout.End();
		base.OnRoomJoined();
	}
	
	protected override void OnDisconnect(string message)
	{
		base.OnDisconnect(message);
		
		if(IsError)
		{
			ConnectionError.lastError = "matchmaking";
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, message);
		}
	}
	
	protected override void OnError(string error)
	{
		timeout.End();
		
		// Returns early when IsError is already set, so a repeated error doesn't broadcast again.
		if(IsError)
			return;
		
		base.OnError(error);
		
		ConnectionError.lastError = "matchmaking";
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);
		
		if(onTrackResult != null)
		{
			onTrackResult(false);
			// The callback is cleared so the result is reported only once.
			onTrackResult = null;
		}
	}
	
	protected override void OnRoomMessage(ServiceMessages.Message m){
		if (m.Type == "MatchMakingAssignRoom"){	
			// Leaves matchmaking before parsing the assignment and launching the fight.
			connection.Disconnect();
			Messages.MatchMakingResponse matchMaking = new Messages.MatchMakingResponse();
			matchMaking.ParseFromMessage(m);
			OnAssignRoom(matchMaking);
		}
	}

	public void OnAssignRoom(Messages.MatchMakingResponse matchMaking)
	{
		UnityEngine.Debug.Log("Loading...");
		
		onTrackResult(true);
		onTrackResult = null;

		GameManager.Preload(matchMaking);
		FightLauncher.LaunchOnRoom(matchMaking.roomId, matchMaking.teamId, matchMaking.config, false);
	}
}
