/*
 * Runs the client side of one match as a scene singleton: it picks a game client, queues every
 * message that client raises, and drains the queue each FixedUpdate through a dispatcher that
 * builds, corrects or restores a Common.Simulation. While playing, it then steps that simulation
 * once per physics tick. HUD actions become PlayerCommand messages sent to the server, while
 * server commands are injected into the simulation either at once or when the simulation reaches
 * their frame. Views for simulation objects come from a prefab pool filled before play, and the
 * start and end of a match are sent to tracking. Stepping begins only after Awake, Start, a
 * GAME_ROOM_JOINED event, a GameStartInfo message and a GameStart message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreGame;
using Lanes;
using Messages;
using Model;
using ServiceMessages;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using MessageType = Common.MessageType;
using LevelData = CoreGame.LevelData;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the newest instance; methods such as FindGameObject read match state back
    /// through it.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public bool IsFinished {
        get;
        private set;
    }

    /// <summary>
    /// Recreated in Start and cleared on each state restore.
    /// </summary>
    public InGame.View.TicketSystem ticketSystem;

    /// <summary>
    /// Messages raised by the game client wait here until FixedUpdate. Every access goes through
    /// locker, so AddMessage and the drain in FixedUpdate never work on the list at the same time.
    /// </summary>
    private List<Message> msgList = new List<Message>();
    private object locker = new object();

    /// <summary>
    /// Server commands stamped with a frame the simulation has not reached yet;
    /// ProcessServerCommands releases them once the simulation catches up.
    /// </summary>
    private List<PlayerCommand> serverCommands = new List<PlayerCommand>();
    private const int POOL_POWERUP_SPAWN_UNITS = 2;
    /// <summary>
    /// Scales the largest minion pool size of any tier when preloading; for example, 6 becomes 9
    /// pooled minions.
    /// </summary>
    private const float POOL_MINION_FACTOR = 1.5f;
    
    /// <summary>
    /// Fallback prefab paths that ConnectView uses when the pooled resource for a unit's skin is
    /// missing.
    /// </summary>
    private const string DEFAULT_TOWER = "Towers/PoseidonTower";
    private const string DEFAULT_UNIT = "Characters/RobVulcano";
    private const string DEFAULT_INVOKER = "Characters/Poseidon";

    /// <summary>
    /// Names of the fallback bonus prefabs under Bonuses/, chosen by the bonus description type.
    /// </summary>
    private const string DEFAULT_PICKUP_BONUS = "Default Pickup";
    private const string DEFAULT_CONTROL_BONUS = "Default Control";
    private const string DEFAULT_BREAK_BONUS = "Default Break";

    public GameObject connectionWarningPanel;

    private GameClient gameClient;

    /// <summary>
    /// Static so the scene that starts the match can set them before this object exists. Awake
    /// reads NextGameMode to choose the client, and OnGameRoomJoined consumes PlayAgainstBot.
    /// </summary>
    public static Common.EGameMode NextGameMode;
    public static bool PlayAgainstBot;
    
    /// <summary>
    /// Filled by Preload before the scene loads and read by Awake to warm up the pool early.
    /// OnDestroy empties it so a later match does not reuse it.
    /// </summary>
    private static List<PlayerConfig> PreloadPlayersConfig = null;
    private Common.Simulation simulation;
    public GameStartInfo gameInfo;
    private PlayerProfileData playerProfile;
    private Common.PlayerTeam playerTeam;
    private bool playing;
    private TimeOut timeout;
    /// <summary>
    /// Only compared with zero in FixedUpdate: zero halts stepping, and any positive value steps
    /// once per tick.
    /// </summary>
    private float timeScale = 1.0f;
    public GameObject pickupAnticipation;
    /// <summary>
    /// Lookups cached on first use. Both are cleared on restore because a rebuilt simulation holds
    /// new objects.
    /// </summary>
    private Common.GameObject cachedPlayerInvoker;

    public bool IsReplay { private get; set; }
    private Common.GameObject cachedEnemyInvoker;
    private CharacterPool characterPool = new CharacterPool();

    [Comment("What units are affected by the Long Range Attack fix?")]
    public LongRangeFixType longRangeFixType = LongRangeFixType.All;
    [Comment("For longRangeFixType == BelowRange")]
    public float longRangeFixRange = 10f;
    [Comment("What part of the common zone is considered as such in the Long Range Attack fix?")]
    public LongRangeFixCommonZone longRangeFixCommonZone = LongRangeFixCommonZone.AllButInvokerStrip;
    public enum LongRangeFixType
    {
        None,
        HasProjectile,
        BelowRange,
        All
    }
    public enum LongRangeFixCommonZone
    {
        Nothing,
        All,
        AllButInvokerStrip
    }

    private Messages.GameResult gameResult;

    /// <summary>
    /// Tutorial modes run against a LocalGameClient and every other mode against a
    /// PhotonGameClient; AddMissingComponent reuses a client already on the object. Instance is set
    /// before preloading, so the pool is warmed while the scene starts, with gameInfo still null.
    /// </summary>
    private void Awake()
    {
        if (Common.EGameModeUtils.IsTutorial(NextGameMode))
        {
            this.gameClient = NGUITools.AddMissingComponent<LocalGameClient>(this.gameObject);
        }
        else
        {
            this.gameClient = NGUITools.AddMissingComponent<PhotonGameClient>(this.gameObject);
            
        }

        Instance = this;

        if (PreloadPlayersConfig != null && PreloadPlayersConfig.Count > 0)
        {
            PreloadCharacters(PreloadPlayersConfig);
        }
    }
    
    /// <summary>
    /// The listeners added here are removed one for one in OnDestroy; OnGameRoomJoined starts the
    /// rest of the match flow.
    /// </summary>
    void Start()
    {
        ticketSystem = new InGame.View.TicketSystem();
        Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_JOINED, OnGameRoomJoined);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_UNIT, OnDeployEnemyUnit);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.DEPLOY_ENEMY_POWERUP, OnDeployEnemyPowerup);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
        // Clearing the static list makes the next Awake skip preloading unless Preload runs again.
        if (PreloadPlayersConfig != null)
            PreloadPlayersConfig.Clear();
    }

    /// <summary>
    /// Copies the static bot flag and resets it, so the next match does not inherit it. It then
    /// subscribes AddMessage, so server messages start queueing.
    /// </summary>
    private void OnGameRoomJoined()
    {
        isPlayingAgainstBot = PlayAgainstBot;

        PlayAgainstBot = false;
        gameClient.OnMessage += AddMessage;
        playerProfile = PlayerProfile.Instance.data;
        // Tracking runs inside try, so an analytics error is logged without stopping the join.
        try {
            trackStartGame();
        } catch(Exception e) {
            Debug.LogError("trackStartGame went wrong: " + e);
        }

        if (isPlayingAgainstBot)
        {
            // A dummy bot is requested when the saved tutorial preference equals bool.TrueString;
            // otherwise a development bot is requested.
            AddBot(PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState) == bool.TrueString);
        }
       
        // Starts a five second timeout named game_start_timeout; OnGameStartInfo ends it when the
        // start info arrives.
        this.timeout = NGUITools.AddMissingComponent<TimeOut>(this.gameObject);
        this.timeout.timeoutSeconds = 5;
        this.timeout.Begin("game_start_timeout");
    }

    /// <summary>
    /// Handler for the game client's OnMessage event. It only enqueues the message, and all
    /// handling waits for FixedUpdate.
    /// </summary>
    private void AddMessage(object sender, Message m)
    {
        lock (locker)
        {
            msgList.Add(m);
        }
    }

    /// <summary>
    /// Each physics tick first handles every queued message in arrival order, then releases due
    /// server commands, all under the lock. Only after that does it advance the simulation by one
    /// step. Stepping needs playing to be set by GameStart, a positive timeScale, and a simulation
    /// that exists and has not finished.
    /// </summary>
    private void FixedUpdate()
    {
        lock (locker)
        {
            msgList.ForEach(m =>
            {
                ProcessMessage(m);
            });
            // The queue is emptied once the whole batch has been handled.
            msgList.Clear();
            // Player messages are directly processed over message queue,
            // server commands comes as a try spawn unit command and
            // wait until the right frame for spawn it.
            ProcessServerCommands();
        }

        if (playing && timeScale > 0.0f)
            if (simulation != null && !simulation.Finished())
                simulation.Step();
    }

    /// <summary>
    /// Routes a message by its Type string to its handler. Ping is dropped before the switch, and
    /// any unknown type is only logged and shown through SetMessage.
    /// </summary>
    private void ProcessMessage(ServiceMessages.Message m)
    {
        if (m.Type == "Ping") return;
        switch (m.Type)
        {
            case "GameStartInfo":
                OnGameStartInfo(m);
                break;

            case "GameStart":
                OnGameStart(m);
                break;

            case "ServerCreateCommand":
                OnServerCreateCommandMessage(m);
                break;

            case "GameStateUpdate":
                OnGameStateUpdate(m);
                break;
            case "GameStateRestore":
                OnGameStateRestore(m);
                break;

            case "GameFinished":
                OnGameFinished(m);
                break;

            case "UserLeft":
                OnUserLeft(m);
                break;
     
            case "PlayerList":
                OnPlayerList(m);
                break;

            case "DevelopmentSetTimeScale":
                OnDevelopmentSetTimeScale(m);
                break;

            case "Surrender":
                OnSurrenderMessage(m);
                break;

            default:
                SetMessage("Unhandled message: " + m.Type);
                break;

        }
    }
    /// <summary>
    /// Rebuilds the match from a server snapshot. It hides every view with a ModelConnection and
    /// recreates the simulation from the snapshot's start info. It removes views for objects absent
    /// from the snapshot, drops the cached invokers and then applies the snapshot state. HUD deploy
    /// buttons are restored last, then GAME_ON_GAME_RESTORED is broadcast.
    /// </summary>
    private void OnGameStateRestore(ServiceMessages.Message m)
    {
        restoring = true;
        Messages.GameStateRestore msg = new Messages.GameStateRestore();
        msg.ParseFromMessage(m);
        ticketSystem.Clear();
        foreach (ModelConnection c in FindObjectsOfType<ModelConnection>())
        {
            c.gameObject.SetActive(false);
        }

        gameInfo = msg.startInfo;

        ProcessGameStartInfo();

        // Object ids in the freshly started simulation that are not in the snapshot's unit list
        // get their Unity views removed, so only objects the server still lists keep a view.
        foreach (var viewGo in simulation.GetObjects().Select(u => u.gameObjectId)
            .Except(msg.state.units.Select(u => u.id)).Select(id => GameUtils.FindUnityGameObject(id)))
        {
            viewGo.GetComponent<ModelConnection>().Remove();
        }

        // The cached invokers point into the previous simulation and must be looked up again.
        cachedPlayerInvoker = null;
        cachedEnemyInvoker = null;
        
        simulation.ServerGameRestore(msg);

        Hud_HeroDeploy.RestoreAll();
       restoring = false;
        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_GAME_RESTORED);
    }

    /// <summary>
    /// Splits the roster by team and broadcasts one name string per side. GetTextTeam ends each
    /// name with a newline, and the newlines are then stripped, so names are joined with no
    /// separator: players A and B give AB.
    /// </summary>
    private void OnPlayerList(ServiceMessages.Message m)
    {
        PlayerList playersConfig = new PlayerList();
        playersConfig.ParseFromMessage(m);        
        List<PlayerConnectionData> initialPlayers = playersConfig.players.FindAll(o => o.team == GetPlayerTeam());
        string textPlayer = GetTextTeam(initialPlayers).Replace("\n", string.Empty);
        Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_PLAYER, textPlayer);

        List<PlayerConnectionData> remotePlayers = playersConfig.players.FindAll(o => o.team == GetEnemyTeam());
        string textEnemy = GetTextTeam(remotePlayers).Replace("\n", string.Empty);
        Messenger<string>.Broadcast(MessengerEventsEnum.SET_NAME_ENEMY, textEnemy);
    }

    private string GetTextTeam(List<PlayerConnectionData> players)
    {
        string textEnemy = string.Empty;
        foreach (PlayerConnectionData player in players)
        {
            textEnemy += player.username;
            textEnemy += "\n";
        }
        return textEnemy;
    }

    /// <summary>
    /// Setting playing is what lets FixedUpdate start stepping the simulation.
    /// </summary>
    private void OnGameStart(ServiceMessages.Message m)
    {
        SetMessage("[Profiling] Game Started in team " + GetPlayerTeam());
        playing = true;
        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_GAME_START);
    }

    private void OnUserLeft(ServiceMessages.Message m) {
        SetMessage("Player left: " + m.GetString(0));
    }

    public Common.PlayerTeam GetPlayerTeam()
    {
        return this.playerTeam;
    }

    /// <summary>
    /// Any team other than Red, None included, maps to Red here; a Red player gets Blue.
    /// </summary>
    public Common.PlayerTeam GetEnemyTeam()
    {
        return this.playerTeam == Common.PlayerTeam.Red ? Common.PlayerTeam.Blue : Common.PlayerTeam.Red;
    }

    /// <summary>
    /// Returns null until a simulation exists. The invoker is found by matching the summoner's
    /// public player id against the local profile, then cached. When none matches, the cache stays
    /// null and the search repeats on the next call.
    /// </summary>
    public Common.GameObject GetPlayerInvoker()
    {
        if (simulation == null)
            return null;

        if (cachedPlayerInvoker == null)
        {
            cachedPlayerInvoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker).FirstOrDefault(o => o.SummonerComponent.player_public_id == playerProfile.pub.id);
        }
        return cachedPlayerInvoker;
    }

    public PlayerConfig GetPlayerConfig()
    {
        return gameInfo.playersConfig.Where(p => p.profile.id == playerProfile.pub.id).FirstOrDefault();
    }

    /// <summary>
    /// Picks the first config whose profile id differs from the local one, so with two players it
    /// is the opponent.
    /// </summary>
    public PlayerConfig GetEnemyConfig()
    {
        return gameInfo.playersConfig.Where(p => p.profile.id != playerProfile.pub.id).FirstOrDefault();
    }

    public Common.Globals Globals
    {
        get {
            return simulation != null ? simulation.globals : null;
        }
    }

    /// <summary>
    /// Caches like GetPlayerInvoker but matches on team: the first invoker whose team differs from
    /// playerTeam.
    /// </summary>
    public Common.GameObject GetEnemyInvoker()
    {
        if (simulation == null)
            return null;

        if (cachedEnemyInvoker != null)
            return cachedEnemyInvoker;
        cachedEnemyInvoker = simulation.GetObjectsByType(Common.GameObjectType.Invoker).FirstOrDefault(o => o.team != playerTeam);
        return cachedEnemyInvoker;
    }

    /// <summary>
    /// Returns 0 when the invoker or its tier component is missing, so HUD code can call it before
    /// the match is built.
    /// </summary>
    public int GetPlayerTier()
    {
        var player = GetPlayerInvoker();
        if (player == null)
            return 0;

        var tierComponent = player.TierComponent;
        if (tierComponent == null)
            return 0;

        return tierComponent.GetCurrentTier();
    }

    public float GetPlayerMana()
    {
        return GetMana(GetPlayerInvoker());
    }

    /// <summary>
    /// The static overloads take the model object directly and return 0, false or an empty
    /// UnitPower for a null object, so callers can ask about units that are not on the field.
    /// </summary>
    public static float GetMana(Common.GameObject invoker)
    {
        return invoker == null ? 0 : invoker.ManaComponent.Mana;
    }

    public float GetCooldown(Common.UnitType unitType)
    {
        var player = GetPlayerInvoker();
        return GetCoolDown(unitType, player);
    }

    public static float GetCoolDown(Common.UnitType unitType, Common.GameObject invoker)
    {
        if (invoker == null) return 0;

        var component = invoker.SummonerComponent;
        if (component == null) return 0;

        return component.GetCooldown(unitType);
    }

    public bool IsUnitAlive(Common.UnitType unitType)
    {
        var unit = GetPlayerUnit(unitType);

        return IsUnitAlive(unit);
    }

    public static bool IsUnitAlive(Common.GameObject unit)
    {
        return unit == null ? false : unit.Stats.hp > 0;
    }

    public float GetPowerupCooldown(Common.UnitType unitType)
    {
        var player = GetPlayerUnit(unitType);
        return GetPowerupCooldown(player);
    }

    public static float GetPowerupCooldown(Common.GameObject unit)
    {
        return unit == null ? 0 : unit.PowerupComponent.GetCooldown();
    }

    public float GetPowerupMana(Common.UnitType unitType)
    {
        var player = GetPlayerUnit(unitType);
        return GetPowerupCost(player);
    }

    public static float GetPowerupCost(Common.GameObject unit)
    {
        return unit == null ? 0 : unit.PowerupComponent.GetCost();
    }

    public UnitPower GetActivePowerup(Common.UnitType unitType)
    {
        var player = GetPlayerUnit(unitType);
        return GetActivePowerup(player);
    }

    public static UnitPower GetActivePowerup(Common.GameObject unit)
    {
        return unit == null ? new UnitPower() : unit.PowerupComponent.GetActivePowerup();
    }

    /// <summary>
    /// Finds the local team's unit of the given type, or null. Unlike GetPlayerInvoker it does not
    /// check for a simulation, so ProcessGameStartInfo must have run first.
    /// </summary>
    public Common.GameObject GetPlayerUnit(Common.UnitType unitType)
    {
        return simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam())
            .Where(o => o.unitType == unitType).FirstOrDefault();
    }

    /// <summary>
    /// Chat usage is reported before the client disconnects.
    /// </summary>
    public void OnGameResultFinished()
    {
        trackChatUsage();
        gameClient.Disconnect();
    }

    public Messages.GameResult GameResult
    {
        get {
            return this.gameResult;
        }
    }

    /// <summary>
    /// The server sends the surrendering player's public id. When it is the local player nothing is
    /// broadcast, so only the opponent's surrender reaches the HUD.
    /// </summary>
    private void OnSurrenderMessage(ServiceMessages.Message m)
    {
        if (m.GetString(0) == playerProfile.pub.id)
        {
            return;
        }
        Messenger.Broadcast(MessengerEventsEnum.ENEMY_SURRENDER);
    }

    /// <summary>
    /// Matches on the owner's profile id rather than on team, using the local PlayerConfig from
    /// gameInfo.
    /// </summary>
    public Common.GameObject FindGameObject(Common.UnitType unitType)
    {
        if (simulation == null)
            return null;
        return simulation.GetObjects().Where(o =>
                        o.unitType == unitType &&
                        o.type == Common.GameObjectType.Unit &&
                        o.owner == GameManager.Instance.GetPlayerConfig().profile.id).FirstOrDefault();
    }

    /// <summary>
    /// Ignored unless playing, so a second GameFinished, or one before GameStart, has no effect. It
    /// stores the parsed result for the GameResult property, broadcasts the finish and reports win
    /// or lose to the tutorial listener. It then clears playing, which stops stepping in
    /// FixedUpdate.
    /// </summary>
    private void OnGameFinished(ServiceMessages.Message m)
    {
        if (!this.playing) return;
        Debug.Log("Game ended");
        if (Lanes.ClientSession.instance != null) {
            PlayerProfile.Instance.Refresh();
        }

        gameResult = new Messages.GameResult();
        gameResult.ParseFromMessage(m);

        Messenger.Broadcast(MessengerEventsEnum.GAME_ON_FINISHED);
        HintViewer.DisableAnyHint();

        var parameters = new Common.Parameters();
        // Any winner other than the local team, None included, is sent as lose.
        parameters.Add("result", gameResult.winner == this.GetPlayerTeam()
            ? "win"
            : "lose");

        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_BATTLE_FINISHED, parameters);

        switch (gameResult.winner)
        {
            case Common.PlayerTeam.None:

                SetMessage("Draw");
                break;
        }

        this.IsFinished = true;
        this.playing = false;

        trackEndGame(gameResult);
    }

    /// <summary>
    /// A command whose frame the simulation has already reached is applied now, and a later one is
    /// saved. For example, a command for frame 120 received at frame 118 waits in serverCommands.
    /// </summary>
    private void OnServerCreateCommandMessage(ServiceMessages.Message m)
    {
        PlayerCommand serverCommand = new PlayerCommand();
        serverCommand.ParseFromMessage(m);
        if (serverCommand.frame <= simulation.GetFrame())
        {
            ProcessCommand(serverCommand);
        }
        else
        {
            Debug.Log("Saving Command for execute in frame " + serverCommand.frame);
            this.serverCommands.Add(serverCommand);
        }
    }

    /// <summary>
    /// Runs inside the FixedUpdate lock before the step. A command for frame 120 is therefore
    /// applied on the first tick that begins with the simulation at frame 120 or later, ahead of
    /// that tick's step.
    /// </summary>
    private void ProcessServerCommands()
    {
        var toBeProcessedCommands = serverCommands.FindAll(o => o.frame <= simulation.GetFrame());
        foreach (PlayerCommand serverCommand in toBeProcessedCommands)
        {
            ProcessCommand(serverCommand);
        }
        // The same frame test removes the applied commands and keeps the later ones.
        serverCommands.RemoveAll(o => o.frame <= simulation.GetFrame());

    }

    /// <summary>
    /// Every command is first fed to the simulation as input. Spawn, minion and bonus commands then
    /// rewind and spawn, and KillUnit rewinds and kills. Chat goes to the HUD, and
    /// ServerAnticipateBonus creates a pickup marker. Any other button is only injected.
    /// </summary>
    private void ProcessCommand(PlayerCommand serverCommand)
    {
        simulation.InjectInput(serverCommand);        
        switch (serverCommand.buttonId)
        {
            case Common.GameButton.SpawnUnit:
            case Common.GameButton.SpawnUnitFromPowerUp:
            case Common.GameButton.ServerCreateMinion:
            case Common.GameButton.ServerSpawnBonus:
                simulation.RewindAndSpawnUnit(serverCommand);
                break;
            case Common.GameButton.KillUnit:
                simulation.RewindAndKillUnit(serverCommand);
                break;
            case Common.GameButton.Chat:
                this.ReceiveChat(serverCommand);
                break;
            case Common.GameButton.ServerAnticipateBonus:
                AnticipateBonus(serverCommand);
                break;           

        }
    }

    /// <summary>
    /// Instantiates the pickupAnticipation prefab, which must carry a PickupAnticipation component,
    /// and initializes it with the command and the current globals.
    /// </summary>
    private void AnticipateBonus(PlayerCommand serverCommand)
    {
        var anticipation = Instantiate(this.pickupAnticipation);
        PickupAnticipation p = anticipation.GetComponent<PickupAnticipation>();
          
        p.Init(serverCommand, Globals);
    }

    /// <summary>
    /// Ends the start timeout, parses the start info, resolves the local team and refreshes
    /// bindings with the new data. The simulation itself is built later by ShowOpponents.
    /// </summary>
    private void OnGameStartInfo(ServiceMessages.Message m)
    {
        Debug.Log("[Profiling] Game Start Info Received");

        this.timeout.End();
        this.gameInfo = new GameStartInfo();
        this.gameInfo.ParseFromMessage(m);
        AssignPlayerTeamFromGameInfo();
        UpdateAndBindData();

        StartCoroutine(ShowOpponents());
    }

    /// <summary>
    /// Broadcasts the countdown, then waits for the end of the frame plus half a second before
    /// building the simulation. If less than three real seconds have passed since the coroutine
    /// began, it waits another 0.1 seconds. After one more frame end it sends GameDataAck to the
    /// server.
    /// </summary>
    private IEnumerator ShowOpponents()
    {
        var time = Time.realtimeSinceStartup;

        Messenger.Broadcast(MessengerEventsEnum.GAME_START_COUNTDOWN);

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);

        ProcessGameStartInfo();

        if (Time.realtimeSinceStartup - time < 3)
        {
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForEndOfFrame();

        this.gameClient.Send("GameDataAck");

        Debug.Log("[Profiling] Game Data Ack sent");
    }

    /// <summary>
    /// Uses First, so the local profile id must appear in playersConfig; the team comes from that
    /// config's connection.
    /// </summary>
    private void AssignPlayerTeamFromGameInfo()
    {
        this.playerTeam = Common.PlayerTeam.None;
        playerTeam = gameInfo.playersConfig
            .Where(p => p.profile.id == PlayerProfile.Instance.data.pub.id)
            .First().connection.team;
    }
    
    /// <summary>
    /// Shared by the normal start and by OnGameStateRestore. It resolves the team, preloads prefabs
    /// (at most once per GameManager) and creates and starts a new simulation for NextGameMode. It
    /// then copies the invoker offset, common zone and lane length from the simulation's globals
    /// into LevelData.
    /// </summary>
    private void ProcessGameStartInfo()
    {
        playerProfile = PlayerProfile.Instance.data;
        AssignPlayerTeamFromGameInfo();
        GameUtils.SetPlayerTeam(playerTeam);
        GameUtils.OnStartGame();

        PreloadCharacters(gameInfo.playersConfig);

        simulation = new Common.Simulation(this.gameInfo, Common.GameModeFactory.Create(NextGameMode));
        simulation.Start();
        LevelData.Instance.invokerOffset = Globals.invokerOffset;
        LevelData.Instance.commonZone = Globals.commonZone;
        LevelData.Instance.laneLength = Globals.laneLength;

        UpdateAndBindData();
        
        // Fetch a random avatar character based on user.username hash.
        int hashId = Math.Abs(gameInfo.playersConfig[1].profile.username.GetHashCode()) % 12;
        // The absolute hash modulo 12 gives 0 to 11, and D2 pads it to two digits, so 7 becomes
        // Avatars/07. The username is taken from the second entry of playersConfig.
        string avatarPrefabName = "Avatars/" + hashId.ToString("D2");
        Messenger<string>.Broadcast(MessengerEventsEnum.SET_ENEMY_AVATAR, avatarPrefabName);
    }

    /// <summary>
    /// Builds player configs from a matchmaking response before the match scene exists; in this
    /// class only Awake reads them, to fill the pool early. A sceneId of &lt;und&gt; falls back to
    /// the castles scene. Every config is created with index 0 and team Red, using the profile's
    /// current army.
    /// </summary>
    public static void Preload(Messages.MatchMakingResponse matchMaking)
    {
        PreloadPlayersConfig = new List<PlayerConfig>();
        foreach (var profile in matchMaking.profiles)
        {
	        Lanes.MetaContentParser.LevelData sceneData = Content.Scenes[matchMaking.config.sceneId != "<und>" ? matchMaking.config.sceneId : "castles"];
            PlayerConfig pc = Common.RankedMode.CreatePlayerConfig(profile, 0, Common.PlayerTeam.Red, profile.armies[profile.currentArmy], CoreContent.ContentParser, Content.Parser, matchMaking.config, sceneData);
            PreloadPlayersConfig.Add(pc);
        }
    }

    /// <summary>
    /// Guarded by preloaded, so it runs once per GameManager even though Awake and each
    /// ProcessGameStartInfo call it. Bonus prefabs are added only when gameInfo is known, which it
    /// is not during Awake.
    /// </summary>
    private void PreloadCharacters(List<PlayerConfig> playersConfig)
    {
        if (preloaded)
            return;
        preloaded = true;
        foreach (var player in playersConfig)
        {
            PreloadPlayerInfo(player);
        }

        if (gameInfo != null)
        {
            foreach (var bonus in gameInfo.spawnBonusTasks.Select(bonus => UnitPrefab(bonus.description.name)))
            {
                characterPool.Add("Bonuses/" + bonus);
            }
        }
    }

    /// <summary>
    /// Pools the leader and each unit, and one tower for each tower the level gives this team. It
    /// also pools the largest tier minion pool size times POOL_MINION_FACTOR, truncated: a maximum
    /// of 5 gives 7 minions. Without gameInfo one tower is assumed.
    /// </summary>
    private void PreloadPlayerInfo(PlayerConfig player)
    {
        player.units.ForEach(u => PreloadUnit(u));
        PreloadUnit(player.leader);

        int totalTowers = gameInfo == null ? 1 : gameInfo.levelData.towers.Where(tower => tower.team == (int)player.connection.team).Count();

        for (int i = 0; i < totalTowers; ++i)
        {
            characterPool.Add("Towers/" + UnitPrefab(player.tower.name));
        }
        
        for(int i=0; i<(int)(player.tiers.Max(t => t.spawnMinionPoolSize) * POOL_MINION_FACTOR); i++)
        {
            characterPool.Add("Characters/" + UnitPrefab(player.minion.name));
        }
    }
    
    /// <summary>
    /// Adds one pooled copy per stats.multiplicity, then recurses into the units spawned by the
    /// active and automatic powers. A null unit is skipped.
    /// </summary>
    private void PreloadUnit(UnitDescription unit, int factor = 1)
    {
        if (unit == null) return;

        for(int i=0; i<unit.stats.multiplicity; i++)
        {
            characterPool.Add("Characters/" + UnitPrefab(unit.name));
        }

        PreloadPowerup(unit.active);
        PreloadPowerup(unit.automatic);
    }

    private void PreloadPowerup(UnitPower power)
    {
        // Only powers that spawn a unit through unitParameter need prefabs.
        if (power == null || power.unitParameter == null) return;

        PreloadUnit(power.unitParameter, POOL_POWERUP_SPAWN_UNITS);
    }

    /// <summary>
    /// Fills the DataProvider if one exists and pushes values to every PropertyBinding in the
    /// scene. Any exception is logged with its message only and is not rethrown.
    /// </summary>
    private void UpdateAndBindData()
    {
        try {
            DataProvider provider = DataProvider.Instance;
            if (provider)
            {
                provider.Populate(gameInfo);
            }

            PropertyBinding[] bindings = FindObjectsOfType<PropertyBinding>();
            foreach (var binding in bindings)
            {
                binding.UpdateTarget();
            }
        } catch (Exception ex) {
            Debug.LogError("UpdateAndBindData: " + ex.Message);
        }
    }

    /// <summary>
    /// Maps a unit name to its prefab name through Content.UnitsData; an unknown name is used as
    /// the prefab name itself.
    /// </summary>
    private string UnitPrefab(string unitName)
    {
        return !Lanes.Content.UnitsData.ContainsKey(unitName) ? unitName : Content.UnitsData[unitName].prefab;
    }

    /// <summary>
    /// Attaches a pooled Unity view to a simulation object; GameObject here is the Unity type and
    /// Common.GameObject is the model. The pool path is the type folder plus the skin from
    /// UnitPrefab. When SROptions.Current.UnitsAreCubes is set, every view uses
    /// Characters/PerformantCharacter. A missing prefab is logged and replaced by the default for
    /// its type.
    /// </summary>
    public void ConnectView(Common.GameObject gameObject, UnitDescription unitDescription)
    {
        GameObject gameObjectView = null;
        var skin = UnitPrefab(unitDescription.name);
        string folder = gameObject.type == Common.GameObjectType.Tower ? "Towers/" : "Characters/";

        if (SROptions.Current.UnitsAreCubes)
        {
            skin = "PerformantCharacter";
            folder = "Characters/";
        }
        
        switch (gameObject.type)
        {
            case Common.GameObjectType.Unit:
            case Common.GameObjectType.Minion:
                gameObjectView = characterPool.GetResource(folder + skin);
                if (gameObjectView == null)
                {
                    Debug.LogError(string.Format("Prefab {0} not found", folder + skin));
                    gameObjectView = characterPool.GetResource(DEFAULT_UNIT);
                }

                ModelConnection characterConnection = gameObjectView.GetComponent<ModelConnection>();
                characterConnection.SetModel(gameObject);
                gameObjectView.name = skin + gameObject.team.ToString();
                break;

            case Common.GameObjectType.Tower:

                gameObjectView = characterPool.GetResource(folder + skin);
                if (gameObjectView == null)
                {
                    Debug.LogError(string.Format("Prefab {0} not found", folder + skin));
                    gameObjectView = characterPool.GetResource(DEFAULT_TOWER);
                }

                ModelConnection towerConnection = gameObjectView.GetComponent<ModelConnection>();
                towerConnection.SetModel(gameObject);

                // Towers are positioned at once, snapped to the point their posx and lane give in
                // the simulation globals.
                gameObjectView.name = skin + gameObject.lane + gameObject.team.ToString();
                gameObjectView.transform.position = GameUtils.SnapTower(GameUtils.GetPosition(this.simulation.globals, gameObject.posx, gameObject.lane));              
                break;

            case Common.GameObjectType.Invoker:


                gameObjectView = characterPool.GetResource(folder + skin);
                if (gameObjectView == null)
                {
                    Debug.LogError(string.Format("Prefab {0} not found", folder + skin));
                    gameObjectView = characterPool.GetResource(DEFAULT_INVOKER);
                }

                ModelConnection leaderConnection = gameObjectView.GetComponent<ModelConnection>();                
                leaderConnection.SetModel(gameObject);
                gameObjectView.name = skin + gameObject.team.ToString();
                Common.PlayerTeam playerTeam = GetPlayerTeam();
                // When the local team is known, the opponent's invoker goes to the red leader spot
                // and the local invoker to the blue one, so the local side always uses the blue
                // spot. For a Red player with a Red invoker, the result is blueLeaderPosition.
                // With no team set, a Blue invoker goes to the red spot and any other to the blue
                // spot.
                gameObjectView.GetComponentInChildren<NavMeshAgent>().Warp(playerTeam != Common.PlayerTeam.None
                    ? gameObject.team != playerTeam ? 
                    LevelData.Instance.redLeaderPosition.position : 
                    LevelData.Instance.blueLeaderPosition.position
                    : gameObject.team != Common.PlayerTeam.Blue ? LevelData.Instance.blueLeaderPosition.position : LevelData.Instance.redLeaderPosition.position);

                break;
            case Common.GameObjectType.Pickup:
            case Common.GameObjectType.ControlBonus:
            case Common.GameObjectType.BreakBonus:
                gameObjectView = characterPool.GetResource("Bonuses/" + skin);
                if (gameObjectView == null)
                {
                    string defaultBonus = DEFAULT_PICKUP_BONUS;
                    // The fallback is chosen by the description type, not the model type, and
                    // starts as the pickup default.
                    switch (unitDescription.type)
                    {
                        case Common.GameObjectType.Pickup:
                            defaultBonus = DEFAULT_PICKUP_BONUS;
                            break;
                        case Common.GameObjectType.ControlBonus:
                            defaultBonus = DEFAULT_CONTROL_BONUS;
                            break;
                        case Common.GameObjectType.BreakBonus:
                            defaultBonus = DEFAULT_BREAK_BONUS;
                            break;
                    }
                    gameObjectView = characterPool.GetResource("Bonuses/" + defaultBonus);
                }
                ModelConnection bonusConnection = gameObjectView.GetComponent<ModelConnection>();
                bonusConnection.SetModel(gameObject);
                gameObjectView.name = skin;
                break;
        }

        if (gameObjectView != null)
        {
            // Particle settings only mute emission, after the view is connected: units, minions
            // and invokers follow UnitParticles, and towers follow TowerParticles.
            if (!SROptions.Current.UnitParticles)
            {
                if (gameObject.type == Common.GameObjectType.Invoker || gameObject.type == Common.GameObjectType.Minion || gameObject.type == Common.GameObjectType.Unit)
                    DisableParticles(gameObjectView);

                
            }
            if (!SROptions.Current.TowerParticles && gameObject.type == Common.GameObjectType.Tower)
                DisableParticles(gameObjectView);
        }
    }
    
    /// <summary>
    /// Includes inactive children, so inactive particle systems are muted as well.
    /// </summary>
    private void DisableParticles(GameObject o)
    {
        var pss = o.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var ps in pss)
        {
            var e = ps.emission;
            e.enabled = false;
        }
    }

    /// <summary>
    /// isRewind is true only while the server update is applied, so code reached from
    /// ServerGameUpdate can tell server corrections from normal steps through IsRewind.
    /// </summary>
    private void OnGameStateUpdate(ServiceMessages.Message m)
    {
        GameStateUpdate msg = new GameStateUpdate();
        msg.ParseFromMessage(m);
        isRewind = true;
        simulation.ServerGameUpdate(msg);
        isRewind = false;

    }
    private bool isRewind = false;

    public bool IsRewind()
    {
        return isRewind;
    }

    /// <summary>
    /// Logs the text and shows it as the game status.
    /// </summary>
    private void SetMessage(string text)
    {
        Debug.Log(text);
        Messenger<string>.Broadcast(MessengerEventsEnum.GAME_STATUS_UPDATED, text);
    }

    /// <summary>
    /// Commands are sent as PlayerButtonClick messages; the local simulation is not changed here.
    /// </summary>
    private void SendPlayerCommand(Messages.PlayerCommand command)
    {
        Message m = Message.Create("PlayerButtonClick");
        command.Serialize(m);
        this.gameClient.Send(m);
    }

    /// <summary>
    /// Lane ids are mirrored for any team other than Red: lane 0 becomes 1 and lane 1 becomes 0 for
    /// a Blue player. SpawnMinions and DeployUnit use the same rule.
    /// </summary>
    public void SetMinionsLane(int laneID)
    {
        PlayerCommand command = new PlayerCommand();
        command.buttonId = Common.GameButton.SetMinionLane;
        command.laneId = this.GetPlayerTeam() == Common.PlayerTeam.Red ? laneID : 1 - laneID;
        this.SendPlayerCommand(command);
    }

    internal void SpawnMinions(int laneID)
    {
        PlayerCommand command = new PlayerCommand();
        command.buttonId = Common.GameButton.SpawnMinions;
        command.laneId = this.GetPlayerTeam() == Common.PlayerTeam.Red ? laneID : 1 - laneID;
        this.SendPlayerCommand(command);
    }

    public void DeployUnit(Common.UnitType unitType, int laneID)
    {
        PlayerCommand command = new PlayerCommand();
        command.buttonId = Common.GameButton.SpawnUnit;
        command.key = (int)unitType;
        command.laneId = this.GetPlayerTeam() == Common.PlayerTeam.Red ? laneID : 1 - laneID;
        this.SendPlayerCommand(command);
    }

    public void DeployPowerup(Common.UnitType unitType)
    {
        PlayerCommand command = new PlayerCommand();
        command.buttonId = Common.GameButton.Powerup;
        command.key = (int)unitType;
        this.SendPlayerCommand(command);
    }

    /// <summary>
    /// Nothing is sent when the selected unit type has no unit on the field for the local team.
    /// OnRetreatUnitStop sends its end command without this check.
    /// </summary>
    public void OnRetreatUnitStart()
    {
        var retreatedUnit = simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam()).Where(u => u.unitType == Hud_HeroDeploy.UnitSelected).FirstOrDefault();
        if (retreatedUnit == null) return;

        PlayerCommand command = new PlayerCommand();
        command.key = (int)Hud_HeroDeploy.UnitSelected;
        command.buttonId = Common.GameButton.RetreatBegin;
        this.SendPlayerCommand(command);
    }

    public void OnRetreatUnitStop()
    {
        PlayerCommand command = new PlayerCommand();
        command.key = (int)Hud_HeroDeploy.UnitSelected;
        command.buttonId = Common.GameButton.RetreatEnd;
        this.SendPlayerCommand(command);
    }

    /// <summary>
    /// chatCount feeds the chat_use event sent by trackChatUsage.
    /// </summary>
    public void OnChat(int msgId)
    {
        PlayerCommand command = new PlayerCommand();
        command.key = msgId;
        command.buttonId = Common.GameButton.Chat;
        this.SendPlayerCommand(command);
        chatCount++;
    }

    /// <summary>
    /// Passes the sender's player id and the message id to the HUD.
    /// </summary>
    private void ReceiveChat(PlayerCommand serverCommand)
    {
        Messenger<int, int>.Broadcast(MessengerEventsEnum.BATTLE_CHAT_RECEIVED, serverCommand.playerId, serverCommand.key);
    }

    public void ClosePopups()
    {
        Messenger.Broadcast(MessengerEventsEnum.HUD_CLOSE_POPUPS);
    }

    /// <summary>
    /// Sends a spawn on behalf of the bot as BotButtonClick. Without lane_id in the parameters, it
    /// uses the lane of the first Red unit in the simulation.
    /// </summary>
    public void OnDeployEnemyUnit(Common.Parameters parameters)
    {
        PlayerCommand clientCommand = new PlayerCommand();
        clientCommand.buttonId = Common.GameButton.SpawnUnit;
        clientCommand.key = parameters.ParseInt("button_id");
        if (parameters.Contains("lane_id"))
        {
            clientCommand.laneId = parameters.ParseInt("lane_id");
        }
        else       
        {
            clientCommand.laneId = simulation.GetObjectsByType(Common.GameObjectType.Unit, Common.PlayerTeam.Red).First().lane;
        }
        Message m = Message.Create("BotButtonClick");
        clientCommand.Serialize(m);
        this.gameClient.Send(m);
    }

    public void OnDeployEnemyPowerup(Common.Parameters parameters)
    {
        throw new Exception("OnDeployEnemyPowerup not implemented");
    }

    public void OnPauseGame(Common.Parameters parameters)
    {
        SetTimeScale(0.0f);
    }

    public void OnResumeGame(Common.Parameters parameters)
    {
        SetTimeScale(1.0f);
    }

    /// <summary>
    /// Only sends the request; timeScale changes when a DevelopmentSetTimeScale message is
    /// processed, and a zero value halts stepping in FixedUpdate.
    /// </summary>
    public void SetTimeScale(float scale)
    {
        Message m = Message.Create("DevelopmentSetTimeScale");
        m.Add(scale);
        this.gameClient.Send(m);
    }

    private void OnDevelopmentSetTimeScale(ServiceMessages.Message m)
    {    
        timeScale = m.GetFloat(0);
    }

    public void Restart()
    {
        SceneManager.LoadScene("GameFlow");
    }

    /// <summary>
    /// A local client always sends the request.
    /// </summary>
    public void AddBot(bool dummy)
    {
        if (gameClient as PhotonGameClient && !(gameClient as PhotonGameClient).IsConnected)
        {
            //We have a delayed connection. Photon does not support calls before connection
            return;
        }

        gameClient.Send(dummy ? "AskForDummyBot" : "DevelopmentAskForBot");
    }

    public void BackButtonClick()
    {
        SceneManager.LoadScene("GameFlow");
    }

    public void DevelopmentEndMatch(MessageType.EndMatchResult result)
    {
        var m = Message.Create("DevelopmentEndMatch", result.ToString());
        this.gameClient.Send(m);
    }

    /// <summary>
    /// Sends the kill request and also runs the death handling locally at once.
    /// </summary>
    internal void DevelopmentKill(Common.GameObject go)
    {
        var m = Message.Create("DevelopmentKill", go.gameObjectId);
        this.gameClient.Send(m);
        Common.GameUtils.OnUnitDied(new Common.AttackContext(null, go, simulation, new HitParams()));
    }

    internal void DevelopmentRestore()
    {
        var m = Message.Create("DevelopmentRestore");
        this.gameClient.Send(m);
    }

    private bool surrender = false;
    public void Surrender()
    {
        var m = Message.Create("Surrender");
        this.gameClient.Send(m);
        // The surrender flag is reported in finish_combat and reset by trackStartGame.
        surrender = true;
    }
    

    public Common.Simulation GetSimulation()
    {
        return simulation;
    }

    /// <summary>
    /// Forwards to InfluenceHelper with the current simulation to list the objects an influence
    /// would reach from the given position, lane and speed.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Common.GameObject> TestInfluence(Common.GameObject gameObject,
        Common.PlayerTeam team, float posx, int lane, float speed, Messages.Influence influence)
    {
        return Common.InfluenceHelper.Affected(simulation, gameObject, team, posx, lane, speed, influence);
    }

    public string BattleId { get; private set; }
    private int chatCount;
    private bool restoring;
    private DateTime gameStarted;

    private bool isPlayingAgainstBot;
    private bool preloaded;

    /// <summary>
    /// BattleId is the connected room id for a PhotonGameClient and empty otherwise. This also
    /// resets the surrender flag, the chat counter and the start time used later by trackEndGame
    /// and trackChatUsage. It then sends start_combat with the team's levels and units.
    /// </summary>
    private void trackStartGame() {
        BattleId = !(this.gameClient as PhotonGameClient) ? "" : (this.gameClient as PhotonGameClient).ConnectedRoomId;
        gameStarted = DateTime.Now;
        surrender = false;
        chatCount = 0;

        int dmgLevel, hpLevel, globalLevel;
        Common.GameUtils.GetTeamStats(playerProfile, CoreContent.ContentParser, out dmgLevel, out hpLevel, out globalLevel);

        var eventName = "start_combat";
        var parameters = new Dictionary<string, string>() {
            {"battle_number", playerProfile.numBattles.ToString()},
            {"battle_id", BattleId},
            {"mode_id", NextGameMode.ToString()},
            {"user_level", Model.Profile.GetLevel(playerProfile, Content.Parser).ToString()},
            {"versus_bot", isPlayingAgainstBot ? bool.TrueString : bool.FalseString},
            {"team_damage", dmgLevel.ToString()},
            {"team_hitpoints", hpLevel.ToString()},
            {"team_levels", globalLevel.ToString()},
            {"invoker_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 0)},
            {"hero_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 1)},
            {"hero_2", Common.GameUtils.GetTeamUnitAt(playerProfile, 2)},
            {"hero_3", Common.GameUtils.GetTeamUnitAt(playerProfile, 3)},
            {"titan_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 4)},
            {"elo", playerProfile.pub.elo.ToString()},
            {"team_id", playerProfile.currentArmy.ToString()},
            {"sponsored_hero", playerProfile.armies[playerProfile.currentArmy].heroes
                .Join(playerProfile.sponsored.units.Where(s => s.isEquipped), u => u, s => s.name, (u,s) => u)
                .Any() ? bool.TrueString : bool.FalseString},
            {"campaign_step", PhotonGameClient.BattleConfig.campaignBattle.ToString() }
        };
        TrackingClient.trackCustomEvent (eventName, parameters);
    }

    private void trackEndGame(Messages.GameResult result) {
        int dmgLevel, hpLevel, globalLevel;
        Common.GameUtils.GetTeamStats(playerProfile, CoreContent.ContentParser, out dmgLevel, out hpLevel, out globalLevel);

        // Wall clock time since the room join, clamped between 0 and MAX_GAME_DURATION_SECONDS:
        // with a 300 second cap, 410 seconds is reported as 300.
        var duration = (DateTime.Now - gameStarted);
        int max = Mathf.FloorToInt(simulation.globals.Get("MAX_GAME_DURATION_SECONDS"));
        var time = Mathf.Max(0, Mathf.Min((float)duration.TotalSeconds, max));
        var isBotVictim = Common.Bot.ShouldFightAgainstVictimBot(playerProfile, Content.Parser);

        // A winner matching neither team is reported as draw.
        string result_id;
        if (result.winner == this.GetPlayerTeam()) {
            result_id = "win";
        } else if (result.winner == this.GetEnemyTeam()) {
            result_id = "lose";
        } else {
            result_id = "draw";
        }


        var eventName = "finish_combat";
        var parameters = new Dictionary<string, string>() {
            {"mode_id", NextGameMode.ToString()},
            {"battle_id", BattleId},
            {"surrender", surrender ? bool.TrueString : bool.FalseString},
            {"victory", result_id},
            {"user_level", Model.Profile.GetLevel(playerProfile, Content.Parser).ToString()},
            {"elo", playerProfile.pub.elo.ToString()},
            {"user_rank", playerProfile.pub.rank.ToString()},
            {"versus_bot", isPlayingAgainstBot ? bool.TrueString : bool.FalseString},
            {"victim_bot", isBotVictim.ToString()},
            {"team", GetPlayerTeam().ToString()},
            {"team_damage", dmgLevel.ToString()},
            {"team_hitpoints", hpLevel.ToString()},
            {"team_levels", globalLevel.ToString()},
            {"invoker_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 0)},
            {"hero_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 1)},
            {"hero_2", Common.GameUtils.GetTeamUnitAt(playerProfile, 2)},
            {"hero_3", Common.GameUtils.GetTeamUnitAt(playerProfile, 3)},
            {"titan_1", Common.GameUtils.GetTeamUnitAt(playerProfile, 4)},
            {"invoker_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 0).ToString()},
            {"hero_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 1).ToString()},
            {"hero_2_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 2).ToString()},
            {"hero_3_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 3).ToString()},
            {"titan_1_lvl", Common.GameUtils.GetTeamUnitLevelAt(playerProfile, 4).ToString()},
            {"battle_length", time.ToString()},
            {"player_points", GetPlayerInvoker().ScoreComponent.GetScore().ToString()},
            {"nb_towers", gameInfo.levelData.towers.Count().ToString()},
            {"campaign_step", PhotonGameClient.BattleConfig.campaignBattle.ToString() }
        };
        TrackingClient.trackCustomEvent (eventName, parameters);

        // Gems are tracked only when they rose: 120 after the match against 100 before gives 20.
        if (result.profile.gems > playerProfile.gems) {
            TrackingClient.trackGetCurrency("gems", result.profile.gems - playerProfile.gems, "finish_combat", NextGameMode.ToString());
        }
    }

    /// <summary>
    /// Sends chat_use only when at least one chat was sent during the match.
    /// </summary>
    private void trackChatUsage() {
        if (chatCount > 0) {
            TrackingClient.trackCustomEvent("chat_use", Tracking.Parameters(new string[] {
				"chat_usage", chatCount.ToString(),
				"user_level", Model.Profile.GetLevel(playerProfile, Content.Parser).ToString(),
				"fb_connected", (SocialManager.FacebookLoggedIn ? bool.TrueString : bool.FalseString)
            }));
        }
    }

    /// <summary>
    /// Returns 0 without an invoker, or without a unit of that type for the local team.
    /// </summary>
    internal float GetViewSpeed(Common.UnitType unitType)
    {
        var invoker = GetPlayerInvoker();
        if (invoker == null)
            return 0;

        var unit = simulation.GetObjectsByType(Common.GameObjectType.Unit, GetPlayerTeam()).Where(o => o.unitType == unitType).FirstOrDefault();
        return unit != null? Common.GameUtils.ViewSpeed(unit, unit.team): 0;
    }

    internal float GetRetreatCost()
    {
        return Common.MoveComponent.GetRetreatCost(simulation, Common.Simulation.FIXED_DELTA);
    }

    /// <summary>
    /// Counts the name across the units of all players' configs. For example, the same hero in both
    /// armies gives 2 and returns true.
    /// </summary>
    internal bool ManyUnitsExist(string name)
    {
        int count = gameInfo.playersConfig.SelectMany(p => p.units.Select(u => u.name)).Where(s => s == name).Count();
        return count >= 2;
    }
}
