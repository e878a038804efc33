/*
 * Keeps one scene-wide copy of the player's profile in step with the server session. Start waits
 * until the session is connected, subscribes to its events, sends a reward check and then asks for
 * the profile. The server's loaded message is parsed into a static cache, copied into data and
 * announced with a PROFILE_LOADED broadcast. A closed or restarted session clears the cache, so
 * the next request goes back to the server.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections;
using Lanes;

public class PlayerProfile : MonoBehaviour {

	#region inspector
	#endregion

	#region properties

	public PlayerProfileData data { get; private set; }
	public static PlayerProfile Instance { get; private set; }
	public static bool IsLoaded {get{ return Instance != null && Instance.data != null;}}

	#endregion

	#region private members

	/// <summary>
	/// Static, so a later instance reuses an already parsed profile without asking the server
	/// again; null means it must be requested.
	/// </summary>
	static PlayerProfileData s_data;

	#endregion

	#region unity methods

	private void Awake () {
		Instance = this;
	}

	IEnumerator Start () {
		while (!ClientSession.IsConnected)
			yield return null;
		yield return new WaitForSeconds (0.5f);
		ClientSession.instance.OnMessage += OnServerMessage;
		ClientSession.instance.OnSessionClosed += OnSessionClosed;
		ClientSession.instance.OnSessionRestart += OnSessionStarted;
		ClientSession.instance.Send(Model.Profile.CHECK_REWARD);
		RequestProfile ();
	}

	void OnDestroy () {
		if (ClientSession.instance != null) {
			ClientSession.instance.OnMessage -= OnServerMessage;
			ClientSession.instance.OnSessionClosed -= OnSessionClosed;
			ClientSession.instance.OnSessionRestart -= OnSessionStarted;
		}
	}

	void OnSessionClosed () {
		s_data = null;
	}

	void OnSessionStarted () {
		s_data = null;
		RequestProfile ();
	}
		
	void RequestProfile () {
		if (s_data == null) {
			Debug.Log ("Requesting Profile");
			ClientSession.instance.Send(Model.Profile.REQUEST);
		} else {
			OnDataLoaded ();
		}
	}

	void OnDataLoaded () {
		data = s_data;
		Messenger.Broadcast(MessengerEventsEnum.PROFILE_LOADED);
	}

	void OnServerMessage (Message m) {
		if (m.Type == Model.Profile.LOADED) {
            Debug.Log("Profile Loaded");

            s_data = new PlayerProfileData ();
			s_data.ParseFromMessage (m);

			OnDataLoaded ();
		}
	}

	#endregion

	#region public methods

	public void Save () {
		Message m = Message.Create(Model.Profile.SAVE);
		data.Serialize (m);
		ClientSession.instance.Send (m);
	}

	public void SaveAll () {
		Message m = Message.Create(Model.Profile.SAVE_ALL);
		data.Serialize (m);
		ClientSession.instance.Send (m);
	}

	/// <summary>
	/// Clears only the cache; data keeps the old profile until a loaded message arrives and
	/// replaces it.
	/// </summary>
	public void Refresh() {
		ClientSession.instance.Send(Model.Profile.REFRESH);
		s_data = null;
	}
	#endregion
}
