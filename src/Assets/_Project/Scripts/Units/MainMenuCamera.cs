/*
 * Moves the main menu camera toward anchor transforms and spawns menu copies of character prefabs
 * at the spots it shows. SetCameraPosition sets a target position and rotation that Update eases
 * toward each frame, and it removes hero models that belong to the views being left. The profile
 * and altar loaders size that target from the spawned model's mesh bounds. SetupPrefab, shared by
 * those loaders and the war lobby coroutine, turns a gameplay prefab into a display model by
 * stripping components, swapping its material and animator controller, and adding effects per load
 * context.
 */
using Common;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameObject = UnityEngine.GameObject;
using Component = UnityEngine.Component;
using Material = UnityEngine.Material;

public class MainMenuCamera : MonoBehaviour {
  /// <summary>
  /// Assigned in Awake, so it refers to the most recently awakened MainMenuCamera.
  /// </summary>
  public static MainMenuCamera instance;

  public Transform dummyHeroProfile;
  public Transform dummyWarLobby;
  public Transform dummyGatcha;
  public Transform dummyNull;
  public Transform placeHolderHero;

  public Transform[] warLobbyHeroPositions;
  public MapCameraController mapCameraController;

  public CameraPositions cameraPosition;

  GameObject heroProfile;
  GameObject AltarHeroUnlocked;

  Vector3 targetPosition;
  Vector3 targetRotation;
  float smoothTimePos;
  float smoothTimeRot;

  Vector3 velPos = Vector3.zero;
  Vector3 velRot = Vector3.zero;

  List<GameObject> warLobbyObjs;

  public ProfileHeroController currentProfileHeroController;

  public GameObject upgradeFxPrefab;
  public GameObject skinFxPrefab;

  /// <summary>
  /// Prefab name shown at each war lobby slot, kept in step with warLobbyObjs by index.
  /// </summary>
  List<string> units_list;
  bool bFullScreen;
  /// <summary>
  /// Extra yaw in degrees added to the profile view when it is not full screen.
  /// </summary>
  float rotation_angle_offset;

  /// <summary>
  /// Set by SetupPrefab and cleared in LateUpdate, so it is true only for the rest of a frame in
  /// which some prefab was set up.
  /// </summary>
  public static bool instantiatedThisFrame;

  public enum CameraPositions {
    HERO_PROFILE,
    WAR_LOBBY,
    GATCHA,
    NULL
  };

  public enum PrefabLoadContext {
    Lobby,
    HeroProfile,
    GachaUnlock,
    BattleUnlock,
    Custom,
  }

  void Awake() {
    instance = this;

    targetPosition = transform.position;
    targetRotation = transform.eulerAngles;

    // Five slots, one per war lobby position; LoadWarLobbyHeroes indexes these lists by the hero's
    // order in the army.
    warLobbyObjs = new List<GameObject>() { null, null, null, null, null };

    units_list = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
    // Computed once from the screen size at Awake.
    GetRotationAngleOffset();
  }

  void OnEnable() {
    Messenger.AddListener(MessengerEventsEnum.UNIT_CHANGED, ChangePosSpeed);
    Messenger.AddListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
  }

  void OnDisable() {
    Messenger.RemoveListener(MessengerEventsEnum.UNIT_CHANGED, ChangePosSpeed);
    Messenger.RemoveListener(MessengerEventsEnum.CHANGE_SPONSORED_UNIT, sponsoredChanged);
  }

  /// <summary>
  /// Gives later position moves a 0.3 s ease after a unit change; SetCameraPosition sets it back to
  /// 0.
  /// </summary>
  void ChangePosSpeed() {
    smoothTimePos = 0.3f;
  }

  /// <summary>
  /// Interpolates from 12 to 16 degrees as the aspect goes from 1.333 (4:3) to 1.777 (16:9),
  /// clamped outside that range; an aspect of 1.555 gives about 14.
  /// </summary>
  private void GetRotationAngleOffset() {
    float aspect = (float)Screen.width / (float)Screen.height;
    float lerp = Mathf.InverseLerp(1.333f, 1.777f, aspect);
    rotation_angle_offset = Mathf.Lerp(12f, 16f, lerp);
  }

