/*
 * Sends game analytics through one long-lived instance. Awake keeps the first component alive
 * across scenes and hooks Unity's log stream. Once content and the player profile are available,
 * InitTracking builds the shared static Tracking object and starts a session. The static track*
 * helpers build string-keyed parameter dictionaries from the current profile and pass them to
 * trackCustomEvent. That method forwards them only after start_session has been sent; until then
 * it parks them in the static eventsQueue, which TrackStartSessionCoroutine drains afterwards.
 * Every static helper goes through instance, so Awake must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrackingClient : MonoBehaviour
{
    /// <summary>
    /// Set to the first component that wakes; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static TrackingClient instance = null;

    /// <summary>
    /// Stays null until InitTracking runs, so the pause, friends and tutorial handlers check it
    /// before use.
    /// </summary>
    private static Tracking Tracking;

    /// <summary>
    /// Raised when a QuestsNow request goes out and cleared by OnMsgServerTime;
    /// trackTimedCustomEventImpl polls it once per frame.
    /// </summary>
    private bool waitingForServerTime = false;

    /// <summary>
    /// Holds the server time parsed from the first argument of the QuestsNow reply; it is read once
    /// the flag above drops.
    /// </summary>
    private DateTime serverTime;

    /// <summary>
    /// ProfileLoaded runs from Start and again on every PROFILE_LOADED; this flag lets InitTracking
    /// start only once.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// Marks a session start that was put off until friends load, so that FriendsRefresh can retry
    /// it.
    /// </summary>
    private bool trackingStartSession = false;

    /// <summary>
    /// Stays false until start_session is sent; until then custom events are queued and revenue
    /// events are dropped.
    /// </summary>
    private bool isTrackingStarted = false;

    /// <summary>
    /// Profile captured by InitTracking and read later by the start_session event.
    /// </summary>
    private ServiceMessages.PlayerProfileData profile;

    /// <summary>
    /// Counts errors keyed by their stack trace cut to 512 characters, so each distinct trace can
    /// be reported a limited number of times.
    /// </summary>
    private Dictionary<string, int> errorsCount = new Dictionary<string, int>();

    /// <summary>
    /// Only the first session of the process reports the push LaunchType; later sessions report
    /// "default".
    /// </summary>
    private bool firstStartSession = true;

    // Events before start_session should be sent after start_session event, and I don't know it's session timestamp, so I'll send it here
    private static List<TrackingEvent> eventsQueue = new List<TrackingEvent>();

    /// <summary>
    /// The next start_session reads this once: it adds the nyicris flag and resets it.
    /// </summary>
    public bool battleInterrupted { get; set; }

    /// <summary>
    /// Set in Awake and sent as om_platform with start_session.
    /// </summary>
    public static string Platform { get; private set; }

    /// <summary>
    /// A duplicate returns right after Destroy, so only the first instance registers the log
    /// handler and sets Platform.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        OmniataSDK.Omniata omniata = gameObject.AddMissingComponent<OmniataSDK.Omniata>();
        omniata.startManually = true;

        // Keeps the instance, its running coroutines and its hooks alive across scene loads.
        DontDestroyOnLoad(gameObject);
        // Routes every Unity log message to handleUnityLog; only errors and exceptions are acted
        // on there.
        Application.logMessageReceived += handleUnityLog;

        if (Application.platform == RuntimePlatform.Android)
        {
            Platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Platform = "ios";
        }
        else
        {
            Platform = "other";
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Called directly in case the profile loaded before the listener below was registered.
        ProfileLoaded();
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
        Messenger<string>.AddListener(MessengerEventsEnum.TUTORIAL_COMPLETED, TutorialCompleted);
    }

    // Client became instance only after finished first tutorial (PlayerProfile loaded) so OnDestroy will be called if some exit will occur without profile being loaded (very rare case)
    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
        Messenger<string>.RemoveListener(MessengerEventsEnum.TUTORIAL_COMPLETED, TutorialCompleted);
    }

    /// <summary>
    /// On resume, a load event goes out only if tracking has already been built.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // App goes background, but doesn't die
            // Currently , OMN generates both start_session and load events when Omniata instance is initialized
            // Thus, there is no need to send start_session and load here now.
        }
        else
        {
            // App resumes, but wasn't first started
            if (Tracking != null) Tracking.trackLoadEvent();
        }
    }

    void ProfileLoaded()
    {
        // Both conditions are needed: the profile must exist and initialization must not have
        // started yet.
        if (!isInitialized && PlayerProfile.Instance.data != null)
        {
            StartCoroutine(InitTracking());
            // Set straight after StartCoroutine, so repeated PROFILE_LOADED events while the
            // coroutine waits don't start a second one.
            isInitialized = true;
        }
    }


    private void handleUnityLog(string logString, string stackTrace, LogType type)
    {
        // Log types other than Error and Exception match no case and are ignored.
        switch (type)
        {
            case LogType.Error:
            case LogType.Exception:
                // The error tracking is turned off by default, and it should be turned on by Gameserver
                if (Lanes.Content.Globals != null && Lanes.Content.Globals.GetInt("OMNIATA_TRACK_ERRORS") <= 0)
                {
                    return;
                }

                // While Globals is still null the gate above doesn't apply, so early errors are
                // tracked and queued. Example: an 800-character trace is keyed by its first 512
                // characters, so traces that differ only after that share one counter.
                string trace = stackTrace.Length <= 512 ? stackTrace : stackTrace.Substring(0, 512);
                if(!errorsCount.ContainsKey(trace))
                {
                    errorsCount.Add(trace, 0);
                }
                // The counter keeps rising past the cap; only the send below is limited.
                errorsCount[trace] ++;

                // Sending error limited by 50 times to avoid possible data artifacts
                if (errorsCount[trace] <= 50)
                {
                    // Goes through trackCustomEvent, so errors logged before the session starts
                    // wait in eventsQueue.
                    trackCustomEvent(
                        "client_error",
                        Tracking.Parameters(
                            "error_id", type.ToString(),
                            "error_details", logString,
                            "stack_trace", trace));
                }
                break;
        }
    }


    /// <summary>
    /// Joins the entries as "key: value" lines into one form field named body, posts it, and yields
    /// until the request finishes.
    /// </summary>
    IEnumerator SendToOurServer(Dictionary<string, string> dic)
    {
        WWWForm form = new WWWForm();
        string body = string.Empty;
        foreach (var kv in dic)
            body += kv.Key + ": " + kv.Value + "\n";
        form.AddField("body", body);
        var www = new WWW("http://errors.example:81/error", form);
        yield return www;
    }


    private void FriendsRefresh()
    {
        // Runs only when TrackStartSession deferred itself while waiting for friends.
        if (Tracking != null && trackingStartSession)
        {
            TrackStartSession();
        }
    }


    private void TutorialCompleted(string tutorialId)
    {
        // Only the CongratsEndTutorial id is forwarded; other tutorial completions are ignored.
        if (tutorialId == "CongratsEndTutorial" && Tracking != null)
        {
            Tracking.trackTutorialComplete(tutorialId);
        }
    }

    /// <summary>
    /// Polls once per frame for content, then for profile data. The enable flags read from Globals
    /// count as on only when they equal 1.
    /// </summary>
    IEnumerator InitTracking()
    {
        // Waiting for Content loading to appear (because useSandBox setting is stored there and needed on Initialize)
        while (!Lanes.Content.Downloaded)
        {
            yield return null;
        }

        // Waiting for PlayerProfile.Instance to appear (because UID is needed on Initialize)
        while (PlayerProfile.Instance.data == null)
        {
            yield return null;
        }

        profile = PlayerProfile.Instance.data;
        Debug.Log("TrackingClient.ProfileLoaded : initializing...");

        Tracking = new Tracking();
        Tracking.OmniataEnabled = Lanes.Content.Parser.Globals.GetInt("OMNIATA_ENABLED") == 1;
        Tracking.AppsFlyerEnabled = Lanes.Content.Parser.Globals.GetInt("APPSFLYER_ENABLED") == 1;
        Tracking.Initialize(PlayerProfile.Instance.data.pub.id);

        // Sometimes it crashes Omniata without delay in Initialize()
        yield return new WaitForSeconds(0.5f);
        // Must follow Initialize; the half-second waits keep the three Initialize calls apart in
        // time.
        Tracking.InitializeLoad();

        // Sometimes it crashes Omniata without delay in InitializeLoad()
        yield return new WaitForSeconds(0.5f);
        Tracking.InitializeAlias();

        // The session is started only after all three initialization steps.
        TrackStartSession();
    }

    private bool FinishedTutorialBattles()
    {
        // Tutorial progress decides whether session start must wait for the friends list.
        return Tutorial.Instance.IsTutorialCompleted("ThirdBattle");
    }

    public void TrackStartSession()
    {
        // The flag is set first, so an early return leaves it raised for FriendsRefresh to retry.
        // Players still in the tutorial battles never wait for friends.
        trackingStartSession = true;
        // Friends are not loaded yet, wait
        if (FinishedTutorialBattles() && (FriendsManager.Instance == null || !FriendsManager.Instance.FriendsLoaded))
            return;

        // Each call that gets this far starts its own coroutine and sends its own start_session.
        trackingStartSession = false;
        StartCoroutine(TrackStartSessionCoroutine());
    }

    private IEnumerator TrackStartSessionCoroutine()
    {
        // Stays "none" when the request errors, or when the response has no object with a non-null
        // country.code.
        string country_code = "none";

        // Test on Android real device revealed that on client internet loss, www will return empty error-less text.
        WWW www = new WWW("http://geoip.nekudo.com/api");

        yield return www;

        // An empty error-free body falls through the dict null check and leaves "none".
        if (string.IsNullOrEmpty(www.error))
        {
            var dict = Lanes.MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
            var country = (dict != null && dict.ContainsKey("country")) ? dict["country"] as Dictionary<string, object> : null;
            if (country != null && country.ContainsKey("code") && country["code"] != null)
            {
                country_code = country["code"].ToString();
            }
        }

        if (profile == null)
        {
            // Leaving here sends no start_session, so isTrackingStarted stays false and custom
            // events keep queuing.
            yield break;
        }

        int level = Model.Profile.GetLevel(profile, Lanes.Content.Parser);
        int friendsCount = 0;
        if (FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded)
        {
            friendsCount = FriendsManager.Instance.Friends.Count;
        }
        string notificationType = PushNotificationClient.Instance != null && firstStartSession ? PushNotificationClient.Instance.LaunchType : "default";
        bool notificationActive = PushNotificationClient.Instance != null && PushNotificationClient.Instance.HasDeviceToken;
        // Cleared only after the profile check, so an aborted attempt still counts as the first
        // session.
        firstStartSession = false;
        // characters_unlocked counts units with level above zero. Currencies are summed
        // quantities: tokens of 3 and 5 give "8".
        Dictionary<string, string> parameters = Tracking.Parameters(
            "om_platform", Platform,
            "country_code", country_code,
            "user_level", level.ToString(),
            "friends_count", friendsCount.ToString(),
            "current_rank", profile.pub.rank.ToString(),
            "elo", profile.pub.elo.ToString(),
            "session_number", profile.numSessions.ToString(),
            "characters_unlocked", (from o in profile.units where o.level > 0 select o).Count().ToString(),
            "is_spender", (!profile.has_purchased) ? bool.FalseString : bool.TrueString,
            "last_spent_date", (!profile.has_purchased) ? "never" : profile.last_purchase.ToString(),
            "currency_gems", profile.gems.ToString(),
            "currency_tokens", (from o in profile.tokens select o.quantity).Sum().ToString(),
            "currency_materials", (from o in profile.materials select o.quantity).Sum().ToString(),
            "unlock_preset", profile.unlock_preset.ToString(),
            "notification_type", notificationType,
            "notification_active", notificationActive ? bool.TrueString : bool.FalseString);
        if (battleInterrupted)
        {
            // Reset before the flag is added, so one interruption marks exactly one session.
            battleInterrupted = false;
            
            parameters.Add("nyicris", bool.TrueString);
        }
        if (profile.pub.clan != null)
        {
            parameters.Add("clan_id", profile.pub.clan.id);
        }

        // The custom start_session event with the profile snapshot goes out before the SDK's own
        // session call.
        Tracking.trackCustomEvent("start_session", parameters);

        Tracking.trackStartSession();

        // Set before the flush, so events raised from now on skip the queue.
        isTrackingStarted = true;

        if (eventsQueue.Count > 0)
        {
            // The queue is emptied before any yield, so iteration runs over a snapshot and a later
            // session start won't resend these events.
            List<TrackingEvent> eventsQueueCopy = new List<TrackingEvent>(eventsQueue);
            eventsQueue.Clear();
            foreach (TrackingEvent ev in eventsQueueCopy)
            {
                // One second passes before each queued event: three queued events take about three
                // seconds. Live events sent meanwhile can arrive before older queued ones.
                yield return new WaitForSeconds(1);
                Tracking.trackCustomEvent(ev.type, ev.parameters);
            }
        }
    }

    public static void trackCustomEvent(string eventType, Dictionary<string, string> parameters)
    {
        // Needs instance to exist. Before start_session, the event and its dictionary are stored
        // for TrackStartSessionCoroutine.
        if (instance.isTrackingStarted)
        {
            Tracking.trackCustomEvent(eventType, parameters);
        }
        else
        {
            eventsQueue.Add(new TrackingEvent { type = eventType, parameters = parameters });
        }
    }

    /// <summary>
    /// Works like the dictionary overload; when queuing, it wraps the single pair in a new
    /// dictionary.
    /// </summary>
    public static void trackCustomEvent(string eventType, string key, string value)
    {
        if (instance.isTrackingStarted)
        {
            Tracking.trackCustomEvent(eventType, key, value);
        }
        else
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { key, value } };
            eventsQueue.Add(new TrackingEvent { type = eventType, parameters = parameters });
        }
    }

    public static void trackRevenueEvent(double total, string currency_code, Dictionary<string, string> parameters = null)
    {
        // Unlike custom events, revenue is not queued; anything tracked before start_session is
        // discarded.
        if (instance.isTrackingStarted)
        {
            Tracking.trackRevenueEvent(total, currency_code, parameters);
        }
    }

    public static void trackClick(string actionId, string currentScreen)
    {
        trackCustomEvent(
            "click_on",
            Tracking.Parameters(
                "action_id", actionId,
                "current_screen", currentScreen,
                "user_level", (PlayerProfile.IsLoaded) ? Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString() : string.Empty));
    }

    /// <summary>
    /// Reads PlayerProfile.Instance.data directly, so profile data must already be loaded.
    /// </summary>
    public static void trackGetCurrency(string currencyId, int amount, string target, string subTarget = "")
    {
        string eventName = "get_currency";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("target_id", target);
        parameters.Add("target_sub_id", subTarget);
        parameters.Add("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString());
        parameters.Add("currency_id", currencyId);
        parameters.Add("currency_count", amount.ToString());
        parameters.Add("is_spender", (!PlayerProfile.Instance.data.has_purchased) ? bool.FalseString : bool.TrueString);
        trackCustomEvent(eventName, parameters);
    }

    public static void trackClans(string actionID, string clanID, Model.Clans.Access clanType, int current_members, int maxCapacity, string clan_role = "")
    {
        // An Access value outside the three cases below leaves clan_type as an empty string.
        string currentClanType = string.Empty;

        switch (clanType)
        {
            case Model.Clans.Access.PUBLIC:
                currentClanType = "public";
                break;
            case Model.Clans.Access.PRIVATE:
                currentClanType = "private";
                break;
            case Model.Clans.Access.HIDDEN:
                currentClanType = "hidden";
                break;
        }

        // The caller's action id becomes the event name itself.
        string eventName = actionID;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("clan_id", clanID);
        parameters.Add("clan_type", currentClanType);
        parameters.Add("current_members", current_members.ToString());
        parameters.Add("max_capacity", maxCapacity.ToString());
        parameters.Add("clan_role", clan_role);
        trackCustomEvent(eventName, parameters);
    }

    public static void trackSpendCurrency(string currencyId, int cost, string category, string target, string subTarget = "")
    {
        string eventName = "spend_currency";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("currency_id", currencyId);
        parameters.Add("category_id", category);
        parameters.Add("target_id", target);
        parameters.Add("target_sub_id", subTarget);
        parameters.Add("quantity_spent", cost.ToString());
        parameters.Add("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString());
        parameters.Add("is_spender", (!PlayerProfile.Instance.data.has_purchased) ? bool.FalseString : bool.TrueString);
        // The balance is read from the profile at the moment of the call.
        parameters.Add("currency_balance", FindBalance(currencyId).ToString());
        trackCustomEvent(eventName, parameters);
    }

    /// <summary>
    /// Matches the ids built by trackCost. "gems" returns the gem count. "token_abc" drops its
    /// 6-character prefix and looks up token "abc", returning 0 if none matches. Material ids and
    /// anything else return 0.
    /// </summary>
    private static int FindBalance(string currencyId)
    {
        if (currencyId == "gems")
        {
            return PlayerProfile.Instance.data.gems;
        }
        else if (currencyId.StartsWith("token_"))
        {
            string name = currencyId.Substring(6);
            var token = PlayerProfile.Instance.data.tokens.Where(t => t.id == name).FirstOrDefault();
            if (token != null)
            {
                return token.quantity;
            }
        }
        return 0;
    }


    public static void trackSkipTimer(TimeSpan timeLeft, string category, string target, int cost)
    {
        string eventName = "skip_timer";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString());
        parameters.Add("category_id", category);
        // Seconds are truncated, not rounded: 90.7 seconds becomes "90".
        parameters.Add("time_given", ((int)timeLeft.TotalSeconds).ToString());
        parameters.Add("quantity_spent", cost.ToString());
        parameters.Add("target_id", target);
        trackCustomEvent(eventName, parameters);
    }


    /// <summary>
    /// Sends one get_currency event per rewarded item with positive quantity. Gachas are grouped by
    /// type and counted: three of type A and one of type B give two events with amounts 3 and 1.
    /// </summary>
    public static void trackReward(ServiceMessages.Bundle reward, string targetId, string subTargetId)
    {
        if (reward != null)
        {
            foreach (ServiceMessages.Token token in reward.tokens.Where(token => token.quantity > 0))
            {
                trackGetCurrency("token_" + token.id, token.quantity, targetId, subTargetId);
            }
            foreach (ServiceMessages.Material material in reward.materials.Where(material => material.quantity > 0))
            {
                trackGetCurrency(material.id, material.quantity, targetId, subTargetId);
            }
            foreach (var gachaGroup in reward.gachas.GroupBy(gacha => gacha.type))
            {
                trackGetCurrency(gachaGroup.Key, gachaGroup.Count(), targetId, subTargetId);
            }
            if (reward.xp > 0)
            {
                trackGetCurrency("xp", reward.xp, targetId, subTargetId);
            }
            if (reward.gems > 0)
            {
                trackGetCurrency("gems", reward.gems, targetId, subTargetId);
            }
        }
    }

    /// <summary>
    /// Sends one spend_currency per positive token, material and gem cost. Token ids get the
    /// "token_" prefix that FindBalance expects.
    /// </summary>
    public static void trackCost(ServiceMessages.Bundle cost, string category, string target_id, string target_subid)
    {
        if (cost == null)
        {
            return;
        }

        foreach (ServiceMessages.Token t in cost.tokens)
        {
            if (t.quantity > 0)
            {
                trackSpendCurrency("token_" + t.id, t.quantity, category, target_id, target_subid);
            }
        }
        foreach (ServiceMessages.Material m in cost.materials)
        {
            if (m.quantity > 0)
            {
                trackSpendCurrency(m.id, m.quantity, category, target_id, target_subid);
            }
        }
        if (cost.gems > 0)
        {
            trackSpendCurrency("gems", cost.gems, category, target_id, target_subid);
        }
    }

    public static void trackLevelUp(string level, string level_up_id)
    {
        // The character fields come from CurrentHero, so the event describes whichever hero is
        // current, not one passed in.
        trackCustomEvent("character_level_up",
            Tracking.Parameters(
                "user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString(),
                "character_id", CurrentHero.id,
                "character_type", Lanes.Content.UnitsData[CurrentHero.id].category.ToString(),
                "character_level", level,
                "level_up_id", level_up_id));
    }

    public static void trackArenaUnlocked(string arena_id)
    {
        trackCustomEvent("unlock_arena",
            Tracking.Parameters(
                "arena_id", arena_id));
    }

    public static void trackPlayerLevelUpXP()
    {
        ServiceMessages.PlayerProfileData profileData = PlayerProfile.Instance.data;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("user_level", Model.Profile.GetLevel(profileData, Lanes.Content.Parser).ToString());
        parameters.Add("friends_count", (FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded ? FriendsManager.Instance.Friends.Count : 0).ToString());
        parameters.Add("elo", profileData.pub.elo.ToString());
        // Counts every unit in the profile, whereas start_session counts only units with level
        // above zero.
        parameters.Add("characters_unlocked", profileData.units.Count.ToString());
        parameters.Add("is_spender", (!profileData.has_purchased) ? bool.FalseString : bool.TrueString);
        parameters.Add("last_spent_date", (!profileData.has_purchased) ? "never" : profileData.last_purchase.ToString());
        // Each positive inventory entry is added as its own parameter.
        instance.AddInventoryItems(parameters);
        trackCustomEvent("player_level_up", parameters);
    }

    /// <summary>
    /// Keys are "token_" plus the token id, the bare material id, and "gems". Dictionary.Add throws
    /// if a material id matches a key already present, such as "elo".
    /// </summary>
    private void AddInventoryItems(Dictionary<string, string> parameters)
    {
        ServiceMessages.PlayerProfileData profileData = PlayerProfile.Instance.data;

        foreach (ServiceMessages.Token t in profileData.tokens)
        {
            if (t.quantity > 0)
            {
                parameters.Add("token_" + t.id, t.quantity.ToString());
            }
        }
        foreach (ServiceMessages.Material m in profileData.materials)
        {
            if (m.quantity > 0)
            {
                parameters.Add(m.id, m.quantity.ToString());
            }
        }
        if (profileData.gems > 0)
        {
            parameters.Add("gems", profileData.gems.ToString());
        }
    }

    public static void trackTimedCustomEvent(string eventType, Func<DateTime, Dictionary<string, string>> buildParams)
    {
        // Runs on the shared instance, so the caller needs no MonoBehaviour of its own.
        instance.StartCoroutine(instance.trackTimedCustomEventImpl(eventType, buildParams));
    }

    private IEnumerator trackTimedCustomEventImpl(string eventType, Func<DateTime, Dictionary<string, string>> buildParams)
    {
        // Subscribes before sending, so the reply can't arrive unheard. There is no timeout: the
        // event is sent only after a QuestsNow reply clears the flag.
        Lanes.ClientSession.instance.OnMessage += OnMsgServerTime;
        Lanes.ClientSession.instance.Send("QuestsNow");
        waitingForServerTime = true;

        while (waitingForServerTime)
        {
            yield return null;
        }

        // The builder gets the server's time, not the device clock, and its result goes through
        // the same queue logic.
        trackCustomEvent(eventType, buildParams(serverTime));
    }

    public void OnMsgServerTime(ServiceMessages.Message m)
    {
        // Other message types pass through untouched. The handler unsubscribes itself after the
        // first QuestsNow reply.
        if (m.Type == "QuestsNow")
        {
            serverTime = Common.StringDate.DateTime(m.GetString(0));
            Lanes.ClientSession.instance.OnMessage -= OnMsgServerTime;
            waitingForServerTime = false;
        }
    }

    /// <summary>
    /// Holds a queued event's type and parameters until TrackStartSessionCoroutine replays them.
    /// </summary>
    public class TrackingEvent
    {
        public string type;
        public Dictionary<string, string> parameters;
    }
}
