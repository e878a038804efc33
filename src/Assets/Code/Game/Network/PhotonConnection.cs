/*
 * Wraps the Photon load-balancing client and turns its state changes, operation responses and
 * events into plain callbacks. CallConnect stores the connect callbacks and connects, and reaching
 * the lobby fires onConnected. CreateJoinRoom stores the room callbacks and sends a join-or-create
 * request; the first Join event after that fires onJoinedRoom. Game traffic uses one event code in
 * both directions: Send raises it and OnEvent turns it back into a Message for onMessage.
 * onConnected, onConnectError, onJoinedRoom and onMessage are invoked without null checks, so they
 * must be set before the matching state or event can arrive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ServiceMessages;

namespace Lanes {
public class PhotonConnection : LoadBalancingClient
{
	/// <summary>
	/// Send raises events with this code, and OnEvent turns only events with this code into
	/// Messages.
	/// </summary>
	const byte GameMessageEvent = 15;

	public bool JoinRandomGame;
	public bool VerboseLog;
	public Action onConnected;
	public Action<string> onConnectError;
	public Action onJoinedRoom;
	public Action<string> onRoomError;
	public Action<string> onDisconnect;
	public Action<Message> onMessage;

	/// <summary>
	/// Subscribes OnStateChanged to the base client's state notifications so that disconnect and
	/// lobby transitions reach the callbacks; the username becomes the local player's nickname.
	/// </summary>
	public PhotonConnection(string appId, string gameVersion, string userId, string username, ConnectionProtocol protocol = ConnectionProtocol.Udp) : base(protocol){
		AppId = appId;
		AppVersion = gameVersion;
		UserId = userId;
		this.LocalPlayer.NickName = username;
		OnStateChangeAction += OnStateChanged;
	}

	public bool UseInterestGroups { get; private set; }
	/// <summary>
	/// Set by CreateJoinRoom and cleared by a reported in-room disconnect; while it is empty, a
	/// disconnect is reported as a connection error instead of a room disconnect.
	/// </summary>
	public string RoomId { get; private set; }
	/// <summary>
	/// Makes onJoinedRoom fire once, because later Join events are ignored until CreateJoinRoom or
	/// a Disconnected state resets this flag.
	/// </summary>
	public bool RoomJoined { get; private set; }

	/// <summary>
	/// A non-empty MasterServerAddress (see SetMasterAddress) is connected to directly, and
	/// otherwise the "EU" region master is used. A false return is reported at once through
	/// onConnectError; later failures arrive through OnStateChanged or OnOperationResponse.
	/// </summary>
	public void CallConnect(Action onConnected, Action<string> onConnectError){
		this.onConnected = onConnected;
		this.onConnectError = onConnectError;
		bool connected = false;
		Debug.Log("PhotonConnection.CallConnect : server="+MasterServerAddress);
		if(!string.IsNullOrEmpty(MasterServerAddress)){
			connected = Connect();
		} else {
			connected = ConnectToRegionMaster("EU");
		}
		if(!connected){
			onConnectError("PhotonConnection.CallConnect : Can't connect to: "+CurrentServerAddress);
		}
	}

	/// <summary>
	/// Applies only a non-empty address while not connected and returns whether it did, so an empty
	/// address leaves CallConnect on the region path.
	/// </summary>
	public bool SetMasterAddress(string yourMasterServerAddress){
		if(!string.IsNullOrEmpty(yourMasterServerAddress) && !IsConnected){
			MasterServerAddress = yourMasterServerAddress;
			return true;
		}
		return false;
	}

	/// <summary>
	/// These code-to-name maps only feed log lines; an unknown code prints as its number, e.g. 231
	/// becomes "OperationCode(231)".
	/// </summary>
	static string OperationCodeToString(byte code){
		switch(code){
		case 230: return "Authenticate";
		case 227: return "CreateGame";
		case 226: return "JoinGame";
		case 229: return "JoinLobby";
		case 253: return "RaiseEvent";
		default: return "OperationCode("+code.ToString()+")";
		}
	}

	static string ReturnCodeToString(int returnCode){
		switch(returnCode){
		case 0: return "Ok";
		case 32767: return "InvalidAuthentication";
		case -1: return "InternalServerError";
		case 32762: return "ServerFull";
		case -3: return "OperationNotAllowedInCurrentState";
		default: return string.Format("ReturnCode({0})", returnCode);
		}
	}

	static string EventCodeToString(byte code){
		switch(code){
		case 254: return "Leave";
		case 255: return "Join";
		case 226: return "AppStats";
		case 230: return "GameList";
		default: return string.Format("EventCode({0})", code);
		}
	}

	static string ParameterCodeToString(byte code){
		switch(code){
		case 252: return "ActorList";
		case 254: return "ActorNr";
		case 227: return "MasterPeerCount";
		case 229: return "PeerCount";
		case 228: return "GameCount";
		case 222: return "GameList";
		default: return string.Format("Parameter({0})", code);
		}
	}

	/// <summary>
	/// Builds a "name=value" list for logging, with object[] values expanded and a comma after each
	/// item; e.g. {252: [1, 2], 254: 3} gives "ActorList=1,2,, ActorNr=3".
	/// </summary>
	static string EventParamsToString(Dictionary<byte, object> parameters){
		string result = string.Empty;
		bool first = true;
		foreach(var kv in parameters){
			if(first){
				first = false;
			} else {
				result += ", ";
			}
			result = result + ParameterCodeToString(kv.Key) + "=";
			if(kv.Value.GetType() == typeof(object[])){
				foreach(object item in (object[])kv.Value){
					result = result + item.ToString() + ",";
				}
			} else {
				result = result + kv.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// While RoomId is empty, a Disconnected state with a cause goes to onConnectError. While
	/// RoomId is set and onDisconnect is assigned, the cause goes to onDisconnect (an empty string
	/// when the cause is None) and RoomId is cleared. RoomJoined is reset on every Disconnected
	/// state.
	/// </summary>
	void OnStateChanged(ClientState clientState){
		if(VerboseLog) Debug.Log("PhotonConnection.OnStateChanged : clientState="+clientState.ToString()+", address="+CurrentServerAddress);
		switch(clientState){
		case ClientState.Disconnected:
			Debug.Log("PhotonConnection.OnStateChanged : DisconnectedCause="+DisconnectedCause.ToString());
			if(string.IsNullOrEmpty(RoomId)){
				if(DisconnectedCause != DisconnectCause.None)
					onConnectError(DisconnectedCause.ToString());
			} else if(onDisconnect != null){
				if(DisconnectedCause != DisconnectCause.None)
					onDisconnect(DisconnectedCause.ToString());
				else
					onDisconnect(string.Empty);
				RoomId = string.Empty;
			}
			RoomJoined = false;
			break;
		// Reaching the lobby is what counts as a completed connection.
		case ClientState.JoinedLobby:
			onConnected();
			break;
		}
	}

	/// <summary>
	/// Any non-zero return code from any operation, room operations included, is reported through
	/// onConnectError rather than onRoomError.
	/// </summary>
	public override void OnOperationResponse(OperationResponse operationResponse){
		base.OnOperationResponse(operationResponse);
		if(VerboseLog) Debug.Log("PhotonConnection.OnOperationResponse : "+OperationCodeToString(operationResponse.OperationCode)+", returnCode="+ReturnCodeToString(operationResponse.ReturnCode)+", address="+CurrentServerAddress);
		if(operationResponse.ReturnCode != 0){
			onConnectError(ReturnCodeToString(operationResponse.ReturnCode));
		}
	}

	public override void OnEvent(EventData ev){
		base.OnEvent(ev);
		switch(ev.Code){
		case GameMessageEvent:
			// The event parameters are rebuilt into a Message, and the method returns without
			// further handling.
			var msg = Message.Create((Dictionary<byte, object>)ev.Parameters);
			onMessage(msg);
			return;
		// 255 is the Join event (see EventCodeToString).
		case 255:
			if(!RoomJoined){
				RoomJoined = true;
				onJoinedRoom();
			}
			break;
		}
	}

	/// <summary>
	/// Records roomName as RoomId and clears RoomJoined before the request, so the Join event that
	/// follows fires onJoinedRoom. joinData becomes the room's custom properties, roomData names
	/// the properties shown in the lobby, and user ids are published to the other players. A
	/// rejected send is only logged here.
	/// </summary>
	public void CreateJoinRoom(string roomName, List<string> roomData, Hashtable joinData, byte maxPlayers, Action onJoinedRoom, Action<string> onRoomError){
		Debug.Log("Creating Room...");
		this.onJoinedRoom = onJoinedRoom;
		this.onRoomError = onRoomError;
		RoomId = roomName;
		RoomJoined = false;
		var lobbyProperties = roomData.ToArray();
		var options = new RoomOptions();
		options.CustomRoomProperties = joinData;
		options.CustomRoomPropertiesForLobby = lobbyProperties;
		options.PublishUserId = true;
		options.MaxPlayers = maxPlayers;
		if(!OpJoinOrCreateRoom(roomName, options, null, null)){
			Debug.LogError("PhotonConnection.CreateJoinRoom : error creating room!");
		}
	}

	/// <summary>
	/// The true argument requests reliable delivery of the event.
	/// </summary>
	public void Send(Message m){
		var data = m.ToHashtable();
		loadBalancingPeer.OpRaiseEvent(GameMessageEvent, data, true, null);
	}
}
}