  /// <summary>
  /// Eases the position and each Euler angle separately; SmoothDampAngle takes the shorter way
  /// around 360, and a smooth time of 0 makes the camera reach the target almost at once.
  /// </summary>
  void Update() {
    transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velPos, smoothTimePos);

    Vector3 eulerAngles = transform.rotation.eulerAngles;
    eulerAngles.x = Mathf.SmoothDampAngle(eulerAngles.x, targetRotation.x, ref velRot.x, smoothTimeRot);
    eulerAngles.y = Mathf.SmoothDampAngle(eulerAngles.y, targetRotation.y, ref velRot.y, smoothTimeRot);
    eulerAngles.z = Mathf.SmoothDampAngle(eulerAngles.z, targetRotation.z, ref velRot.z, smoothTimeRot);

    transform.rotation = Quaternion.Euler(eulerAngles);
  }

  /// <summary>
  /// Runs after every Update, so the flag covers only the frame in which SetupPrefab ran.
  /// </summary>
  void LateUpdate() {
    instantiatedThisFrame = false;
  }

  public void SetCameraPosition(CameraPositions m_cam_pos, float y = 2, float radius = 7) { //y coord, radius
    if (m_cam_pos == CameraPositions.HERO_PROFILE) {
      // Places the camera at height y, backed off from the anchor along its forward axis by 2.5
      // times radius; the default radius 7 gives 17.5 units.
      targetPosition = new Vector3(dummyHeroProfile.position.x, y, dummyHeroProfile.position.z) - dummyHeroProfile.forward * radius * 2.5f;
      targetRotation = dummyHeroProfile.eulerAngles;
      // Full-screen mode leaves out the yaw offset, matching what the full-screen toggles below
      // add and remove.
      if (!bFullScreen) {
        targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);
      }
      DestroyWarLobbyHeroes();
    }
    else if (m_cam_pos == CameraPositions.WAR_LOBBY) {
      targetPosition = dummyWarLobby.position;
      targetRotation = dummyWarLobby.eulerAngles;
      // The lobby heroes are spawned by a coroutine at the end of the frame, not here.
      StartCoroutine(LoadWarLobbyHeroes());
      DestroyHero(heroProfile);
    }
    else if (m_cam_pos == CameraPositions.GATCHA) {
      targetPosition = dummyGatcha.position;
      targetRotation = ShortAngles(dummyGatcha.eulerAngles);
      DestroyWarLobbyHeroes();
      DestroyHero(heroProfile);
    }
    else {
      targetPosition = dummyNull.position;
      targetRotation = dummyNull.eulerAngles;
      DestroyWarLobbyHeroes();
      DestroyHero(heroProfile);
    }
    // Both smooth times return to 0, so a view switch snaps rather than glides.
    smoothTimeRot = 0;
    smoothTimePos = 0;
  }

  /// <summary>
  /// Maps each angle in [0, 360) into (-180, 180): 350 becomes -10 while 90 stays 90.
  /// </summary>
  Vector3 ShortAngles(Vector3 angles) {
    Vector3 result = Vector3.zero;
    result.x = angles.x < 180 ? angles.x : -(360 - angles.x);
    result.y = angles.y < 180 ? angles.y : -(360 - angles.y);
    result.z = angles.z < 180 ? angles.z : -(360 - angles.z);
    return result;
  }

  Vector3 LargeAngles(Vector3 angles) {
    Vector3 result = Vector3.zero;
    result.x = angles.x > 180 ? angles.x : -(360 - angles.x);
    result.y = angles.y > 180 ? angles.y : -(360 - angles.y);
    result.z = angles.z > 180 ? angles.z : -(360 - angles.z);
    return result;
  }

  void DestroyHero(GameObject obj) {
    if (obj != null) {
      Destroy(obj);
      obj = null;
    }
  }

  /// <summary>
  /// Replaces the profile hero and frames it. The target height is the mesh bounds centre plus the
  /// placeholder height, and the radius is the bounds half-height times the model's local y scale.
  /// </summary>
  public void LoadProfileHeroObj(string heroName) {
    DestroyHero(heroProfile);
    heroProfile = LoadPrefab(heroName, PrefabLoadContext.HeroProfile, placeHolderHero);
    heroProfile.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_team"));
    currentProfileHeroController = heroProfile.GetComponent<ProfileHeroController>();
    float height = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
    height += placeHolderHero.position.y;
    float radius = heroProfile.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
    radius *= heroProfile.transform.localScale.y;
    SetCameraPosition(CameraPositions.HERO_PROFILE, height, radius);
  }

  /// <summary>
  /// Frames the altar model the same way as LoadProfileHeroObj, but at the given anchor, on the
  /// gacha layer and camera position, and returns the spawned model.
  /// </summary>
  public GameObject LoadNewUnlockedHeroAltarObj(string heroName, Transform anchor) {
    DestroyHero(AltarHeroUnlocked);
    AltarHeroUnlocked = LoadPrefab(heroName, PrefabLoadContext.GachaUnlock, anchor);
    AltarHeroUnlocked.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_gatcha"));
    float height = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.center.y;
    height += anchor.position.y;
    float radius = AltarHeroUnlocked.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents.y;
    radius *= AltarHeroUnlocked.transform.localScale.y;
    SetCameraPosition(CameraPositions.GATCHA, height, radius);
    return AltarHeroUnlocked;
  }

  public void OnNextTeamPressed() {
    StartCoroutine(LoadWarLobbyHeroes());
  }

  public void OnPrevTeamPressed() {
    StartCoroutine(LoadWarLobbyHeroes());
  }

  public void sponsoredChanged() {
    StartCoroutine(LoadWarLobbyHeroes());
  }

  /// <summary>
  /// Removes the yaw offset that the non-full-screen profile view adds;
  /// OnExitFullScreenProfilePressed adds it back.
  /// </summary>
  public void OnFullScreenProfilePressed() {
    targetRotation = new Vector3(targetRotation.x, targetRotation.y - rotation_angle_offset, targetRotation.z);
    bFullScreen = true;
    smoothTimeRot = 0;
  }

  public void OnExitFullScreenProfilePressed() {
    targetRotation = new Vector3(targetRotation.x, targetRotation.y + rotation_angle_offset, targetRotation.z);
    bFullScreen = false;
    smoothTimeRot = 0;
  }

  /// <summary>
  /// Destroys the spawned lobby models, hides every slot's neon_char_profile child, and resets
  /// units_list so the next LoadWarLobbyHeroes reloads every slot.
  /// </summary>
  void DestroyWarLobbyHeroes() {
    foreach (var obj in warLobbyObjs) {
      Destroy(obj);
    }
    foreach (var point in warLobbyHeroPositions) {
      point.FindChild("neon_char_profile").gameObject.SetActive(false);
    }
    units_list = new List<string>() { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
  }

  /// <summary>
  /// Waits for the end of the frame, then walks the current army's heroes in order, so hero k uses
  /// slot k in the lists and in warLobbyHeroPositions; the army must not hold more heroes than
  /// there are slots. A slot whose stored name already matches is left alone, so switching teams
  /// respawns only the slots whose hero differs.
  /// </summary>
  public IEnumerator LoadWarLobbyHeroes() {
    yield return new WaitForEndOfFrame();
    int count = 0;
    foreach (var unit in PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes) {
      if (units_list[count] == null || units_list[count] != unit) {
        GameObject obj = LoadPrefab(unit, PrefabLoadContext.Lobby, warLobbyHeroPositions[count]);
        obj.SetLayerRecursively(LayerMask.NameToLayer("warlobby_light_team"));
        units_list[count] = unit;

        // The new model is spawned before the old one in that slot is destroyed.
        if (warLobbyObjs[count] != null) Destroy(warLobbyObjs[count]);
        warLobbyObjs[count] = obj;

        foreach (var point in warLobbyHeroPositions) {
          point.FindChild("neon_char_profile").gameObject.SetActive(true);
        }
      }
      count++;
    }
  }

  /// <summary>
  /// Loads the prefab from the Characters resource folder by name; prefabName must also be a key in
  /// Content.UnitsData.
  /// </summary>
  static public GameObject LoadPrefab(string prefabName, PrefabLoadContext context, Transform transform, bool resetScale = false, string customSetup = null) {
    var resource = Resources.Load("Characters/" + prefabName) as GameObject;
    return SetupPrefab(resource, prefabName, context, transform, resetScale, customSetup);
  }

  static public GameObject SetupPrefab(GameObject resource, string prefabName, PrefabLoadContext context, Transform transform, bool resetScale = false, string customSetup = null) {
    instantiatedThisFrame = true;
    // Spawned far off at x = -200 and moved onto the anchor only after setup.
    var hero = Instantiate(resource, new Vector3(-200, 0, 0), Quaternion.identity) as GameObject;
    hero.SetActive(true);
    hero.name = hero.name.Replace("(Clone)", string.Empty);

    // prefabName also serves as the key for the material and animator controller lookups below.
    UnitData inGameUnitData = Content.UnitsData[prefabName];

    // Captured before the components below are added, so FakeModel and UseViewEffectsData are
    // never in this array and survive the strip.
    var all_components = hero.GetComponents(typeof(Component));
    var effects = hero.GetComponent<CharacterEffects>();
    // The effect data is copied into UseViewEffectsData before the CharacterEffects component is
    // destroyed.
    var useViewEffect = hero.AddComponent<UseViewEffectsData>();
    useViewEffect.CopyFrom(effects);
    GameObject.Destroy(effects);

    var fakeModel = hero.AddComponent<FakeModel>();
    fakeModel.model.team = PlayerTeam.Red;

    string subFolder;
    // Picks the material subfolder and model type from the unit category: all three titan
    // categories share Titans, and any category not listed falls back to Heroes.
    switch (inGameUnitData.category) {
      case Common.Category.Invoker: {
          subFolder = "Invokers";
          fakeModel.model.type = GameObjectType.Invoker;
          break;
        }
      case Common.Category.Minion: {
          subFolder = "Minions";
          fakeModel.model.type = GameObjectType.Minion;
          break;
        }
      case Common.Category.Tower: {
          subFolder = "Towers";
          fakeModel.model.type = GameObjectType.Tower;
          break;
        }
      case Common.Category.TitanDps:
      case Common.Category.TitanSupport:
      case Common.Category.TitanTank: {
          subFolder = "Titans";
          fakeModel.model.type = GameObjectType.Unit;
          break;
        }
      default: {
          subFolder = "Heroes";
          fakeModel.model.type = GameObjectType.Unit;
          break;
        }
    }

    // For a minion named X this looks for Materials/Hero profile/Minions/X.
    string materialPath = string.Format("Materials/Hero profile/{0}/{1}", subFolder, prefabName);
    var gameMaterial = Resources.Load(materialPath) as Material;
    // When the material is found, every skinned mesh gets it, inactive ones included, and the
    // effect component re-reads its original materials.
    if (gameMaterial) {
      foreach (var renderer in hero.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
        renderer.material = gameMaterial;
      }
      //Update effects list
      useViewEffect.ResetOriginalMaterials();
    }
    else if (inGameUnitData.category != Common.Category.Invoker) {
      //If not founded try to find from DLCMaterial
      var dlcM = hero.AddMissingComponent<DLCMaterial>();
      dlcM.MaterialName = "materials/" + prefabName;
    }

    var componentCull = new Type[] {
      typeof(Transform),
      typeof(CapsuleCollider),
      typeof(Animator),
      typeof(AnimBridge),
      typeof(ProfileHeroController),
      typeof(UseViewEffectsData)
    };
    //Forget about what is in being destroyed and concentrate in what you need in the hero
    Component[] stripped = all_components.Where(c => !componentCull.Contains(c.GetType())).ToArray();

    // Destroys every component whose exact type is not in componentCull; a subclass of a listed
    // type is not matched. Destroy takes effect at the end of the frame, so the MinionView read in
    // the HeroProfile case below can still be reached.
    foreach (Component aux in stripped) {
      Destroy(aux);
    }

    var inGameComponnet = hero.GetComponent<Animator>();

    var n = prefabName;
    // A trailing B or C is dropped, so X, XB and XC all load
    // Characters_Menus/Controllers/X_profile.
    if (n.EndsWith("B") || n.EndsWith("C")) {
      n = n.Substring(0, n.Length - 1);
    }
    var name = "Characters_Menus/Controllers/" + n + "_profile";
    var control = Resources.Load(name) as UnityEngine.Object;
    // When no controller is found, the model keeps its own and an error is logged.
    if (control != null) {
      inGameComponnet.runtimeAnimatorController = control as RuntimeAnimatorController;
    }
    else {
      Debug.LogError(string.Format("Controller {0} not found", name));
    }

    // Takes the anchor's position and rotation and becomes its child, keeping its world scale
    // unless resetScale sets the local scale to 1.
    hero.transform.position = transform.position;
    hero.transform.parent = transform;
    if (resetScale) hero.transform.localScale = Vector3.one;
    hero.transform.eulerAngles = transform.transform.eulerAngles;

    // Profile heroes show Sponsored or Locked effects when the player has no unit of that name or
    // its level is 0, and Unlock when it is new; an owned hero that is not new gets no menu
    // effect. Custom applies customSetup only when it is non-empty.
    switch (context) {
      case PrefabLoadContext.HeroProfile: {
          var hController = hero.AddComponent<ProfileHeroController>();
          //Minion script to change material...
          hController.SaveMaterialReferences(hero.GetComponent<MinionView>().materials);
          hController.ChangeAnimation(hero.GetComponent<MinionView>().powerupParam);
          var unit = PlayerProfile.Instance.data.units.FirstOrDefault(u => u.name == prefabName);
          var isThisSponsoredHero = Model.Sponsored.IsSponsored(PlayerProfile.Instance.data, Content.Parser, prefabName);
          if (unit == null || unit.level == 0) {
            if (isThisSponsoredHero) {
              useViewEffect.SetupMenu("Sponsored");
            }
            else {
              useViewEffect.SetupMenu("Locked");
            }
            useViewEffect.UpdateEffects(0f);
          } else if (unit != null && unit.isNew) {
            useViewEffect.SetupMenu("Unlock");
            useViewEffect.UpdateEffects(0f);
          }
          break;
        }
      case PrefabLoadContext.GachaUnlock: {
          useViewEffect.SetupMenu("Altar");
          useViewEffect.UpdateEffects(0f);
          break;
        }
      case PrefabLoadContext.BattleUnlock: {
          useViewEffect.SetupMenu("ResultScreen");
          useViewEffect.UpdateEffects(0f);
          break;
        }
      case PrefabLoadContext.Custom: {
          if (!string.IsNullOrEmpty(customSetup)) {
            useViewEffect.SetupMenu(customSetup);
            useViewEffect.UpdateEffects(0f);
          }
          break;
        }
      case PrefabLoadContext.Lobby: {
          hero.AddComponent<AnimateOnClick>();
          break;
        }
    }
    // Broadcast for every context, lobby slots included.
    Messenger<string>.Broadcast(MessengerEventsEnum.HERO_PROFILE_LOADED, prefabName);

    return hero;
  }

  /// <summary>
  /// Sends the trigger to whichever of the profile and altar models currently exist.
  /// </summary>
  public void SetTrigger(string trigger) {
    if (heroProfile != null) {
      heroProfile.GetComponent<Animator>().SetTrigger(trigger);
    }
    if (AltarHeroUnlocked != null) {
      AltarHeroUnlocked.GetComponent<Animator>().SetTrigger(trigger);
    }
  }
}
