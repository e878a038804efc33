/*
 * PhotonBaseClient owns a PhotonConnection, which it creates once a ClientSession is connected and
 * pumps from Update; it turns the connection's callbacks into IsError and OnMessage events.
 * PhotonGameClient adds the battle flow. Start waits for player profile data and then connects.
 * Once connected, it fills in any missing game mode and battle config, builds the room properties
 * and creates or joins the room. Joining broadcasts a joined or reconnected event, while
 * disconnects and errors broadcast Messenger events and clear the static BattleConfig. The static
 * RoomId, TeamId and BattleConfig are shared by every instance and outlive scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Lanes;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using eventType = ExitGames.Client.Photon.EventCode;
using ServiceMessages;
using UnityEngine.SceneManagement;
using Common;
using InGame.Utils;

public class PhotonBaseClient : MonoBehaviour, GameClient
{
	public string appId;
	public bool localhost;
	/// <summary>
	/// An empty value makes PhotonConnection fall back to the region master, and a port of 4530
	/// selects TCP.
	/// </summary>
	public static string MasterAddress = string.Empty;
	public bool verboseLog;
	protected string gameVersion;
	/// <summary>
	/// Stays null until OnSessionStarted runs, which is why the status properties check it;
	/// Disconnect must only be called after it exists.
	/// </summary>
	protected PhotonConnection connection;
	MessageHandler onMessage;
	public event MessageHandler OnMessage{
		add{
			onMessage += value;
		}
		remove{
			onMessage -= value;
		}
	}
	
    /// <summary>
    /// True only while inside a room (the Joined state), not merely connected to the master; Send
    /// drops messages at any other time.
    /// </summary>
    public bool IsConnected {
		get{
        	return connection != null && connection.State == ClientState.Joined;
		}
	}
	
	public bool IsDisconnected {
		get{
			return connection!=null && connection.State == ClientState.Disconnected;
		}
	}
	
	public string ConnectedRoomId {
		get {
			return connection == null || string.IsNullOrEmpty (connection.RoomId) ? string.Empty : connection.RoomId;
		}
	}
	
	public bool IsError {
		get;
		private set;
	}
   
	/// <summary>
	/// If a session is already connected, the Photon connection starts now. Otherwise no connection
	/// is made here: a ClientSession with localhost set is added when none exists, and
	/// OnSessionStart performs the connecting step later.
	/// </summary>
	public void Connect(){
		gameVersion = Application.version;
		IsError = false;	
		if(ClientSession.IsConnected){
			Debug.Log("PhotonGameClient.Start : ClientSession.instance="+ClientSession.instance);
			OnSessionStarted();
		} else {
			if(FindObjectOfType<ClientSession>()==null){
				Debug.LogWarning("Session was not found and would be created");
				var session = gameObject.AddComponent<ClientSession>();
				session.localhost = true;
			}
		}
	}
	
	void OnSessionStart(){
		OnSessionStarted();
	}
	
	/// <summary>
	/// Builds a new PhotonConnection on each call, using the session user id as both user id and
	/// nickname. It then applies MasterAddress (an empty value is ignored) and connects; results
	/// come back through OnConnected or OnError.
	/// </summary>
	void OnSessionStarted(){
		var protocol = ProtocolFromAddress(MasterAddress);
		Debug.Log("PhotonGameClient.OnSessionStarted : MasterAddress="+MasterAddress+", protocol="+protocol);
		connection = new PhotonConnection(appId, gameVersion, ClientSession.instance.UserId, ClientSession.instance.UserId, protocol);
		if(verboseLog){
			connection.VerboseLog = true;
		}
		connection.SetMasterAddress(MasterAddress);
		connection.CallConnect(OnConnected, OnError);
	}
	
	/// <summary>
	/// Picks TCP only when the text after the first colon is exactly "4530"; e.g. "host:4530" gives
	/// Tcp, while "host:5055" or "host" give Udp.
	/// </summary>
	protected static ConnectionProtocol ProtocolFromAddress(string serverAddress){
		var parts = MasterAddress.Split(':');
		if(parts.Length > 1 && parts[1]=="4530")
			return ConnectionProtocol.Tcp;
		return ConnectionProtocol.Udp;
	}

	protected virtual void OnConnected(){
    }

	protected void CreateJoinRoom(string roomId,List<string> roomData, Hashtable joinData, byte maxPlayers){
		connection.CreateJoinRoom(roomId, roomData, joinData, maxPlayers, OnRoomJoined, OnError);
	}

	/// <summary>
	/// The disconnect and message callbacks are hooked only after the room join.
	/// </summary>
	protected virtual void OnRoomJoined(){
		Debug.Log("PhotonBaseClient.OnRoomJoined : roomId="+connection.RoomId+", Waiting Players...");
		connection.onDisconnect = OnDisconnect;
		connection.onMessage = OnRoomMessage;
	}
	
	protected virtual void OnRoomMessage(Message msg){
		if(verboseLog) Debug.Log("PhotonGameClient.OnRoomMessage : roomId="+connection.RoomId+", msg.type="+msg.Type);
		if(onMessage!=null) onMessage(this, msg);
	}
	
	/// <summary>
	/// Unhooks itself, so PhotonConnection's null check suppresses any repeat report. An empty
	/// message means a disconnect with no cause and does not count as an error.
	/// </summary>
	protected virtual void OnDisconnect(string message){
		Debug.LogWarning("PhotonBaseClient.OnDisconnect : "+message);
		connection.onDisconnect = null;
		IsError = !string.IsNullOrEmpty(message);
	}

	protected virtual void OnError(string error){
		Debug.LogError("PhotonBaseClient.OnError : "+error.ToString());
		IsError = true;
	}

	// MonoBehaviour Update loop
	void Update(){
		// Service must run every frame to send and dispatch queued traffic, so every connection
		// callback fires on the main thread inside this Update, before OnUpdate.
		if(connection!=null){
			connection.Service();
		}
		OnUpdate();
	}
	
	// called after default Update loop
	protected virtual void OnUpdate(){
		
	}

	/// <summary>
	/// IsError is reset here; OnDisconnect, if still hooked, sets it again from the disconnect
	/// cause.
	/// </summary>
	public void Disconnect(){
		if(connection.IsConnected){
			connection.Disconnect();
		}
		IsError = false;
	}

	/// <summary>
	/// Parameters are appended in order, and as with Send(Message), nothing is sent outside a
	/// joined room.
	/// </summary>
	public void Send(string type, params object[] parameters){
		var m = Message.Create(type);
		foreach(object obj in parameters){
			m.Add(obj);
		}
		Send(m);
	}
	
	public void Send(Message m){
		if(IsConnected){
			connection.Send(m);
		}
	}
}


public class PhotonGameClient : PhotonBaseClient {
	/// <summary>
	/// These statics survive scene loads. BattleConfig is cleared after a disconnect or error,
	/// while RoomId, once generated, is reused by later connects, including reconnects.
	/// </summary>
	public static ServiceMessages.BattleConfig BattleConfig;
	public static string RoomId = string.Empty;
	public static string TeamId = string.Empty;
	
	public bool IsReconnecting{get; private set;}
	
	/// <summary>
	/// Must be a TimeOut on the same object; OnConnected starts it, and a room join or an error
	/// ends it.
	/// </summary>
	TimeOut timeout;
	
	void Awake () {
        timeout = GetComponent<TimeOut>();
		NGUITools.AddMissingComponent<WatchDog>(gameObject);
	}

	/// <summary>
	/// Lets OnDestroy remove the listener only if Start got far enough to add it.
	/// </summary>
	bool isStarted = false;

	IEnumerator Start(){
		var playerProfile = PlayerProfile.Instance;
		while(playerProfile.data == null)
			yield return null;

		isStarted = true;

		Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);
		Connect ();
	}

	void OnDestroy ()
	{
		if( isStarted )
		{
			Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnBattleFinished);
		}
	}

    /// <summary>
    /// Sets IsReconnecting so that the next room request carries the reconnect flag and the join
    /// broadcasts GAME_ROOM_RECONNECTED instead of GAME_ROOM_JOINED.
    /// </summary>
    public void Reconnect(float delaySeconds)
	{
		IsReconnecting = true;
		Connect();
	}
	
	/// <summary>
	/// Starts the game timeout and makes sure a game mode and battle config exist, then creates or
	/// joins the room.
	/// </summary>
	protected override void OnConnected(){
		ClientSession.OnBattleConnected();
		timeout.Begin("game_timeout");
		
		if(GameManager.NextGameMode == Common.EGameMode.None) { //If the scene was run directly instead of through an event (i.e. for training mode) just create a match against a bot
			GameManager.NextGameMode = Common.EGameMode.Ranked;
			GameManager.PlayAgainstBot = true;
			Common.Logger.LogWarning(string.Format("No Game Mode found, will create a {0} game against a bot.", GameManager.NextGameMode));
		}
		
		if(PhotonGameClient.BattleConfig == null){
			// dev scene
			PhotonGameClient.BattleConfig = new ServiceMessages.BattleConfig();
			var content = Content.Parser ?? MetaContentParser.Create();
			var sceneName = SceneManager.GetActiveScene().name;
			// Among the content scenes whose scene name matches the active scene, a random
			// non-negative int passed to ElementAtChecked picks one.
			var level = content.scenes.Select(kv => kv.Value).Where(s => s.scene == sceneName).ElementAtChecked(new System.Random().Next());
			PhotonGameClient.BattleConfig.sceneId = level.id;
			Common.Logger.LogWarning(string.Format("No BattleConfig found, using the current scene {0}, {1} was randomly chosen",sceneName, level.id));
		}
		else
		{
			UnityEngine.Debug.Log( string.Format("Fighting in scene {0}.",PhotonGameClient.BattleConfig.sceneId) );
		}
		
		// The room properties are the game mode, the team id, the battle config's string pairs
		// from SerializeAsStrings("cfg.") and, on a reconnect, a reconnect flag.
		var joinData = new Hashtable();
		joinData.Add("gamemode", GameManager.NextGameMode.ToString());
		joinData.Add("TeamId", TeamId);

		// Generated once and kept in the static, so a reconnect targets the same room.
		if(string.IsNullOrEmpty(RoomId))
			RoomId = Cryptography.GetRandomAlphanumericString(20);
		
		var roomData = new List<string>();
		byte maxPlayers = 2;
		foreach(var kv in PhotonGameClient.BattleConfig.SerializeAsStrings("cfg.")){
			joinData.Add(kv.Key, kv.Value);
		}				
		// A team id marks a co-op room: "Coop" is added to the lobby property list and up to 4
		// players may join instead of 2.
		if(!string.IsNullOrEmpty(TeamId)){
			roomData.Add("Coop");
			maxPlayers = 4;
		}
		if(IsReconnecting){
			joinData.Add("reconnect", IsReconnecting);
		}
		CreateJoinRoom(RoomId, roomData, joinData, maxPlayers);
	}

	protected override void OnRoomJoined(){
		base.OnRoomJoined();
		// Ending the timeout here means only a room join, not the master connection, completes the
		// game_timeout.
		timeout.End();
		if(IsReconnecting){
			Debug.LogWarning("PhotonGameClient.OnRoomJoined : Successfully reconnected");
            IsReconnecting = false;
			Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_RECONNECTED);
		}else{
			Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
		}
	}

	/// <summary>
	/// The base call sets IsError from the message first, so a disconnect with a cause before
	/// GameManager reports the game finished is broadcast as GAME_ON_ERROR; every other disconnect
	/// is broadcast as GAME_ON_DISCONNECT. GameManager.Instance must exist at this point.
	/// </summary>
	protected override void OnDisconnect(string message){
		ClientSession.OnBattleDisconnect();
		base.OnDisconnect(message);
		if(IsError && !GameManager.Instance.IsFinished) {
			ConnectionError.lastError = "game_disconnect";
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, message);
		}else{
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_DISCONNECT, message);
		}

		//Get rid of our current battle config, will set a new one in the below scene
		BattleConfig = null;
	}
	
	/// <summary>
	/// IsError is tested before the base call sets it, so only the first error after a reset is
	/// broadcast, while ClientSession is told of the disconnect on every call. lastError separates
	/// a failure inside a joined room ("game_disconnect") from a failure while connecting
	/// ("game_connect").
	/// </summary>
	protected override void OnError(string error){
		ClientSession.OnBattleDisconnect();
		if(IsError)
			return;
		base.OnError(error);
		if(IsConnected){
			ConnectionError.lastError = "game_disconnect";
			Disconnect();
		}else{
			ConnectionError.lastError = "game_connect";
		}
		timeout.End();
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, error);

		//Get rid of our current battle config, will set a new one in the below scene
		BattleConfig = null;
	}

	void OnBattleFinished(){
		ClientSession.OnBattleDisconnect();
	}
}
