/*
 * Keeps one lobby connection alive across scene reloads. Start asks an HTTP endpoint for the lobby
 * host and port, Connect opens a static socket client and sends a login, and replies are queued
 * under a lock and handled on the main thread from Update. The client, the message queue, the
 * coroutine handles and forceClientLogin are static, so a newly loaded instance reuses a live
 * connection instead of logging in again. Failures from the socket, the timeout coroutine or the
 * reachability poll go through onError, which only sets flags; Update then retries once, defers
 * while a battle runs, or raises a game error. ConnectionError holds the last error code and maps
 * it to localized dialog text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanesNetwork;
using ServiceMessages;
using System.IO;
using System;
using InGame.Utils;
using Common;
using game;
using UnityEngine.SceneManagement;

namespace Lanes {

  public class ClientSession : MonoBehaviour {
    public delegate void Callback(Message m);
    public Callback OnMessage = null;

    public delegate void CallbackSession();
    public CallbackSession OnSessionClosed = null;
    public CallbackSession OnSessionRestart = null;
    public string UserId {
      get;
      private set;
    }
    public static ClientSession instance { get; private set; }
    public bool localhost; // Developer use only
    public bool useCustomIP; // Developer use only
    public string customIP; // Developer use only

    /// <summary>
    /// True only when the static client exists and is connected and login has been accepted;
    /// IsClientLogged is set at the end of onLoginResponse after every check passes, or at once
    /// when Connect reuses a surviving client.
    /// </summary>
    public static bool IsConnected {
      get {
        return instance != null && client != null && client.IsConnected && instance.IsClientLogged;
      }
    }

    const bool enableProfiling = false;

    // Time in seconds between client refreshes.
    const float RELOAD_TIME_SECS = 30;
    // Time in seconds between client Ping.
    const float PING_TIME = 30;
    // Time in seconds to wait for server response attempt to reload.
    const float MAX_RESPONSE_TIME = 5;

    /// <summary>
    /// Fallback host and port; Start overwrites them only when the HTTP lookup succeeds.
    /// </summary>
    private string serverIP = "lobby.example";
    public int tcpPort = 50051;
    private string _errorMsg = String.Empty;
    /// <summary>
    /// Wait per step of TimeoutCoroutine; replaced by the content value once the download finishes.
    /// </summary>
    private float NETWORK_OPERATION_TIMEOUT = 5;

    private static string GetDeviceId() {
      return AndroidDeviceId.generateDeviceUniqueIdentifier();
    }

    private string DeviceId;
    public bool IsClientLogged = false;

    /// <summary>
    /// Filled by onReceive and drained by checkMessages; both touch it only inside lock(locker).
    /// Static, so queued replies outlive an instance and Connect clears them before a fresh login.
    /// </summary>
    private static Queue<Message> messages = new Queue<Message>();
    private static System.Object locker = new System.Object();

    private static LanesNetwork.AsynchronousClient client = null;

    /// <summary>
    /// Set when the lobby session must be rebuilt later, for example after a battle; the next Awake
    /// consumes it and disconnects so Start logs in again.
    /// </summary>
    private static bool forceClientLogin = false;
    private static bool clientResumed = false;
    private PhotonGameClient gameClient;
    private bool restartOnResume = false;
    
    private System.DateTime pausedTime;
    public bool isPaused { get; private set; }

    /// <summary>
    /// The server reply may carry chk and contentURLs, which onLoginResponse hands to the
    /// downloader.
    /// </summary>
    private string GetLoginString (string deviceId, string username) {
      UnityEngine.RuntimePlatform platform = UnityEngine.RuntimePlatform.Android;

      var obj = new Dictionary<string, object> {
        {"deviceId", deviceId},
        {"username", username},
        {"language", LocUtils.GetLanguage()},
        {"platform", platform},
        {"version", "1.4"},
        {"clientVersion", Application.version}
      };
      obj.Add("chk", Downloader.LoadContentChecksum());
      return MiniJSON.Json.Serialize(obj);
    }

    /// <summary>
    /// Each new instance claims instance, and Update disables any older copy. If a static client
    /// survived the scene load, its UserId is copied so onConnected and Connect can reuse the
    /// session.
    /// </summary>
    void Awake() {
      instance = this;

      Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
      Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);

      gameClient = FindObjectOfType<PhotonGameClient>();

      // Save the userId if we are restarting
      if (client != null)
      {
        UserId = client.UserId;
        Debug.Log("ClientSession.Awake : UserId=" + UserId);
      }
      clientResumed = false;

      // force relogin
      if (forceClientLogin)
      {
        forceClientLogin = false;
        Disconnect();
      }
    }

    IEnumerator Start() {
      string deviceId = GetDeviceId();
      BannedID.id = deviceId;

      string platform = "android";

      string serverURL = String.Format("http://{0}/{1}/{2}", localhost ? "127.0.0.1" : useCustomIP ? customIP : "lobby-proxy.example", platform, "1.4");
      WWW www = new WWW(serverURL);
      yield return www;
      Debug.Log("ClientSession.Start : serverURL: " + serverURL);

      if (string.IsNullOrEmpty(www.error)) {
        int responseCode = Downloader.getResponseCode(www);
        if (responseCode == 503) {
          onServerMaintenance();
        }
        else {
          string address = www.text;
          string[] tokens = address.Split(new char[] { ':' });
          if (tokens.Length > 1) {
            serverIP = tokens[0];
            tcpPort = Int32.Parse(tokens[1]);
          } else {
            serverIP = address;
          }
        }
      } else {
        Debug.LogError("ClientSession.Start : ERROR accessing serverURL: " + serverURL + " : " + www.error);
      }

      Debug.Log("ClientSession.Start : serverIP=" + serverIP + ", tcpPort=" + tcpPort);

      Connect(deviceId);
    }

    /// <summary>
    /// Callbacks and coroutines only set flags; this method acts on them on the main thread.
    /// onConnected runs only once UserId is non-empty, set by Awake, by Connect reuse or by
    /// ProfileLoaded, so a bare socket connect waits for the profile.
    /// </summary>
    void Update () {
      if (instance != null && instance != this) {
        gameObject.SetActive(false);
      }
      if (_isConnected && !String.IsNullOrEmpty(UserId)) {
        _isConnected = false;
        onConnected();
      }
      if (_stopTimeout) {
        _stopTimeout = false;
        StopCoroutine(timeoutCoroutine);
      }
      if (_stopCheckConnection) {
        if (checkConnection != null)
          StopCoroutine(checkConnection);
        checkConnection = null;
        _stopCheckConnection = false;
      }
      if (_isError) {
        _isError = false;
        onHandleError();
      }
      // Every Send resets pingTimer to PING_TIME, so a Ping goes out only after 30 idle seconds,
      // and the Ping itself rearms the timer.
      if (IsConnected) {
        if (pingTimer > 0) {
          pingTimer -= Time.deltaTime;
          if (pingTimer <= 0) {
            Send("Ping");
          }
        }
        if (responseTimer > 0) {
          responseTimer -= Time.deltaTime;
          if (responseTimer <= 0) {
          }
        }
      }
      checkMessages();
    }

    /// <summary>
    /// Only the active instance detaches its callbacks; the static client stays open so the next
    /// instance's Connect reattaches them in its reuse branch.
    /// </summary>
    void OnDestroy() {
      Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
      Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
      if (instance == this && client != null) {
        client.connectedCallback = null;
        client.receiveCallback = null;
        client.errorCallback = null;
      }
    }

    private float responseTimer;
    private float pingTimer;

    /// <summary>
    /// Pauses caused by purchase, login, service UI, help or ad overlays are ignored. A real pause
    /// records the time and flushes the profile. On resume, a pause of 30 s or more, or an error
    /// that arrived while paused (restartOnResume), triggers Restart; a 10 s pause with no error
    /// does nothing.
    /// </summary>
    void OnApplicationPause(bool pause) {
      Debug.Log("ClientSession.OnApplicationPause : pause=" + pause);
      if (pause) {
        bool isPauseToContinue =
          IAPManager.PurchaseInProgress
          || SocialManager.LoginInProgress
          || GameServicesManager.LoginInProgress
          || GameServicesManager.IsServicesUIOpen
          || HelpShiftManager.IsOpen
          || AdsController.IsPlaying;
        if (!isPaused && !isPauseToContinue) {
          isPaused = true;
          pausedTime = System.DateTime.Now;
          Send("ProfileFlush");
        }
      } else {
        if (isPaused) {
          isPaused = false;
          // restarts if substantial time has passed or a restart is pending
          if ((System.DateTime.Now - pausedTime).TotalSeconds >= RELOAD_TIME_SECS || restartOnResume) {
            // Read before Restart, while the BattleStarted marker still shows whether a battle was
            // running.
            TrackingClient.instance.battleInterrupted = PlayerPrefs.HasKey("BattleStarted");
            TrackingClient.instance.TrackStartSession();

            restartOnResume = false;
            clientResumed = true;
            Restart();
          }
        }
      }
    }

    void OnApplicationQuit() {
      Debug.Log("ClientSession.OnApplicationQuit");
      Disconnect();
    }

    /// <summary>
    /// Two paths. With no client it clears stale replies, arms the timeout, creates the client and
    /// sends LoginExtended on connect, then sets _isConnected for Update. With a surviving client
    /// it adopts its UserId, marks the session logged in, reattaches callbacks and broadcasts a
    /// refresh without logging in again.
    /// </summary>
    void Connect (string deviceId) {
      DeviceId = deviceId;
      if (client == null) {
        IsClientLogged = false;

        messages.Clear();
        timeoutCoroutine = TimeoutCoroutine();
        StartCoroutine(timeoutCoroutine);
        client = new LanesNetwork.AsynchronousClient(tcpPort, onReceive, onError);
        client.serverIP = serverIP;
        string username = LocUtils.Localize("TID_YOU");
        string loginString = GetLoginString(deviceId, username);
        client.StartClient(() => {
          Send("LoginExtended", loginString);
          client.connectedCallback = null;
          _isConnected = true;
        });
        Debug.Log("Client is started");
      } else {
        UserId = client.UserId;
        IsClientLogged = true;
        Debug.Log("ClientSession.Connect : reusing UserId=" + UserId);
        client.receiveCallback = onReceive;
        client.errorCallback = onError;
        Messenger.Broadcast(MessengerEventsEnum.SESSION_REFRESH);
      }
    }

    /// <summary>
    /// Nulling the static client makes the next Connect build a new one; until then Send drops
    /// messages.
    /// </summary>
    private void Disconnect() {
      if (client != null)
        client.ShutdownClient();
      client = null;
    }

    /// <summary>
    /// Polls every frame until all content is downloaded, then stops the timeout that onConnected
    /// armed, so that timeout covers login through download. A reconnect is reported as a success
    /// and OnSessionRestart fires. A BattleStarted key that is still present means
    /// OnBattleDisconnect never ran, so the interrupted battle is reported to the server.
    /// </summary>
    private IEnumerator WaitContentAndStartSession() {
      while (!Downloader.AllDownloaded) {
        yield return null;
      }
      Debug.Log("Content downloaded.");
      NETWORK_OPERATION_TIMEOUT = Content.Globals.GetFloat("NETWORK_OPERATION_TIMEOUT");

      StopCoroutine(timeoutCoroutine);
      Messenger.Broadcast(MessengerEventsEnum.CONTENT_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);
      if (_isReconnecting) {
        _isReconnecting = false;
        string eventName = "game_error";
        Dictionary<string, string> customParameters = new Dictionary<string, string>();
        customParameters.Add("error_id", ConnectionError.ERROR_LOBBY_RECONNECT_SUCCESS);
        customParameters.Add("error_details", String.Empty);
        customParameters.Add("is_connected", ConnectionError.IsConnected.ToString());
        TrackingClient.trackCustomEvent(eventName, customParameters);

        if (OnSessionRestart != null) {
          OnSessionRestart();
        }
      }

      // check last battle and resend if it was interrupted
      if (PlayerPrefs.HasKey("BattleStarted")) {
        string battleStarted = PlayerPrefs.GetString("BattleStarted");
        PlayerPrefs.DeleteKey("BattleStarted");

        // send that battle was terminated abruptly
        Debug.LogWarning("ClientSession : last battle was interrupted with no error : " + battleStarted);
        Send("battleInterrupted", battleStarted);
      }
      // Reaches OnSessionStart handlers on this GameObject and its children.
      BroadcastMessage("OnSessionStart", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Parameters are appended to the message in the given order.
    /// </summary>
    public void Send(string type, params object[] parameters) {
      Message message = Message.Create(type);
      foreach (object p in parameters) {
        message.Add(p);
      }
      Send(message);
    }

    /// <summary>
    /// Silently dropped when there is no client. Each send rearms both the ping and the response
    /// timers.
    /// </summary>
    public void Send(Message m) {
      if (client == null) {
        return;
      }
      GameRequest req = m.ToGameRequest();
      MemoryStream stream = new MemoryStream();
      var model = new GameProtoSerializer();
      model.Serialize(stream, req);
      client.Send(stream.ToArray());
      pingTimer = PING_TIME;
      responseTimer = MAX_RESPONSE_TIME;
    }

    /// <summary>
    /// Replaces the login timeout with a fresh one and starts the reachability poll before waiting
    /// for content.
    /// </summary>
    private void onConnected() {
      StopCoroutine(timeoutCoroutine);
      Debug.Log("Session started.");
      timeoutCoroutine = TimeoutCoroutine();
      StartCoroutine(timeoutCoroutine);
      checkConnection = CheckConnection();
      StartCoroutine(checkConnection);

      StartCoroutine(WaitContentAndStartSession());
    }

    /// <summary>
    /// Only decodes and queues the reply; checkMessages does the handling on the next Update.
    /// </summary>
    private void onReceive (byte[] bytes) {
      MemoryStream stream = new MemoryStream(bytes);
      var model = new GameProtoSerializer();
      GameReply reply = (GameReply)model.Deserialize(stream, null, typeof(GameReply));
      lock (locker) {
        messages.Enqueue(new Message(reply));
      }
    }

    /// <summary>
    /// Drops the connection at once, but stopping coroutines and recovering are left to Update
    /// through flags. While paused, recovery is deferred to resume. During an intentional Restart
    /// no error is raised, so the reload is not treated as a reconnect.
    /// </summary>
    private void onError(string message) {
      Debug.Log("ClientSession.onError : " + message);

      if (_isRestarting) {
        Debug.Log("ClientSession.onError : client is restarting...");
      }
      if (localhost) {
        Debug.LogError("The error happened while having 'localhost' enabled, was that intended?");
      }

      _stopTimeout = true;
      _stopCheckConnection = true;
      Disconnect();

      if (isPaused) {
        restartOnResume = true;
      } else {
        // prevents automatic recconect while restarting on purpose
        if (!_isRestarting) {
          // signals that the connection had problems
          _isError = true;
          _errorMsg = message;
        }
      }

      // reset battle state
      PhotonGameClient.RoomId = string.Empty;
    }

    /// <summary>
    /// Three outcomes. If a battle connection is live, the lobby is rebuilt at the next Awake. On a
    /// first failure one reconnect is attempted with the stored DeviceId. If the failure comes
    /// while that attempt is still pending, the attempt is given up and GAME_ON_ERROR carries the
    /// saved message. WaitContentAndStartSession clears _isReconnecting when the attempt succeeds.
    /// </summary>
    private void onHandleError() {
      // check if is in battle and if should restart later
      if (gameClient != null && gameClient.IsConnected) {
        Debug.LogWarning("Client disconnected from Lobby, will reconnect after battle");
        forceClientLogin = true;
      } else if (!_isReconnecting) {
        Debug.LogWarning("Client disconnected, attempting reconnection...");
        // attempt reconnection
        _isReconnecting = true;
        client = null;
        Connect(DeviceId);
      } else {
        // finished reconnection attempt
        if (_isReconnecting) {
          _isReconnecting = false;
          if (ConnectionError.lastError == ConnectionError.ERROR_LOBBY_CONNECT)
            ConnectionError.lastError = ConnectionError.ERROR_LOBBY_RECONNECT_FAILED;
          Debug.LogWarning("Client reconnection failed!");
        }
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, _errorMsg);
      }
    }

    /// <summary>
    /// Storing the id on the static client lets later instances recover it in Awake or Connect;
    /// setting UserId also lets Update run onConnected.
    /// </summary>
    private void ProfileLoaded() {
      UserId = PlayerProfile.Instance.data.pub.id;
      client.UserId = UserId;
      Debug.Log("ClientSession.ProfileLoaded : UserId=" + UserId);
    }

    private void LanguageChanged(string language) {
      Send("ProfileSetLanguage", LocUtils.GetLanguage());
    }

    /// <summary>
    /// Any reply zeroes responseTimer. A LoginResponse or a Received message ends the drain for
    /// this frame, and the remaining replies wait for the next Update. Notice, maintenance,
    /// checksum and logout messages are handled here and still passed on to OnMessage.
    /// </summary>
    private void checkMessages () {
      lock (locker) {
        while (messages.Count > 0) {
          responseTimer = 0;
          Message message = messages.Dequeue();
          if (message.Type == "LoginResponse") {
            onLoginResponse(message);
            return;
          }
          if (message.Type == "ChecksumUpdated") {
            onChecksumUpdated(message.GetString(0), message.GetString(1));
          } else if (message.Type == "Notice") {
            onServerNotice(message.GetString(0));
          } else if (message.Type == "ServerMaintenance") {
            onServerMaintenance();
          } else if (message.Type == "Received") {
            return;
          } else if (message.Type == "AccountOldSessionLogout") {
            onSessionLogout();
          }
          if (OnMessage == null) {
            Debug.LogWarning("No Message handler set for " + message.Type + " for " + DeviceId);
          } else {
            OnMessage(message);
          }
        }
      }
    }

    /// <summary>
    /// Checks run in order: a server error forces a relogin and raises a game error; a version
    /// mismatch, or any clientVersion key at all, raises the forced-update path; only after both
    /// pass are the game address and content handled and the session marked logged in.
    /// </summary>
    private void onLoginResponse (Message message) {
      Debug.Log("Login response: " + message.GetString(0));
      var obj = MiniJSON.Json.Deserialize(message.GetString(0)) as Dictionary<string, object>;

      // check if there was an error
      if (obj.ContainsKey("error")) {
        forceClientLogin = true;
        ConnectionError.lastError = ConnectionError.ERROR_LOBBY_CONNECT;
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, obj["error"].ToString());
        return;
      }

      // check if was client update needed
      string updateRequiredVersion = null;
      if (obj.ContainsKey("version")) {
        string version = obj["version"].ToString();
        if ("1.4" != version) {
          Debug.LogWarning("Expected version: 1.4, Server version: " + version);
          updateRequiredVersion = version;

          _stopTimeout = true;
          _oldVersion = true;
        }
      }
      if (obj.ContainsKey("clientVersion")) {
        string actualVersion = obj["clientVersion"].ToString();
        Debug.Log("Expected client version: " + Application.version + ", actual version: " + actualVersion);
        updateRequiredVersion = actualVersion;

        _stopTimeout = true;
        _oldVersion = true;
      }
      if (_oldVersion) {
        string updateBody = LocUtils.Localize("TID_NEW_UPDATE_FORCED", updateRequiredVersion);
        ConnectionError.lastError = ConnectionError.ERROR_CLIENT_UPDATE;
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_OLD_VERSION, updateBody);
        return;
      }

      // check if was game server update needed
      if (obj.ContainsKey("gameURLs")) {
        // Only the first URL is used; an empty list keeps the current address.
        List<object> gameURLs = obj["gameURLs"] as List<object>;
        if (gameURLs.Count > 0) {
          PhotonBaseClient.MasterAddress = gameURLs[0].ToString();
        }
      }

      // check if content check is needed
      if (obj.ContainsKey("chk") && obj.ContainsKey("contentURLs")) {
        Dictionary<string, object> chk = obj["chk"] as Dictionary<string, object>;
        Dictionary<string, object> contentURLs = obj["contentURLs"] as Dictionary<string, object>;
        StartCoroutine(
          Downloader.DownloadFromURLs(chk, contentURLs)
        );
      } else {
        StartCoroutine(
          Downloader.Download()
        );
      }

      IsClientLogged = true;
    }

    /// <summary>
    /// Returns early when Downloader reports that no update is needed. A change to the localization
    /// file alone, or any change while in a Battle_ scene, only schedules a relogin for the next
    /// Awake; other changes flush the profile and show the content-update notice.
    /// </summary>
    public void onChecksumUpdated(string filename, string checksum) {
      Debug.LogWarning("ClientSession.onChecksumUpdate : filename=" + filename + ", checksum=" + checksum);
      if (!Downloader.onChecksumUpdated(filename, checksum))
        return;

      // skip restart if it's the localization only
      if (filename != "localization.tsv.gz" && !SceneManager.GetActiveScene().name.StartsWith("Battle_")) {
        Send("ProfileFlush");
        _contentUpdate = true;
        string content_body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
        ConnectionError.lastError = ConnectionError.ERROR_CONTENT_UPDATE;
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, content_body);
      } else {
        forceClientLogin = true;
      }
    }

    /// <summary>
    /// Drops the connection and shows a fixed maintenance text.
    /// </summary>
    public void onServerMaintenance () {
      Disconnect();
      string content_body = "Maintenance break";
      ConnectionError.lastError = ConnectionError.ERROR_SERVER_MAINTENANCE;
      Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, content_body);
    }

    /// <summary>
    /// Outside Battle_ scenes the notice is shown now; during a battle only a relogin is scheduled.
    /// </summary>
    public void onServerNotice(string message) {
      if (!SceneManager.GetActiveScene().name.StartsWith("Battle_")) {
        Send("ProfileFlush");
        ConnectionError.lastError = ConnectionError.ERROR_SERVER_NOTICE;
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, message);
      } else {
        forceClientLogin = true;
      }
    }

    /// <summary>
    /// Shows the logout notice with an empty body outside battles; in a battle it defers to a
    /// relogin.
    /// </summary>
    public void onSessionLogout() {
      if (!SceneManager.GetActiveScene().name.StartsWith("Battle_")) {
        ConnectionError.lastError = ConnectionError.ERROR_SESSION_LOGOUT;
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_SERVER_NOTICE, String.Empty);
      } else {
        forceClientLogin = true;
      }
    }

    /// <summary>
    /// Listeners hear of the close first; forceClientLogin makes the reloaded scene log in afresh.
    /// </summary>
    public void RestartClient() {
      if (OnSessionClosed != null)
        OnSessionClosed();

      forceClientLogin = true;
      Restart();
    }

    /// <summary>
    /// After a version rejection it opens the store instead of reloading. Otherwise _isRestarting
    /// stops onError from starting a reconnect during the disconnect, and loading GameFlow brings a
    /// new instance whose Awake and Start connect again.
    /// </summary>
    public void Restart() {
      Debug.Log("ClientSession.Restart");
      if (_oldVersion) {
        _oldVersion = false;
        StartCoroutine(UpdateClient());
      } else {
        _isRestarting = true;
        if (_contentUpdate) {
          _contentUpdate = false;
          Disconnect();
        }
        Disconnect();
        SceneManager.LoadScene("GameFlow");
      }
    }

    /// <summary>
    /// Uses updateURL from the JSON when the fetch succeeds and contains it, and opens the built-in
    /// store address otherwise.
    /// </summary>
    IEnumerator UpdateClient () {
      string updateUrl = "market://details?id=com.example.lanes";
      string verifyVersionUrl = "http://lobby-proxy.example/lanes.json";
      WWW www = new WWW(verifyVersionUrl);
      yield return www;

      if (string.IsNullOrEmpty(www.error)) {
        Dictionary<string, object> responseObj = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
        if (responseObj != null && responseObj.ContainsKey("updateURL")) {
          updateUrl = responseObj["updateURL"].ToString();
        }
      }
      Application.OpenURL(updateUrl);
    }

    /// <summary>
    /// Written by callbacks and coroutines, consumed and reset in Update.
    /// </summary>
    private bool _isConnected,
                 _isError,
                 _isRestarting,
                 _isReconnecting;
    private bool _oldVersion,
                 _contentUpdate;

    bool _stopTimeout,
        _stopCheckConnection;

    /// <summary>
    /// Handles kept so Update can stop the running timeout and reachability coroutines when onError
    /// sets the stop flags.
    /// </summary>
    private static IEnumerator timeoutCoroutine,
                               checkConnection;

    /// <summary>
    /// Three waits of NETWORK_OPERATION_TIMEOUT; at 5 s, warnings come at 5, 10 and 15 s, then a
    /// lobby_timeout error. It must be stopped before that point to keep a healthy session alive.
    /// </summary>
    private IEnumerator TimeoutCoroutine() {
      for (var i = 0; i < 3; i++) {
        yield return new WaitForSeconds(NETWORK_OPERATION_TIMEOUT);
        Debug.LogWarning(String.Format("Connection timeout warning {0} {1}", i + 1, DateTime.Now.ToLongTimeString()));
      }
      Debug.LogWarning("Disconnecting " + DateTime.Now.ToShortTimeString());

      ConnectionError.lastError = ConnectionError.ERROR_LOBBY_TIMEOUT;
      onError("Connection timeout");
    }

    /// <summary>
    /// Starts a fresh copy of itself every 5 s while a client exists, and ends quietly once the
    /// client is gone; losing reachability raises the no-internet error.
    /// </summary>
    private IEnumerator CheckConnection() {
      if (client != null) {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
          ConnectionError.lastError = ConnectionError.ERROR_LOBBY_NO_INTERNET;
          onError("Connection lost");
        } else {
          yield return new WaitForSeconds(5);
          checkConnection = CheckConnection();
          StartCoroutine(checkConnection);
        }
      }
    }

    /// <summary>
    /// Marks a running battle; the key survives a crash, so the next session start can report it.
    /// </summary>
    public static void OnBattleConnected() {
      Debug.Log("ClientSession.OnBattleConnected ...");
      PlayerPrefs.SetString("BattleStarted", StringDate.String(DateTime.Now));
    }

    /// <summary>
    /// Clearing the marker on a clean battle end keeps WaitContentAndStartSession from reporting
    /// it.
    /// </summary>
    public static void OnBattleDisconnect() {
      Debug.Log("ClientSession.OnBattleDisconnect ... clientResumed=" + clientResumed);
      PlayerPrefs.DeleteKey("BattleStarted");
    }

  }
}

/// <summary>
/// lastError is a shared static code set wherever a failure is detected and read by GetErrorText.
/// </summary>
public class ConnectionError {
  public const string ERROR_UNSPECIFIED = "generic";
  public const string ERROR_LOBBY_CONNECT = "lobby_connect";
  public const string ERROR_LOBBY_DISCONNECT = "lobby_disconnect";
  public const string ERROR_LOBBY_TIMEOUT = "lobby_timeout";
  public const string ERROR_LOBBY_NO_INTERNET = "lobby_no_internet";
  public const string ERROR_LOBBY_RECONNECT_SUCCESS = "lobby_reconnect_success";
  public const string ERROR_LOBBY_RECONNECT_FAILED = "lobby_reconnect_failed";
  public const string ERROR_MATCHMAKING = "matchmaking";
  public const string ERROR_GAME_CONNECT = "game_connect";
  public const string ERROR_GAME_DISCONNECT = "game_disconnect";
  public const string ERROR_GAME_TIMEOUT = "game_timeout";
  public const string ERROR_GAME_START_TIMEOUT = "game_start_timeout";
  public const string ERROR_GAME_PING_TIMEOUT = "game_ping_timeout";
  public const string ERROR_GAME_RECONNECT_SUCCESS = "game_reconnect_success";
  public const string ERROR_CLIENT_UPDATE = "client_update";
  public const string ERROR_CONTENT_UPDATE = "content_update";
  public const string ERROR_CONTENT_DOWNLOAD = "content_download";
  public const string ERROR_FIGHT_DOWNLOAD = "fight_download";
  public const string ERROR_FIGHT_PROFILE = "fight_profile";
  public const string ERROR_SERVER_NOTICE = "server_notice";
  public const string ERROR_SERVER_MAINTENANCE = "server_maintenance";
  public const string ERROR_SESSION_LOGOUT = "session_logout";

  public static string lastError;

  /// <summary>
  /// Checks only device reachability, not the lobby socket.
  /// </summary>
  public static bool IsConnected {
    get {
      return Application.internetReachability != NetworkReachability.NotReachable;
    }
  }

  /// <summary>
  /// Content, fight, client-update and server-notice codes take precedence. Then, if the device is
  /// reachable, connect and maintenance codes get the maintenance texts and everything else,
  /// including session_logout, the connection text; when unreachable every remaining code gets the
  /// generic text. The button reads update only for client_update.
  /// </summary>
  public static void GetErrorText(out string title, out string body, out string button) {
    if (lastError == ERROR_CONTENT_UPDATE || lastError == ERROR_FIGHT_PROFILE || lastError == ERROR_FIGHT_DOWNLOAD) {
      title = LocUtils.Localize("TID_ERROR_TITLE");
      body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
    } else if (lastError == ERROR_CLIENT_UPDATE) {
      title = LocUtils.Localize("TID_NEW_UPDATE_FORCED_TITLE");
      body = LocUtils.Localize("TID_NEW_UPDATE_FORCED");
    } else if (lastError == ERROR_SERVER_NOTICE) {
      title = LocUtils.Localize("TID_ERROR_TITLE");
      body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
    } else if (IsConnected) {
      if (lastError == ERROR_LOBBY_CONNECT || lastError == ERROR_GAME_CONNECT) {
        title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_MAINTENANCE");
        body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_MAINTENANCE");
      } else if (lastError == ERROR_SERVER_MAINTENANCE) {
        title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_MAINTENANCE");
        body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_MAINTENANCE_BLOCK");
      } else {
        title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_CONNECTION");
        body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_CONNECTION");
      }
    } else {
      title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_GENERIC");
      body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_GENERIC");
    }
    if (lastError == ERROR_CLIENT_UPDATE)
      button = LocUtils.Localize("TID_NEW_VERSION_BUTTON_UPDATE");
    else
      button = LocUtils.Localize("TID_RELOAD");
  }
}
