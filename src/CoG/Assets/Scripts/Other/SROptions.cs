/*
 * Gives developers one shared set of debug-panel controls, labelled and ordered by the Category,
 * Sort and DisplayName attributes. Most profile actions edit the in-memory player profile and then
 * call Apply, which saves it, asks the server for the profile again and hides the panel. Actions
 * that need the server clock send "QuestsNow" and attach a handler to ClientSession.OnMessage; the
 * handler detaches itself once the reply arrives, then rewrites timestamps. Battle actions filter
 * the running simulation's objects with a predicate and kill the matches through GameManager. Two
 * repeating coroutines hosted on GameManager do this every second until stopped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ServiceMessages;
using InGame.Utils;

using System.Collections;
using System.Linq;
using Common;
using Lanes;
using SRDebugger;
using UnityEngine.SceneManagement;
using GameObject = UnityEngine.GameObject;
using Gacha = ServiceMessages.Gacha;

public class SROptions {

  /// <summary>
  /// Members are matched against profile unit names through ToString() in the UnitLevel,
  /// UnitPowerLevel and UnitAutoLevel properties. Renaming a member therefore makes those lookups
  /// miss the unit.
  /// </summary>
  public enum Unit
  {
    ArcherGirl,      ArcherGirlB,      ArcherGirlC,      
    ElementalMage,   ElementalMageB,   ElementalMageC,   
    RobVulcano,      RobVulcanoB,      RobVulcanoC,      
    DangerGirl,      DangerGirlB,      DangerGirlC,      
    MoonKnight,      MoonKnightB,      MoonKnightC,      
    HealerMonk,      HealerMonkB,      HealerMonkC,      
    Teleporter,      TeleporterB,      TeleporterC,      
    TeleportDummyDEF,TeleportDummyATK,
    TurtleTank,      TurtleTankB,      TurtleTankC,      
    Thor,            ThorB,            ThorC,            
    Alchemist,       AlchemistB,       AlchemistC,       
    Jumper,          JumperB,          JumperC,          
    Vampire,         VampireB,         VampireC,         
    Rhino,           RhinoB,           RhinoC,           
    Panda,           PandaB,           PandaC,           
    DraconianPrince, DraconianPrinceB, DraconianPrinceC, 
    Cyclops,         CyclopsB,         CyclopsC,         
    MechWarrior,     MechWarriorB,     MechWarriorC,     
    Zeus,            PrincessIronFan,  InvokerMage,       
    FireDragon,      Poseidon,         SerpentTree
  }
  /// <summary>
  /// Holds the unit that the Profile.Unit level properties currently read and write. It starts on
  /// ElementalMage.
  /// </summary>
  private Unit unitSelect = Unit.ElementalMage;

  /// <summary>
  /// Member names must equal entries in profile.data.totem_units, because the Totem_Unit level
  /// properties look them up with ToString().
  /// </summary>
  public enum TotemUnit
  {
    FireDragonMinion, PoseidonMinion, SerpentTreeMinion,
    FireDragonTower,  PoseidonTower,  SerpentTreeTower
  }
  private TotemUnit totemUnitSelect;

  /// <summary>
  /// Caches objects by name for ToggleObject. GameObject.Find only returns active objects, so once
  /// an object is hidden it can only be found again through this cache.
  /// </summary>
  private  Dictionary<string, GameObject> toggleObjects = new Dictionary<string, GameObject>();

  /// <summary>
  /// Handles of the running "no enemies" and "no minions" coroutines. Null means that mode is off,
  /// and the Stop methods need the handle to end the loop.
  /// </summary>
  private Coroutine destroyingEnemies;
  private Coroutine destroyingMinions;

  /// <summary>
  /// Carries the lower and upper bounds for a numeric property, such as 0 to 10 on the level
  /// properties. This class never clamps values against these bounds itself.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class NumberRangeAttribute : Attribute
  {
    public readonly double Max;
    public readonly double Min;

    public NumberRangeAttribute(double min, double max)
    {
      Min = min;
      Max = max;
    }
  }

  /// <summary>
  /// Carries a step size for a numeric property. No property in this class uses it.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class IncrementAttribute : Attribute
  {
    public readonly double Increment;
    public IncrementAttribute(double increment)
    {
      this.Increment = increment;
    }
  }
  //Overrides the default sort order of items within each category.
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
  public sealed class SortAttribute : Attribute
  {
    public readonly int SortPriority;
    public SortAttribute(int priority)
    {
      SortPriority = priority;
    }
  }

  //defines a text to be shown instead of the normal property/method name.
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
  public sealed class DisplayNameAttribute : Attribute
  {
    public readonly string Name;

    public DisplayNameAttribute(string name)
    {
      Name = name;
    }
  }


  #region ISROptions implementation
  /// <summary>
  /// The single shared instance. The selections, coroutine handles and toggle cache all live on it,
  /// so every panel action sees the same state.
  /// </summary>
  private static readonly SROptions _current = new SROptions();
  public event SROptionsPropertyChanged PropertyChanged;
  public static SROptions Current {
    get { return _current; }
  }

  /// <summary>
  /// Lets a setter tell the panel listeners that another property's value has changed, as the
  /// advertising setters do for each other.
  /// </summary>
  public void OnPropertyChanged(string propertyName)
  {
    if (PropertyChanged != null) {
      PropertyChanged(this, propertyName);
    }
  }

  #endregion
  #region Scenes
  [Category("Scenes")]
  public void Main_Menu() {
    // Loads the scene by name in Unity's default single mode, which replaces the scenes currently
    // loaded.
    SceneManager.LoadScene("Main_Menu");
  }

  [Category("Scenes")]
  public void GameFlow() {
    SceneManager.LoadScene("GameFlow");
  }

  [Category("Scenes.Battle")]
  public void Castles() {
    SceneManager.LoadScene("Battle_castles");
  }

  [Category("Scenes.Battle")]
  public void Lava() {
    SceneManager.LoadScene("Battle_lava");
  }

  [Category("Scenes.Battle")]
  public void Snow() {
    SceneManager.LoadScene("Battle_snow");
  }

  [Category("Scenes.Battle")]
  public void Forest() {
    SceneManager.LoadScene("Battle_forest");
  }
  #endregion
  #region Campaign
  [Category("Campaign")]
  [DisplayName("Current")]
  public int CampaignCurrentBattle { 
    // Gives the index of the battle just before the first Locked one. With statuses [Completed,
    // Fight, Locked, Locked], SkipWhile leaves 2 items, so the result is 4 - 2 - 1 = 1. With no
    // Locked battle the result is Count - 1, and if the first battle is Locked it is -1.
    get { 
      var campaignBattles = PlayerProfile.Instance.data.campaignBattles;
      return campaignBattles.Count - campaignBattles.SkipWhile(b => b.status != Model.Campaign.Status.Locked).Count() - 1; 
    }

    // Rewrites every status around the chosen index. With 5 battles and value 2, battles 0 and 1
    // become Completed, 2 becomes Fight, and 3 and 4 become Locked. A value of 9 is clamped to 4.
    // There is no lower clamp, so the value must be at least 0 for the indexer to accept it.
    set { 
      var campaignBattles = PlayerProfile.Instance.data.campaignBattles;
      value = Math.Min(value, campaignBattles.Count - 1);
      for (int i = 0; i < value; ++i) {
        campaignBattles[i].status = Model.Campaign.Status.Completed;
      }
      campaignBattles[value].status = Model.Campaign.Status.Fight;
      for (int i = value + 1; i < campaignBattles.Count; ++i) {
        campaignBattles[i].status = Model.Campaign.Status.Locked;
      }
    }
  }

  [Category("Campaign")]
  [DisplayName("Claimable")]
  public void CampaignAllClaimable() {
    // Sets every battle to Claim whatever its current status. Neither campaign control saves the
    // profile; that is left to Apply.
    var campaignBattles = PlayerProfile.Instance.data.campaignBattles;
    foreach (CampaignBattle campaignBattle in campaignBattles) {
      campaignBattle.status = Model.Campaign.Status.Claim;
    }
  }
  #endregion
  #region Battle Match
  [Category("Battle")]
  [DisplayName("Kill All Towers")]
  [Sort(10)]
  public void DestroyAllTowers() {
    var gameManager = GameManager.Instance;
    // Matches towers of both teams.
    DestroyUnits(gameManager, o => o.type == GameObjectType.Tower);
  }

  [Category("Battle")]
  [DisplayName("Kill own towers")]
  [Sort(11)]
  public void DestroyYourTowers() {
    var gameManager = GameManager.Instance;
    // Matches both towers and minions, but only those on the player's team. DestroyHisTowers uses
    // the same filter for the other teams.
    DestroyUnits(gameManager, o => (o.type == GameObjectType.Tower || o.type == GameObjectType.Minion) && o.team == gameManager.GetPlayerTeam());
  }

  [Category("Battle")]
  [DisplayName("Kill enemy towers")]
  [Sort(12)]
  public void DestroyHisTowers() {
    var gameManager = GameManager.Instance;
    DestroyUnits(gameManager, o => (o.type == GameObjectType.Tower || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam());
  }

  [Category("Battle")]
  [DisplayName("Kill own units")]
  [Sort(21)]
  public void DestroyYourUnits() {
    var gameManager = GameManager.Instance;
    DestroyUnits(gameManager, o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team == gameManager.GetPlayerTeam());
  }

  [Category("Battle")]
  [DisplayName("Kill enemy units")]
  [Sort(22)]
  public void DestroyHisUnits() {
    var gameManager = GameManager.Instance;
    DestroyUnits(gameManager, o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam());
  }

  /// <summary>
  /// Never ends by itself; only StopCoroutine with the stored handle stops it. The first pass hides
  /// the debug panel, and later passes pass false so the panel is not closed every interval while
  /// someone is using it.
  /// </summary>
  private IEnumerator DestroyUnitsEvery(float time, GameManager gameManager, Func<Common.GameObject, bool> where)
  {
    bool first = true;
    while (true)
    {
      DestroyUnits(gameManager, where, first);
      first = false;
      yield return new WaitForSeconds(time);
    }
  }

  [Category("Battle")]
  [DisplayName("No enemies mode")]
  [Sort(28)]
  public void StartNoEnemiesMode() {
    var gameManager = GameManager.Instance;
    // Refuses a second start. A second coroutine would overwrite the handle, and Stop could then
    // no longer reach the first one.
    if (destroyingEnemies == null) {
      // The coroutine runs on the GameManager object at a 1-second interval. It kills every
      // enemy-team unit and minion it finds.
      destroyingEnemies = gameManager.StartCoroutine(DestroyUnitsEvery(1, gameManager, o => (o.type == GameObjectType.Unit || o.type == GameObjectType.Minion) && o.team != gameManager.GetPlayerTeam()));
      Debug.Log("No enemies mode started!");
    } else {
      Debug.LogError("Enemy units already disabled!");
    }
  }

  [Category("Battle")]
  [DisplayName("Stop no enemies mode")]
  [Sort(29)]
  public void StopNoEnemiesMode() {
    var gameManager = GameManager.Instance;
    if (destroyingEnemies != null) {
      gameManager.StopCoroutine(destroyingEnemies);
      // Clearing the handle is what lets StartNoEnemiesMode run again later.
      destroyingEnemies = null;
      Debug.Log("No enemies mode stopped!");
    } else {
      Debug.LogError("No enemies mode was not active!");
    }
  }


  [Category("Battle")]
  [DisplayName("No minions mode")]
  [Sort(28)]
  public void StartNoMinionsMode() {

    var gameManager = GameManager.Instance;
    if (destroyingMinions == null) {
      // Unlike the enemies mode, this filter has no team check, so minions of both sides are
      // removed.
      destroyingMinions = gameManager.StartCoroutine(DestroyUnitsEvery(1, gameManager, o => (o.type == GameObjectType.Minion)));
      Debug.Log("No minions mode started!");
    } else {
      Debug.LogError("Minions already disabled!");
    }
  }

  [Category("Battle")]
  [DisplayName("Stop no minions mode")]
  [Sort(29)]
  public void StopNoMinionsMode() {
    var gameManager = GameManager.Instance;
    if (destroyingMinions != null) {
      gameManager.StopCoroutine(destroyingMinions);
      destroyingMinions = null;
      Debug.Log("No minions mode stopped!");
    } else {
      Debug.LogError("No minions mode was not active!");
    }
  }

  [Category("Battle")]
  [DisplayName("Kill all units")]
  [Sort(20)]
  public void DestroyAllUnits() {
    var gameManager = GameManager.Instance;
    DestroyUnits(gameManager, o => o.type == GameObjectType.Unit || o.type == GameObjectType.Minion);
  }

  [Category("Battle")]
  [DisplayName("Win")]
  [Sort(1)]
  public void WinMatch() {
    var gameManager = GameManager.Instance;
    // Win and Lose both kill an Invoker through the simulation: the enemy's for Win, the player's
    // own for Lose. The match result then follows from the game's normal handling. Draw instead
    // calls EndMatch directly.
    DestroyUnits(gameManager, o => o.type == GameObjectType.Invoker && o.team != gameManager.GetPlayerTeam());
  }

  [Category("Battle")]
  [DisplayName("Draw")]
  [Sort(3)]
  public void DrawMatch()
  {
    // Draft is the EndMatchResult member that this class uses for a draw.
    EndMatch(MessageType.EndMatchResult.Draft);
  }

  [Category("Battle")]
  [DisplayName("Lose")]
  [Sort(2)]
  public void LoseMatch() {
    var gameManager = GameManager.Instance;
    DestroyUnits(gameManager, o => o.type == GameObjectType.Invoker && o.team == gameManager.GetPlayerTeam());
  }

  /// <summary>
  /// Forces the match result through GameManager.DevelopmentEndMatch. Outside a battle,
  /// GameManager.Instance is null, so it only logs and returns.
  /// </summary>
  private void EndMatch(MessageType.EndMatchResult result) {
    var _gameManager = GameManager.Instance;

    if (_gameManager == null) {
      Debug.LogError("Win/Lose Match button only works while you're playing a battle.");
      return;
    }
    _gameManager.DevelopmentEndMatch(result);
    SRDebug.Instance.HideDebugPanel();
  }

  /// <summary>
  /// Kills every simulation object that matches the predicate. When no battle is running it logs
  /// and returns. closePanel defaults to true, so one-off buttons hide the panel while the
  /// repeating coroutine can keep it open.
  /// </summary>
  private void DestroyUnits(GameManager gameManager, Func<Common.GameObject, bool> where, bool closePanel = true) {
    if (gameManager == null) {
      Debug.LogError("Match buttons only work while you're playing a battle.");
      return;
    }

    var simulation = gameManager.GetSimulation();
    foreach (Common.GameObject wo in simulation.GetObjects().Where(where)) {
      gameManager.DevelopmentKill(wo);
    }
    if (closePanel) {
      SRDebug.Instance.HideDebugPanel();
    }
  }
  #endregion

  #region Battle Params
  [Category("Battle")]
  [DisplayName("Invoker powerup")]
  [Sort(10)]
  public void InvokerPowerup() {
    var gameManager = GameManager.Instance;
    // Asks GameManager to deploy the Invoker powerup. There is no null check here, so this is
    // meant to be used during a battle.
    gameManager.DeployPowerup(Common.UnitType.Invoker);
  }

  [Category("Battle")]
  [DisplayName("Test Rejoin")]
  [Sort(1000)]
  public void ForceStateRestore() {
    var _gameManager = GameManager.Instance;
    // Asks GameManager to restore the battle state, which exercises the rejoin path.
    _gameManager.DevelopmentRestore();
  }

  [Category("Battle")]
  [DisplayName("Trigger Timeout")]
  [Sort(1000)]
  public void TriggerTimeout() {
    // The error code is stored before the broadcast, so it is already set when the GAME_ON_ERROR
    // listeners run.
    ConnectionError.lastError = "game_ping_timeout";
    Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Ping was too high");
  }

  #endregion
  #region User Profile
  [Category("Profile")]
  [DisplayName("Apply")]
  [Sort(100)]
  public void Apply()
  {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    profile.SaveAll();
    ClientSession.instance.Send("ProfileRequest");
    SRDebug.Instance.HideDebugPanel();

  }

  /// <summary>
  /// Reads a public field of profile.data by name through reflection. The field must be an int for
  /// the unboxing cast to succeed, and a misspelled name makes GetField return null so the call
  /// throws. Returns 0 when there is no profile.
  /// </summary>
  private int GetProfileProperty(string property) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return 0;
    }

    return (int)profile.data.GetType().GetField(property).GetValue(profile.data);
  }

  /// <summary>
  /// Writes the field in memory only. Nothing is saved until Apply runs.
  /// </summary>
  private void SetProfileProperty(string property, int value) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    profile.data.GetType().GetField(property).SetValue(profile.data, value);
  }

  /// <summary>
  /// Works like GetProfileProperty, but reads from the public part of the profile,
  /// profile.data.pub.
  /// </summary>
  private int GetPublicProfileProperty(string property) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return 0;
    }

    return (int)profile.data.pub.GetType().GetField(property).GetValue(profile.data.pub);
  }

  private void SetPublicProfileProperty(string property, int value) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    profile.data.pub.GetType().GetField(property).SetValue(profile.data.pub, value);
  }

  /// <summary>
  /// Generic form for fields that are not int, such as the double elo field. The unboxing cast
  /// needs T to match the field type exactly.
  /// </summary>
  private T GetPublicProfileProperty<T>(string property) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return default(T);
    }

    return (T)profile.data.pub.GetType().GetField(property).GetValue(profile.data.pub);
  }

  private void SetPublicProfileProperty<T>(string property, T value) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    profile.data.pub.GetType().GetField(property).SetValue(profile.data.pub, value);
  }
  #endregion
  #region User Profile - General
  [Category("Profile")]
  [Sort(0)]
  public void ResetPlayerProfile() {
    // Three messages are sent in order: reset, grant the guaranteed box, then fetch the fresh
    // profile. OnResetComplete finishes the job when "ProfileLoaded" arrives.
    ClientSession.instance.Send("ProfileReset");
    ClientSession.instance.Send("GachaGuaranteed");
    ClientSession.instance.Send("ProfileRequest");
    // The handler removes itself when it handles "ProfileLoaded", so each reset adds exactly one
    // subscription and removes it again.
    ClientSession.instance.OnMessage += OnResetComplete;
    if (Tutorial.Instance != null) {
      Tutorial.Instance.ResetTutorial(String.Empty);
    }
    SRDebug.Instance.HideDebugPanel();
    Debug.Log("Player profile has been successfully reset.");
  }

  [Category("Profile")]
  [Sort(10)]
  public void UnlockAllUnits() {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    // Raises level-0 entries to 1 and leaves higher levels unchanged, across normal, totem and
    // disabled units alike.
    foreach (var unit in profile.data.units) {
      unit.level = Math.Max(1, unit.level);
    }
    foreach (var unit in profile.data.totem_units) {
      unit.level = Math.Max(1, unit.level);
    }
    foreach (var unit in profile.data.disabled_units) {
      unit.level = Math.Max(1, unit.level);
    }
    Apply();
    Debug.Log("Units successfully unlocked.");
  }

  [Category("Profile")]
  [Sort(11)]
  public int NumBattles {
    // These string names must match the field names on profile.data exactly, because
    // GetProfileProperty and SetProfileProperty look them up by reflection.
    get { return GetProfileProperty("numBattles"); }
    set { SetProfileProperty("numBattles", value); }
  }

  [Category("Profile")]
  [Sort(12)]
  public int Season {
    get { return GetProfileProperty("season"); }
    set { SetProfileProperty("season", value); }
  }

  [Category("Profile")]
  [Sort(13)]
  public int Gems {
    get { return GetProfileProperty("gems"); }
    set { SetProfileProperty("gems", value); }
  }

  [Category("Profile")]
  [Sort(14)]
  public string SetLanguage
  { 
    get { 
      return LocUtils.GetLanguage();
    } 
    set { 
      // Passes the typed text straight to LocUtils, and the getter reads back whatever LocUtils
      // currently reports.
      LocUtils.SetLanguage(value);
    }
  }

  [Category("Profile")]
  [Sort(15)]
  public void RateTheApp() {
    // Clears the "rating done" flag and stores a reminder date RATE_THE_APP_TIME seconds in the
    // past. The date is written as DateTime.ToString() text in the current culture's format.
    PlayerPrefs.SetInt("rating_done", 0);
    PlayerPrefs.SetString("last_remainder_date", DateTime.Now.AddSeconds(-Content.Globals.GetInt("RATE_THE_APP_TIME")).ToString());
  }

  private void OnResetComplete(Message m) {
    // Ignores every message except "ProfileLoaded". That one is first parsed into the profile,
    // then used as the base for unlocking starter units.
    if (m.Type == "ProfileLoaded") {
      ClientSession.instance.OnMessage -= OnResetComplete;
      var profile = PlayerProfile.Instance;
      profile.data.ParseFromMessage(m);

      // Lazily ordered by throws, ascending. For each unlock entry it takes the token at the
      // profile's unlock_preset index.
      var tokens = from r in Lanes.Content.Parser.unlockOrder
      orderby r.throws
      select r.tokens.ElementAtChecked(profile.data.unlock_preset);
      
      using (var it = tokens.GetEnumerator()) {
        // Stops when no army has fewer than ARMY_SIZE heroes, or when the tokens run out. Each
        // token raises its named unit from level 0 to 1 and leaves any unit already above 0 as it
        // is.
        while (profile.data.armies.Any(a => a.heroes.Count < Model.Army.ARMY_SIZE) && it.MoveNext()) {
          var t = it.Current;
          var u = profile.data.units.Find(unit => unit.name == t);
          if (u.level == 0) {
            u.level = 1;
          }
        }
      }
      
      // Saves the adjusted profile and asks the server for it again, the same steps Apply takes,
      // but without touching the panel.
      profile.SaveAll();
      ClientSession.instance.Send("ProfileRequest");
    }
  }

  [Category("Profile")]
  [Sort(1)]
  public void ResetPlayerProfileForTutorial() {
    // Sends the same reset sequence as ResetPlayerProfile but attaches no OnResetComplete handler,
    // so no starter units are unlocked here.
    ClientSession.instance.Send("ProfileReset");
    ClientSession.instance.Send("GachaGuaranteed");
    ClientSession.instance.Send("ProfileRequest");
    if (Tutorial.Instance != null) {
      Tutorial.Instance.ResetTutorial(String.Empty);
      // The TutorialEnabled setter hides and reopens the panel. The HideDebugPanel call below then
      // closes it again, so the panel ends up hidden.
      TutorialEnabled = true;
    }
    SRDebug.Instance.HideDebugPanel();
  }
  #endregion

  #region Device
  [Category("Account")]
  [DisplayName("Device User")]
  public int DeviceUserId {
    // Reads the stored device user id. PlayerPrefs.GetInt returns 0 when the key has never been
    // set.
    get { return PlayerPrefs.GetInt("DeviceUserId"); }
    set {
      PlayerPrefs.SetInt("DeviceUserId", value);
    }
  }

  [Category("Account")]
  public void Reload() {
    ClientSession.instance.RestartClient();
    SRDebug.Instance.HideDebugPanel(); // Close the debug console
  }

  [Category("Account")]
  public void UnlinkDevice()
  {
    // Calls LinkRestore on the account manager with true.
    AccountManager.Instance.LinkRestore(true);
  }

  #endregion
  #region User Profile - Achievements

  /// <summary>
  /// Spreads the values of every achievement except the last evenly from 0 up to its goal and marks
  /// them not completed. With 5 achievements the divisor is 3, so indices 0 to 3 get 0, 1/3, 2/3
  /// and 3/3 of their goal. The spread needs at least three achievements.
  /// </summary>
  private void DebugAchievements() {
    var achievements = PlayerProfile.Instance.data.achievements;
    for (int i = 0; i < achievements.Count - 1; i++) {
      var achievement = achievements[i];
      var definition = Content.Achievements[achievement.id];
      achievement.completed = false;
      achievement.claimed = false;
      achievement.seen = false;
      achievement.value = (int)((float)i / (float)(achievements.Count - 2) *  Model.Achievements.GetGoal(definition, Lanes.Content.Parser));
    }
    // The second-to-last entry already holds its full goal from the loop and is marked completed
    // but left unclaimed. The last entry is set completed and claimed.
    achievements[achievements.Count - 2].completed = true;
    var lastAchievement = achievements[achievements.Count - 1];
    lastAchievement.value = Model.Achievements.GetGoal(lastAchievement, Lanes.Content.Parser);
    lastAchievement.completed = true;
    lastAchievement.claimed = true;
    lastAchievement.seen = false;
    Apply();
  }

  /// <summary>
  /// Marks every achievement completed and unclaimed, with its value set to the goal, so all of
  /// them show as claimable.
  /// </summary>
  private void DebugAchievementsClaimable() {
    var achievements = PlayerProfile.Instance.data.achievements;
    for (int i = 0; i < achievements.Count; i++) {
      var achievement = achievements[i];
      var definition = Content.Achievements[achievement.id];
      achievement.completed = true;
      achievement.claimed = false;
      achievement.seen = false;
      achievement.value = Model.Achievements.GetGoal(definition, Lanes.Content.Parser);
    }
    Apply();
  }

  /// <summary>
  /// Handles the "QuestsNow" reply, whose first argument is the server time. The handler detaches
  /// before the profile null check, so it runs at most once per request even when there is no
  /// profile.
  /// </summary>
  private void DebugQuestsSkippable(Message m) {
    if (m.Type == "QuestsNow") {
      var serverTime = Common.StringDate.DateTime(m.GetString(0));
      ClientSession.instance.OnMessage -= DebugQuestsSkippable;
      var profile = PlayerProfile.Instance;
      if (profile == null) {
        return;
      }
      var quests = profile.data.quests;
      foreach (var q in quests.Take(Content.Globals.GetInt("NUM_QUESTS")))
      {
        var def = Content.Quests[q.id];
        q.seenNextReady = false;
        // Sets the timestamp so that timestamp + timeNext hours lands 5 seconds after the server's
        // current time. With timeNext 4, the timestamp is 3 h 59 m 55 s before server time.
        q.timestamp = Common.StringDate.String(serverTime - TimeSpan.FromHours(def.timeNext) + TimeSpan.FromSeconds(5));
      }
      Apply();
    }
  }

  /// <summary>
  /// Uses the same timestamp shift as DebugQuestsSkippable. It also unlocks each of the first
  /// NUM_QUESTS quests and completes all of their stages.
  /// </summary>
  private void DebugQuestsClaimableSkippable(Message m) {
    if (m.Type == "QuestsNow") {
      var serverTime = Common.StringDate.DateTime(m.GetString(0));
      ClientSession.instance.OnMessage -= DebugQuestsClaimableSkippable;
      var profile = PlayerProfile.Instance;
      if (profile == null) {
        return;
      }
      var quests = profile.data.quests;
      foreach (var q in quests.Take(Content.Globals.GetInt("NUM_QUESTS")))
      {
        var def = Content.Quests[q.id];
        q.timestamp = Common.StringDate.String(serverTime - TimeSpan.FromHours(def.timeNext) + TimeSpan.FromSeconds(5));
        q.locked = false;
        q.seenNextReady = false;
        foreach (var s in q.stages) {
          s.completed = true;
        }
      }
      Apply();
    }
  }

  /// <summary>
  /// Uses the same shift and completes all stages, but sets the quests locked instead of unlocked.
  /// </summary>
  private void DebugQuestsNextReady(Message m) {
    if (m.Type == "QuestsNow") {
      var serverTime = Common.StringDate.DateTime(m.GetString(0));
      ClientSession.instance.OnMessage -= DebugQuestsNextReady;
      var profile = PlayerProfile.Instance;
      if (profile == null) {
        return;
      }
      var quests = profile.data.quests;
      foreach (var q in quests.Take(Content.Globals.GetInt("NUM_QUESTS")))
      {
        var def = Content.Quests[q.id];
        q.timestamp = Common.StringDate.String(serverTime - TimeSpan.FromHours(def.timeNext) + TimeSpan.FromSeconds(5));
        q.locked = true;
        q.seenNextReady = false;
        foreach (var s in q.stages) {
          s.completed = true;
        }
      }
      Apply();
    }
  }
  #endregion  

  #region User Profile - Quests

  [Category("Profile.Quests")]
  [DisplayName("All claimable")]
  public void SetDebugQuestsClaimable()
  {
    var profile = PlayerProfile.Instance;
    // Completes every stage of the first NUM_QUESTS quests and leaves their timestamps alone.
    // Unlike its siblings there is no profile null check.
    foreach (var q in profile.data.quests.Take(Content.Globals.GetInt("NUM_QUESTS"))) {
      foreach (var s in q.stages) {
        s.completed = true;
      }
    }
    Apply();
  }

  [Category("Profile.Quests")]
  [DisplayName("3 complete")]
  public void SetQuest3complete() {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    var quests = profile.data.quests;
    // Targets the third quest slot, so the profile needs at least three quests. Its stages are
    // replaced by a single completed stage.
    var q = quests[2];
    q.stages = new List<QuestStage>();
    q.stages.Add(new QuestStage());
    q.stages[0].completed = true;
    q.seenNextReady = false;

    Apply();
  }

  [Category("Profile.Quests")]
  [DisplayName("All next ready")]
  public void SetDebugQuestsNextReady()
  {
    // The handler is attached before the request is sent, so it is already in place when the reply
    // is delivered.
    ClientSession.instance.OnMessage += DebugQuestsNextReady;
    ClientSession.instance.Send("QuestsNow");
  }

  [Category("Profile.Quests")]
  [DisplayName("All ready")]
  public void SetDebugQuestsSkippable()
  {
    ClientSession.instance.OnMessage += DebugQuestsSkippable;
    ClientSession.instance.Send("QuestsNow");
  }

  [Category("Profile.Quests")]
  [DisplayName("All claimable & ready")]
  public void SetDebugQuestsClaimableSkippable()
  {
    ClientSession.instance.OnMessage += DebugQuestsClaimableSkippable;
    ClientSession.instance.Send("QuestsNow");
  }

  /// <summary>
  /// Input for DebugSetApply: the id of the quest to create.
  /// </summary>
  [Category("Profile.Quests.Set")]
  [DisplayName("Id")]
  [Sort(200)]
  public string QuestSetId { set; get; }

  /// <summary>
  /// Target slot in profile.data.quests for DebugSetApply. It must also be a valid index into that
  /// list.
  /// </summary>
  [Category("Profile.Quests.Set")]
  [DisplayName("Slot")]
  [Sort(300)]
  [NumberRange(0, 5)]
  public int QuestSetSlot { set; get; }

  [Category("Profile.Quests.Set")]
  [DisplayName("Set")]
  [Sort(1000)]
  public void DebugSetApply()
  {
    var profile = PlayerProfile.Instance;
    if (profile != null)
    {
      // Builds a quest from QuestSetId with a new Random. A null result means the id could not be
      // turned into a quest, and nothing is changed.
      var quest = Model.Quests.CreateQuest(Lanes.Content.Parser, QuestSetId, profile.data, new System.Random());
      if (quest != null)
      {
        profile.data.quests[QuestSetSlot] = quest;
        Apply();
      }
      else
      {
        Debug.LogError("Couldn't create quest " + QuestSetId + "!");
      }
    }
  }
  #endregion

  #region User Quests
  #endregion
  #region User Profile - Achievements

  [Category("Profile.Achievements")]
  [DisplayName("Debug")]
  public void SetDebugAchievements()
  {
    DebugAchievements();
  }

  [Category("Profile.Achievements")]
  [DisplayName("All claimable")]
  public void SetAchievementsClaimable()
  {
    DebugAchievementsClaimable();
  }

  #endregion

  #region User Profile - Gacha

  [Category("Profile.Gacha")]
  [Sort(1)]
  public void AddGacha1() {
    AddGacha(1);
  }

  [Category("Profile.Gacha")]
  [Sort(3)]
  public void AddGacha10() {
    AddGacha(10);
  }

  [Category("Profile.Gacha")]
  [Sort(5)]
  public void AddGacha100() {
    AddGacha(100);
  }

  [Category("Profile.Gacha")]
  [Sort(7)]
  public void FreeBoxReady() {
    var profile = PlayerProfile.Instance;
    // DateTime.MinValue puts the last free box as far in the past as possible.
    profile.data.last_free_gacha = System.DateTime.MinValue;
    Apply();
  }

  [Category("Profile.Gacha")]
  [Sort(8)]
  public void OpenAll() {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    // Creates a temporary object holding an OpenAllGatchas component set to the current box count
    // and flagged for destruction when done. It then asks the server to throw that many boxes in
    // one "GachaThrow" message.
    var go = new GameObject("DEBUG-OpenAll");
    var comp = NGUITools.AddMissingComponent<OpenAllGatchas>(go);
    comp.destroyWhenDone = true;
    comp.bClicked = true;
    comp.throws = profile.data.gachas.Count;
    var message = Message.Create("GachaThrow", profile.data.gachas.Count);
    ClientSession.instance.Send(message);
  }

  /// <summary>
  /// Adds n boxes. Each gets a type picked uniformly from Content.Boxes, excluding "Guaranteed".
  /// The query is re-enumerated on every pick. If no other box type exists, r.Next(0) returns 0 and
  /// ElementAt throws.
  /// </summary>
  private void AddGacha(int n) {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }
    var r = new System.Random();
    for (int i = 0; i < n; ++i) {
      var gacha = new Gacha();
      var boxes = from b in Content.Boxes.Values where b.id != "Guaranteed" select b;
      gacha.type = boxes.ElementAt(r.Next(boxes.Count())).id;
      profile.data.gachas.Add(gacha);
    }
    Apply();
  }

  [Category("Profile.Gacha")]
  [Sort(9)]
  public void AddTrainingBox() {
    var profile = PlayerProfile.Instance;
    if (profile == null) {
      return;
    }

    var training = new Gacha();
    // The training box always gets the fixed type "BoxTraining" and guaranteed_id 2.
    training.type = "BoxTraining";
    training.guaranteed_id = 2;
    profile.data.gachas.Add(training);
    Apply();
  }

  [Category("Profile.Gacha")]
  [Sort(10)]
  public void RewardBoxReset() {
    if (PlayerProfile.Instance != null) {
      if (PlayerProfile.Instance.data != null) {
        // Zeroes the accumulated score and its last box, and sets its start time to
        // DateTime.MinValue. Nothing here saves these changes.
        PlayerProfile.Instance.data.accumulatedScore.last_box = 0;
        PlayerProfile.Instance.data.accumulatedScore.score = 0;
        PlayerProfile.Instance.data.accumulatedScore.started = DateTime.MinValue;
      }
    }
  }
  #endregion
  #region User Profile - Rank
  [Category("Profile.Rank")]
  [DisplayName("Rank")]
  [Sort(10)]
  public int Rank {
    get { return GetPublicProfileProperty("rank"); }
    set {
      var profile = PlayerProfile.Instance;
      // Marks every ranking reward from index value to the end as unlocked, then stores the rank.
      // With 10 rewards and rank 7, rewards 7, 8 and 9 are unlocked. Rewards already unlocked are
      // never locked again.
      for (int i = profile.data.ranking_rewards.Count - 1; i >= value; --i) {
        profile.data.ranking_rewards[i].unlocked = true;
      }

      SetPublicProfileProperty("rank", value);
    }
  }

  [Category("Profile.Rank")]
  [DisplayName("Badges")]
  [Sort(11)]
  public int Badges {
    // Badges shown in the panel are the profile's "stars" field.
    get { return GetProfileProperty("stars"); }
    set { SetProfileProperty("stars", value); }
  }

  [Category("Profile.Rank")]
  [DisplayName("ELO")]
  [Sort(10)]
  public double Elo {
    // Uses the generic accessor because elo is a double.
    get { return GetPublicProfileProperty<double>("elo"); }
    set { SetPublicProfileProperty<double>("elo", value);} 
  }
  #endregion
	#region User Profile - Unit
  [Category("Profile.Unit")]
  [DisplayName("Apply")]
  [Sort(1000)]
  public void UnitApply()
  { 
    Apply();
  }

  [Category("Profile.Unit")]
  [DisplayName("Select")]
  [Sort(0)]
  public Unit UnitSelect
  {
    get { return unitSelect; }
    set
    {
      unitSelect = value;
      // Notifies PropertyChanged listeners under the name "UnitSelect" after storing the new
      // selection.
      OnPropertyChanged("UnitSelect");
    }
  }

  [Category("Profile.Unit")]
  [DisplayName("Level")]
  [Sort(10)]
  [NumberRange(0,10)]
  public int UnitLevel
  { 
    get {
      var profile = PlayerProfile.Instance;
      try
      {
        // Looks up the unit whose name equals the selected enum member. When none matches,
        // List.Find returns null and the member access throws; the catch logs it and returns -1. A
        // missing profile also ends up in the catch.
        return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        // Failures are logged and nothing changes. A successful write is only saved by the Apply
        // button.
        profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
      }
    }
  }

  [Category("Profile.Unit")]
  [DisplayName("Powerup Level")]
  [Sort(20)]
  [NumberRange(0,10)]
  public int UnitPowerLevel
  { 
    get 
    {
      var profile = PlayerProfile.Instance;
      try
      {
        // Same lookup as UnitLevel, but reads power_level.
        return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).power_level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).power_level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
      }
    }
  }

  [Category("Profile.Unit")]
  [DisplayName("Auto Level")]
  [Sort(30)]
  [NumberRange(0,10)]
  public int UnitAutoLevel
  { 
    get 
    {
      var profile = PlayerProfile.Instance;
      try
      {
        // Same lookup as UnitLevel, but reads auto_level.
        return profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).auto_level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        profile.data.units.Find(unit => unit.name == UnitSelect.ToString()).auto_level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", UnitSelect.ToString(), e.Message));
      }
    }
  }

  [Category("Profile.Unit")]
  [DisplayName("Sponsored Timer")]
  [Sort(1000)]
  public void sponsoredTimer()
  {
    // Asks for server time first. sponsoredTimerChange then backdates the sponsorship start once
    // the reply arrives.
    ClientSession.instance.OnMessage += sponsoredTimerChange;
    ClientSession.instance.Send("QuestsNow");
  }

  private void sponsoredTimerChange(Message m)
  {
    if (m.Type == "QuestsNow")
    {
      var serverTime = Common.StringDate.DateTime(m.GetString(0));
      ClientSession.instance.OnMessage -= sponsoredTimerChange;
      var profile = PlayerProfile.Instance;
      if (profile == null)
      {
        return;
      }
      double lifetime = Content.Globals.GetInt("SPONSORED_DURATION");
      // Sets started to SPONSORED_DURATION seconds before server time, plus 30 seconds, so started
      // + duration lands 30 seconds after the server's current time.
      profile.data.sponsored.started = serverTime - TimeSpan.FromSeconds(lifetime) + TimeSpan.FromSeconds(30);
      Apply();
    }
  }

  #endregion
  #region User Profile - Totem_Unit
  [Category("Profile.Totem_Unit")]
  [DisplayName("Apply")]
  [Sort(1000)]
  public void TotemApply()
  { 
    Apply();
  }

  [Category("Profile.Totem_Unit")]
  [DisplayName("Select")]
  [Sort(0)]
  public TotemUnit TotemUnitSelect
  {
    get { return totemUnitSelect; }
    set
    {
      totemUnitSelect = value;
      // Notifies PropertyChanged listeners with the same name, "UnitSelect", that UnitSelect uses.
      OnPropertyChanged("UnitSelect");
    }
  }

  [Category("Profile.Totem_Unit")]
  [DisplayName("Apply")]
  [Sort(1000)]
  public void TotemUnitApply()
  { 
    Apply();
  }

  [Category("Profile.Totem_Unit")]
  [DisplayName("Level")]
  [Sort(10)]
  [NumberRange(0,10)]
  public int TotemUnitLevel
  { 
    get {
      var profile = PlayerProfile.Instance;
      try
      {
        // Same lookup pattern as UnitLevel, but over profile.data.totem_units, returning -1 when
        // the selected totem is missing.
        return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
      }
    }
  }

  [Category("Profile.Totem_Unit")]
  [DisplayName("Powerup Level")]
  [Sort(20)]
  [NumberRange(0,10)]
  public int TotemUnitPowerLevel
  { 
    get 
    {
      var profile = PlayerProfile.Instance;
      try
      {
        return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).power_level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).power_level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
      }
    }
  }

  [Category("Profile.Totem_Unit")]
  [DisplayName("Auto Level")]
  [Sort(30)]
  [NumberRange(0,10)]
  public int TotemUnitAutoLevel
  { 
    get 
    {
      var profile = PlayerProfile.Instance;
      try
      {
        return profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).auto_level;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));

        return -1;
      }
    }
    set { 
      var profile = PlayerProfile.Instance;
      try
      {
        profile.data.totem_units.Find(unit => unit.name == TotemUnitSelect.ToString()).auto_level = value;
      }
      catch(Exception e)
      {
        Debug.LogError(string.Format("SrOptions.get_UnitLevel ({0}) : {1}", TotemUnitSelect.ToString(), e.Message));
      }
    }
  }
  #endregion
  #region Tutorial
  [Category("Tutorial")]
  [Sort(0)]
  public bool TutorialEnabled {
    // Stored as "True" or "False" text. When the key is missing, Tutorial.DefaultEnabledState is
    // the fallback.
    get { return PlayerPrefs.GetString("tutorial", Tutorial.DefaultEnabledState) == bool.TrueString; }
    set {
      PlayerPrefs.SetString("tutorial", value ? bool.TrueString : bool.FalseString);
      if (value) {
        // Turning the tutorial on hides the panel and then shows it again with true. Turning it
        // off only writes the preference.
        SRDebug.Instance.HideDebugPanel();
        SRDebug.Instance.ShowDebugPanel(true);
      }
    }
  }

  /// <summary>
  /// Reports false when no Tutorial object exists, so these flags read as not completed outside
  /// tutorial-capable scenes.
  /// </summary>
  private bool TutorialGet(string tutorial) { 
    if (Tutorial.Instance == null) {
      return false;
    }

    return Tutorial.Instance.IsTutorialCompleted(tutorial);
  }

  private void TutorialSet(string tutorial, bool value) { 
    if (Tutorial.Instance == null) {
      Debug.LogError("Tutorial Object not found. Please be sure to have an enabled tutorial object in the scene.");
      return;
    }

    // After changing the flag, "ProfileFlush" is sent to the server.
    Tutorial.Instance.SetTutorialCompleted(tutorial, value);
    ClientSession.instance.Send("ProfileFlush");
  }

  [Category("TutorialCompleted")]
  [Sort(1)]
  public bool FirstBattle { 
    // Each string is the tutorial key that Tutorial reads and writes for that step.
    get { return TutorialGet("FirstBattle"); } 
    set { TutorialSet("FirstBattle", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(2)]
  public bool AfterFirstBattle { 
    get { return TutorialGet("AfterFirstBattle"); } 
    set { TutorialSet("AfterFirstBattle", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(3)]
  public bool SecondBattle { 
    get { return TutorialGet("SecondBattle"); } 
    set { TutorialSet("SecondBattle", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(4)]
  public bool ClaimMission { 
    get { return TutorialGet("ClaimMission"); } 
    set { TutorialSet("ClaimMission", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(5)]
  public bool ShowAltar {
    get { return TutorialGet("ShowAltar"); }
    set { TutorialSet("ShowAltar", value); }
  }

  [Category("TutorialCompleted")]
  [Sort(10)]
  public bool ThirdBattle { 
    get { return TutorialGet("ThirdBattle"); } 
    set { TutorialSet("ThirdBattle", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(40)]
  public bool CongratsEndTutorial { 
    get { return TutorialGet("CongratsEndTutorial"); } 
    set { TutorialSet("CongratsEndTutorial", value); } 
  }

  [Category("TutorialCompleted")]
  [Sort(50)]
  public bool ShowCollectionVideo { 
    get { return TutorialGet("ShowCollectionVideo"); } 
    set { TutorialSet("ShowCollectionVideo", value); } 
  }
  #endregion

  #region Settings
  [Category("Settings")]
  public QualityManager.QualityLevel QualityLevel {
    set { QualityManager.SetQualityLevel(value); }
    get { return QualityManager.GetQualityLevel(); }
  }

  [Category("Settings")]
  public void AutoQualityLevel() {
    QualityManager.AutoQualityLevel();
  }
  #endregion
  #region Debug
  [Category("Debug")]
  public void Scenery() {
    ToggleObject("Scenery");
  }
  [Category("Debug")]
  public void UI_Root() {
    ToggleObject("UI_Root");
  }

  [Category("Debug")]
  public void PanelTiers() {
    ToggleObject("Panel - tiers");
  }

  /// <summary>
  /// Searches active objects first and falls back to the cache for objects hidden earlier. It flips
  /// the active state and caches the object, so repeated presses toggle it back and forth.
  /// </summary>
  private void ToggleObject(string name) {
    var obj = GameObject.Find(name);
    if (obj == null) {
      toggleObjects.TryGetValue(name, out obj);
    }

    if (obj != null) {
      toggleObjects[name] = obj;
      obj.SetActive(!obj.activeSelf);
    } else {
      Debug.LogError(String.Format("object {0} not found.", name));
    }
  }
  #endregion
  #region Battle Settings
  [Category("Debug")]
  public bool UnitParticles { 
    // Stored as 1 or 0 in PlayerPrefs. Particles default to on (1), and cube rendering defaults to
    // off (0).
    get {return PlayerPrefs.GetInt("UnitParticles", 1) > 0; } 
    set { PlayerPrefs.SetInt("UnitParticles", (value ? 1 : 0)); }
  }

  [Category("Debug")]
  public bool UnitsAreCubes {
    get { return PlayerPrefs.GetInt("UnitsAreCubes", 0) > 0; }
    set { PlayerPrefs.SetInt("UnitsAreCubes", (value ? 1 : 0)); }
  }

  [Category("Debug")]
  public bool TowerParticles { 
    get { return PlayerPrefs.GetInt("TowerParticles", 1) > 0; } 
    set { PlayerPrefs.SetInt("TowerParticles", (value ? 1 : 0)); }
  }
  #endregion
  #region Profiling
  [Category("Debug")]
  [DisplayName("FPS Start")]
  [Sort(1)]
  public bool SessionFPSReset {
    // "Started" means an FPS counter instance exists. Setting true adds one to the scene, and
    // setting false destroys the current instance.
    get { return CodeStage.AdvancedFPSCounter.AFPSCounter.Instance != null; } 
    set { 
      if (value) {
        CodeStage.AdvancedFPSCounter.AFPSCounter.AddToScene();
      } else {
        GameObject.Destroy(CodeStage.AdvancedFPSCounter.AFPSCounter.Instance);
      }
    }
  }
  #endregion
  #region Screen Resolutions

  /// <summary>
  /// Staged values for ScreenResolutionApply. They start at 0 and only change when Width or Height
  /// is set.
  /// </summary>
  private static int resolutionWidth = 0;
  private static int resolutionHeight = 0;

  [Category("Resolution")]
  public int Width
  {
    set { resolutionWidth = value; }
    // The getters report the live screen resolution, not the staged value, so the panel shows the
    // current size until Apply is pressed.
    get { return Screen.currentResolution.width; }
  }

  [Category("Resolution")]
  public int Height
  {
    set { resolutionHeight = value; }
    get { return Screen.currentResolution.height; }
  }

  [Category("Resolution")]
  public void ScreenResolutionApply()
  {
    // Applies the staged width and height and keeps the current fullscreen state. Both should be
    // set before pressing this.
    Screen.SetResolution(resolutionWidth, resolutionHeight,Screen.fullScreen);
  }
  #endregion  
  #region Client Controls
  [Category("Notifications")]
  public void ScheduleNotification() {
    // Sets forceSend first, then schedules the Inactive7d notification to fire 15 seconds from
    // now.
    NotificationClient.forceSend = true;
    NotificationClient.ScheduleNotification(NotificationClient.NotificationID.Inactive7d, TimeSpan.FromSeconds(15));
  }

  [Category("Notifications")]
  public void CancelNotification() {
    NotificationClient.CancelNotification(NotificationClient.NotificationID.Inactive7d);
  }

  [Category("Content")]
  public void DownloadContent() {
    // Each Download button calls onChecksumUpdated with a file name and the same fixed checksum
    // string.
    ClientSession.instance.onChecksumUpdated("content.tsv.gz", "1234567890abcdef1234567890abcdef");
  }

  [Category("Content")]
  public void DownloadMetaContent() {
    ClientSession.instance.onChecksumUpdated("metagamecontent.tsv.gz", "1234567890abcdef1234567890abcdef");
  }

  [Category("Content")]
  public void DownloadLocalization() {
    ClientSession.instance.onChecksumUpdated("localization.tsv.gz", "1234567890abcdef1234567890abcdef");
  }
  #endregion

  #region Advertising
  [Category("Advertising")]
  public bool Vungle {
    get { return AdsController.AdSource == AdsController.AdSources.VUNGLE; }
    // Setting true first sets UnityAds to false, which its setter ignores, so the two setters do
    // not call each other endlessly. It then selects Vungle and notifies UnityAds. Setting false
    // changes nothing.
    set { if (value) { UnityAds = false; AdsController.AdSource = (value ? AdsController.AdSources.VUNGLE : AdsController.AdSources.UNITY_ADS); OnPropertyChanged("UnityAds");}}
  }

  [Category("Advertising")]
  public bool UnityAds {
    get { return AdsController.AdSource == AdsController.AdSources.UNITY_ADS; }
    // Mirrors the Vungle setter. Setting true selects Unity Ads and notifies Vungle; setting false
    // changes nothing.
    set { if (value) { Vungle = false; AdsController.AdSource = (value ? AdsController.AdSources.UNITY_ADS : AdsController.AdSources.VUNGLE); OnPropertyChanged("Vungle");}}
  }
  #endregion

  #region Gifting
  [Category("Gifting")]
  public void SpeedupRequest() {
    // Sends the speedup request and then a status request.
    ClientSession.instance.Send("GiftsSpeedupRequest");
    ClientSession.instance.Send("GiftsStatus");
  }
  #endregion

  #region System
  [Category("System")]
  public void DeleteSavedDeviceUID() {
    iOSDeviceId.deleteDeviceUID();
  }

  [Category("System")]
  public void RequestPermissions() {
    // The listener is attached before the broadcast so it is in place for the
    // GAME_ON_GRANTED_PERMISSION event.
    Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, OnRequestWritePermission);
    Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_NEEDS_PERMISSION, AndroidPermission.WRITE_EXTERNAL_STORAGE.ToString());
  }

  private void OnRequestWritePermission(string permission) {
    // Detaches itself first so it runs once per RequestPermissions call, then requests
    // write-storage access and logs whether it was granted or denied.
    Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, OnRequestWritePermission);
    UniAndroidPermission.RequestPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE, delegate() {
      Debug.Log("SROptions.RequestPermissions : Storage permissions granted!");
    }, delegate() {
      Debug.LogError("SROptions.RequestPermissions : Storage permission denied");
    });
  }
  #endregion

  #region Profile Cloning
  [Category("Clone Profile")]
  [DisplayName("Times")]
  [Sort(0)]
  public int CloneProfileTimes { get; set; }

  [Category("Clone Profile")]
  [DisplayName("GO")]
  [Sort(1)]
  public void CloneProfile() {
    var profile = PlayerProfile.Instance;
    if (profile != null) {
      // The backup keeps the original identity so it can be restored after the loop.
      var backup = profile.data.Copy();
      for (int i = 0; i < CloneProfileTimes; ++i) {
        profile.data.device_id = backup.device_id + "-#" + i;
        profile.data.pub.id = backup.pub.id + "-#" + i;
        profile.data.pub.username = backup.pub.username + "-#" + i;
        profile.data.pub.usercode = "";
        // The offset alternates in sign and grows: for i = 0, 1, 2, 3 it is -5, +10, -15, +20,
        // because 10 * (i + 1) / 2 uses integer division and i % 2 * 2 - 1 gives -1 or +1.
        profile.data.pub.elo = backup.pub.elo + (10 * (i + 1) / 2) * (i % 2 * 2 - 1);
        // Saves once per copy, with the altered device id, public id, username, empty usercode and
        // shifted elo.
        profile.SaveAll();
      }
      // Every altered field is put back from the backup before Apply, so the live profile ends up
      // with its original identity.
      profile.data.device_id = backup.device_id;
      profile.data.pub.id = backup.pub.id;
      profile.data.pub.username = backup.pub.username;
      profile.data.pub.usercode = backup.pub.usercode;
      profile.data.pub.elo = backup.pub.elo;
      Apply();
    }
  }
  #endregion
}
