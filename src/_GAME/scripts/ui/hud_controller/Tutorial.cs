/*
 * Runs scripted tutorials one step at a time as a singleton MonoBehaviour that survives scene
 * loads. Step rows come from Lanes.Content.Tutorial, keyed by step id string, and the list of
 * completed tutorial ids is read from and saved to PlayerProfile. Update is a small state machine:
 * once tutorialId is set, it finds that tutorial's first step and loads it. DoAction then uses
 * reflection to call the public method named by the step's action, and that method reads the
 * shared parameters list. An action that must wait clears isFinished, and a coroutine, tap or
 * event sets it again so Update moves to stepId + 1 or to gotoStepId. When a step id is not in the
 * data, the tutorial ends and the component disables itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;
using InGame.Utils;
public class Tutorial : MonoBehaviour {

	// Events from this value on carry Common.Parameters
	private const int PARAMETERS_EVENT_START = 10000;

	/// <summary>
	/// Set in Awake by the first instance only; any later copy destroys its own GameObject.
	/// </summary>
	public static Tutorial Instance { get; private set; }
	public string tutorialId;
	public int stepId;
	/// <summary>
	/// 0 means Update advances to stepId + 1; any other value is the id of the next step to load.
	/// EndTutorial sets -1, which ends the tutorial unless the data has a step keyed "-1".
	/// </summary>
	private int gotoStepId;
	/// <summary>
	/// True once LoadStep found the current step and ran its action; false while a tutorial still
	/// has to locate its first step.
	/// </summary>
	private bool isLoaded;
	/// <summary>
	/// Read by Update to decide whether to move on; DoAction sets it true before each action, and
	/// actions that wait set it back to false.
	/// </summary>
	private bool isFinished;
	/// <summary>
	/// Tutorial id kept by ResetCurrent(true); EndTutorial marks it completed and clears it.
	/// </summary>
	private string restoreTutorialId;

	/// <summary>
	/// In-memory copy of the profile's completed tutorial ids; null until RefreshFromProfile,
	/// IsTutorialCompleted or ResetTutorial fills it.
	/// </summary>
	private List<string> completed;
	/// <summary>
	/// Id of the profile user last loaded, so a refresh for the same user keeps the in-memory list
	/// instead of replacing it.
	/// </summary>
	private string currentUserId = string.Empty;

	private Dictionary<string,Lanes.TutorialStep> tutorialData;
	/// <summary>
	/// Maps each tutorial_id not yet completed to one of its step rows; GoTo resolves jump targets
	/// through it.
	/// </summary>
	private Dictionary<string,Lanes.TutorialStep> tutorialStart;

	public bool bDebug;
	[Lanes.ReadOnly] public string debugAction;
	[Lanes.ReadOnly] public string debugParams;

	public static bool ErrorDuringTutorial { get; private set; }

	private bool initialized;
	private bool listeningContentLoaded;

	public static string DefaultEnabledState{ get { return bool.TrueString; } }
	/// <summary>
	/// True only while the live instance is enabled and has a tutorial id; OnConnectionError
	/// records this value.
	/// </summary>
	public static bool Running { get { return (Instance != null && Instance.enabled && Instance.tutorialId !=  string.Empty); } }

	/// <summary>
	/// Subscribes only in the surviving instance, and only that instance sets initialized, so
	/// OnDestroy unsubscribes just what was subscribed.
	/// </summary>
	void Awake() {
		if (Instance == null) {
			Instance = this;
			Tutorial.ErrorDuringTutorial = false;
			DontDestroyOnLoad(gameObject);
			initialized = true;
			listeningContentLoaded = true;
			Messenger.AddListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded); // Suscribe to this event  just in case the Tutorial is instantiated before the program can load Content
			Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnConnectionError);
		} else {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Duplicates destroyed in Awake never subscribed, so the initialized flag keeps them from
	/// removing the live instance's listeners.
	/// </summary>
	void OnDestroy() {
		if (Instance == this)
			Instance = null;
		if (initialized) {
			if (listeningContentLoaded) {
				Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
				listeningContentLoaded = false;
			}
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnConnectionError);
		}
	}

	/// <summary>
	/// Records whether a tutorial was mid-run when the error arrived, then destroys the object;
	/// OnDestroy clears Instance and the listeners.
	/// </summary>
	void OnConnectionError(string message) {
		Tutorial.ErrorDuringTutorial = Running;
		Destroy(gameObject);
	}

	void OnContentLoaded() { // Lanes loads content from Network 
		// Unsubscribing first means a later CONTENT_LOADED broadcast does not reinitialize and
		// reset the step state.
		Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
		listeningContentLoaded = false;
		InitializeWithContent();
	}

	private void LoadTutorialData() {
		tutorialData = Lanes.Content.Tutorial;
	}

	bool TutorialDataLoaded { get { return (tutorialData != null && tutorialData.Count > 0); } }

	void InitializeWithContent() {

		isLoaded = false;
		isFinished = false;

		LoadTutorialData();
		// With no step data the component disables itself, so Update never runs and no tutorial
		// can start.
		if (!TutorialDataLoaded) {
			Debug.LogError("Tutorial.Start : TUTORIAL not initialized. tutorialData = " + tutorialData);
			enabled = false;
			return;
		}
		StartCoroutine(LoadFromProfile());
	}

	/// <summary>
	/// Polls once per frame until the profile has data, so RefreshFromProfile never reads a missing
	/// profile.
	/// </summary>
	IEnumerator LoadFromProfile() {
		while (PlayerProfile.Instance.data == null) {
			yield return null;
		}
		RefreshFromProfile();
	}

	/// <summary>
	/// Can also be called from outside when the profile reloads. A refresh for the same user keeps
	/// the in-memory list and only saves when the profile has fewer entries: with 2 ids in the
	/// profile and 3 in memory, Save writes all 3 back. Otherwise it copies the profile's list and
	/// rebuilds tutorialStart.
	/// </summary>
	public void RefreshFromProfile() {
		if (!TutorialDataLoaded) {
			LoadTutorialData();
		}
		if (PlayerProfile.Instance == null || !TutorialDataLoaded) {
			Debug.LogError(string.Format("Tutorial.RefreshFromProfile: PlayerProfile.Instance = {0} || tutorialData = {1}", PlayerProfile.Instance, tutorialData));
			return;
		}
		PlayerProfile profile = PlayerProfile.Instance;
		if (profile != null) {
			if (!string.IsNullOrEmpty(currentUserId) && currentUserId == profile.data.pub.id) {
				// Profile already loaded and refreshing (the player was logged in and it's logged in again)
				if (profile.data.completed_tutorials.Count < completed.Count) {
					// Do not allows the profile to lose tutorials that was completed without saving them before
					Save();
				}
				return;
			} else {
				// First load (the player logs in)
				currentUserId = profile.data.pub.id;
			}
		}
		// the profile was erased or we are not logged in
		if (profile != null && profile.data.completed_tutorials != null) {
			completed = new List<string>(profile.data.completed_tutorials);
		} else {
			completed = new List<string>();
		}
		// search for all pending tutorials
		tutorialStart = new Dictionary<string, Lanes.TutorialStep>();
		// When several steps share a tutorial_id, each later one overwrites the entry, so the
		// stored step is the last one enumerated.
		foreach (var kv in tutorialData) {
			if (!string.IsNullOrEmpty(kv.Value.tutorial_id) && !completed.Contains(kv.Value.tutorial_id)) {
				tutorialStart[kv.Value.tutorial_id] = kv.Value;
			}
		}
	}

	/// <summary>
	/// Example: with stepId 5 finished and gotoStepId 0, step "6" is loaded; with gotoStepId 12,
	/// step "12" is loaded. A tutorial that is not yet loaded first resolves its start step, and
	/// with no tutorial the component disables itself.
	/// </summary>
	void Update() {
		if (tutorialData == null) {
			return;
		}
		if (isLoaded) {
			if (isFinished) {
				if (tutorialId != string.Empty) {
					if (gotoStepId == 0) {
						stepId++;
					} else {
						stepId = gotoStepId;
					}
					LoadStep(stepId.ToString());
				}
			}
		} else if (!string.IsNullOrEmpty(tutorialId)) {
			if (stepId == 0) {
				// Takes the first row in dictionary order whose tutorial_id matches, and parses
				// its key-like id as the starting number.
				foreach (var kv in tutorialData) {
					if (kv.Value.tutorial_id == tutorialId) {
						stepId = int.Parse(kv.Value.id);
						break;
					}
				}
			}
			LoadStep(stepId.ToString());
		} else {
			stepId = 0;
			enabled = false;
		}
		if (isFinished && !string.IsNullOrEmpty(tutorialId)) {
			// Recursing runs every step that completes at once within this same frame; it stops
			// when a step waits or the tutorial ends and tutorialId is cleared.
			Update(); // Execute actions without waiting a frame
		}
		if (curStep != null) {
			if (bDebug) {
				Debug.Log(string.Format("tuto step {0} {1}: {2}", stepId, curStep.action, curStep.param));
			}
			debugAction = curStep.action;
			debugParams = curStep.param;
		}
	}

#region STATIC CALLS

	private bool CheckTutorialStart(Lanes.TutorialStep step) {
		return true;
	}

	/// <summary>
	/// Lazily copies the profile list when called before RefreshFromProfile has run.
	/// </summary>
	public bool IsTutorialCompleted(string tutorialId) {
		// In case it was called before the profile is loaded
		if (completed == null) {
			PlayerProfile profile = PlayerProfile.Instance;
			if (profile != null && profile.data != null) {
				completed = new List<string>(profile.data.completed_tutorials);
			}
		}
		if (completed != null) {
			return completed.Contains(tutorialId);
		}

		Debug.LogError(string.Format("IsTutorialCompleted: Something went wrong. Profile: '{0}' profile.data: '{1}'", PlayerProfile.Instance, (PlayerProfile.Instance != null && PlayerProfile.Instance.data != null) ? "has value" : "no value"));
		return true; // to avoid the tutorial start
	}

	/// <summary>
	/// Saves only when the id is newly added; passing false removes it through ResetTutorial, which
	/// always saves.
	/// </summary>
	public void SetTutorialCompleted(string tutorialId, bool isCompleted) {
		if (!string.IsNullOrEmpty(tutorialId)) {
			// No return if completed contains the tutorialId because we want to set the profile data for sure
			if (isCompleted) {
				if (!completed.Contains(tutorialId)) {
					completed.Add(tutorialId);
					Save();
				}
			} else {
				ResetTutorial(tutorialId);
			}
		}
	}

	/// <summary>
	/// An empty id clears every completed tutorial; a specific id removes only that one. Both paths
	/// save to the profile.
	/// </summary>
	public void ResetTutorial(string tutorialId = "") {
		if (completed == null) {
			completed = new List<string>();
		}
		if (string.IsNullOrEmpty(tutorialId)) {
			completed.Clear();
		} else {
			if (completed.Contains(tutorialId)) {
				completed.Remove(tutorialId);
			}
		}
		Save();
	}

	public void Reset() {
		ResetCurrent(false);
	}

	/// <summary>
	/// Leaves the state with an empty tutorialId and isLoaded false, so the next Update disables
	/// the component. Setting tutorialId afterwards starts that tutorial from its first step
	/// because stepId is 0. StopAllCoroutines and CancelWaitEvent drop any pending waits from the
	/// old step.
	/// </summary>
	public void ResetCurrent(bool restore) {
		if (restore) {
			restoreTutorialId = tutorialId;
		} else {
			restoreTutorialId = string.Empty;
		}
		stepId = 0;
		enabled = true;
		isFinished = true;
		tutorialId = string.Empty;
		gotoStepId = 0;
		isLoaded = false;
		CancelWaitEvent();
		StopAllCoroutines();
	}

	void Save() {
		PlayerProfile profile = PlayerProfile.Instance;
		if (profile != null && profile.data != null) {
			// Stores a copy, so later changes to completed are not seen by the profile until the
			// next Save.
			profile.data.completed_tutorials = new List<string>(completed);
			profile.Save();
		}
	}

#endregion

	/// <summary>
	/// A step id with no row ends the tutorial. The id is added to completed in memory only; it
	/// reaches the profile on a later Save.
	/// </summary>
	void LoadStep(string loadStepId) {
		isLoaded = false;
		isFinished = false;

		if (tutorialData.ContainsKey(loadStepId)) {
			Lanes.TutorialStep data = tutorialData[loadStepId];
			isLoaded = true;
			curStep = data;
			DoAction();
		} else {
			// End of tutorial
			if (!string.IsNullOrEmpty(tutorialId)) {
				tutorialStart.Remove(tutorialId);
				completed.Add(tutorialId);
			}
			tutorialId = string.Empty;
			stepId = 0;
			enabled = false;           
		}
	}

	private Lanes.TutorialStep curStep;
	private List<string> parameters;
	private TutorialButton curButtonTap;

	/// <summary>
	/// Defaults isFinished to true and clears gotoStepId, so an action that neither waits nor jumps
	/// lets Update advance right away. The action name is matched with GetMethod against this
	/// class's public methods and called with no arguments. An unknown name is ignored, and
	/// exceptions from the action are logged with the step and rethrown.
	/// </summary>
	private void DoAction() {
		isFinished = true;
		gotoStepId = 0;
		if (curStep.action == string.Empty) {
			return;
		}
		parameters = Common.Parameter.Split(curStep.param);
		try {
			Type type = this.GetType();
			MethodInfo method = type.GetMethod(curStep.action);
			if (method != null) {
				method.Invoke(this, null);
			}
		} catch (Exception) {
			Debug.LogError(string.Format("Tutorial: Error seen in step {0}, action '{1}'", curStep.id, curStep.action));
			throw;
		}
	}

	public void LogError(string text) {
		Debug.LogError("Tutorial Line " + stepId + ": " + text);
	}
	public void LogWarning(string text) {
		Debug.LogWarning("Tutorial Line " + stepId + ": " + text);
	}

	public void Log(string text) {
		Debug.Log("Tutorial Line " + stepId + ": " + text);
	}

	/// <summary>
	/// Sets -1 as the next step and stops every listener added by AddListener.
	/// </summary>
	public void EndTutorial() {
		gotoStepId = -1;
		// Call if any of the tutorials were completed.
		if (!string.IsNullOrEmpty(restoreTutorialId)) {
			SetTutorialCompleted(restoreTutorialId, true);
			restoreTutorialId = string.Empty;
		}
		RemoveAllListeners();
	}

	/// <summary>
	/// Marks the tutorial named by tutorial_id as completed and saved, then broadcasts
	/// TUTORIAL_COMPLETED with that id.
	/// </summary>
	public void CompleteTutorial() {
		string tutorialId = Common.Parameter.ParseString(parameters, "tutorial_id", string.Empty);
		SetTutorialCompleted(tutorialId, true);
		Messenger<string>.Broadcast(MessengerEventsEnum.TUTORIAL_COMPLETED, tutorialId);
	}

	/// <summary>
	/// Gate step: it finishes only when tutorial_id is given and already completed. Otherwise
	/// isFinished stays false and Update does not advance from this step.
	/// </summary>
	public void TutorialCompleted() {
		isFinished = false;
		string startId = Common.Parameter.ParseString(parameters, "tutorial_id", string.Empty);
		if (startId != string.Empty) {
			isFinished = IsTutorialCompleted(startId);
		}
	}

	/// <summary>
	/// The time parameter is in seconds and defaults to 0.
	/// </summary>
	public void Wait() {
		float seconds = Common.Parameter.ParseFloat(parameters, "time", 0f);
		isFinished = false;
		StartCoroutine(WaitSecs(seconds));
	}

	IEnumerator WaitSecs(float time) {
		yield return new WaitForSeconds(time);
		isFinished = true;
	}

	/// <summary>
	/// Starts an async load of the scene named by target, and the step waits until that scene
	/// reports loaded.
	/// </summary>
	public void LoadScene() {
		string sceneName = Common.Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(LoadScene(sceneName));
	}

	/// <summary>
	/// Not an iterator, so its body runs when called: the load starts at once and the returned
	/// DoWaitSceneLoaded enumerator is what the coroutine actually runs.
	/// </summary>
	IEnumerator LoadScene(string sceneName) {
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		return DoWaitSceneLoaded(sceneName);
	}

	public void WaitSceneLoaded() {
		string sceneName = Common.Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(DoWaitSceneLoaded(sceneName));
	}

	IEnumerator DoWaitSceneLoaded(string sceneName) {
		isFinished = false;
		while (!IsSceneLoaded(sceneName)) {
			yield return null;
		}
		isFinished = true;
	}

	/// <summary>
	/// Checks every scene currently in the SceneManager, so additively loaded scenes count too.
	/// </summary>
	bool IsSceneLoaded(string sceneName) {
		for (int loop = 0; loop < UnityEngine.SceneManagement.SceneManager.sceneCount; loop++) {
			Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(loop);
			if (scene.name == sceneName && scene.isLoaded) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Parameters: target is the prefab name under Resources/Tutorial; parent, targetPos and delay
	/// are optional.
	/// </summary>
	public void LoadPrefab() {
		string prefabName = Common.Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(LoadPrefab(prefabName));
	}
	/// <summary>
	/// Waits one frame before instantiating. With a delay, the object is hidden and registered in
	/// hiddenObjects under its name so later steps can still find it. It is reactivated only if
	/// Show or Destroy has not removed it from hiddenObjects first. The step finishes after that,
	/// or at once when the prefab is missing.
	/// </summary>
	IEnumerator LoadPrefab(string prefabName) {
		isFinished = false;
		yield return null;
		GameObject obj = LoadPrefabInstance(prefabName);
		if (obj != null) {
			GameObject parentObj = FindObjectByParamName("parent");
			if (parentObj != null) {
				obj.transform.SetParent(parentObj.transform, false);
			}
			GameObject targetPos = FindObjectByParamName("targetPos");
			if (targetPos != null) {
				obj.transform.position = targetPos.transform.position;
				TutorialMoveTo moveTo = NGUITools.AddMissingComponent<TutorialMoveTo>(obj);
				moveTo.startTransform = targetPos.transform;
			}
			float delay = Common.Parameter.ParseFloat(parameters, "delay", 0f);
			if (delay > 0) {
				// Needed for UIPanel to be required again in the same frame (0.46f)
				string objName = obj.name;
				if (obj.activeSelf) {
					obj.SetActive(false);
				}
				hiddenObjects.Add(obj.name, obj);
				yield return new WaitForSeconds(delay);
				if (hiddenObjects.ContainsKey(objName)) {
					hiddenObjects.Remove(objName);
					obj.SetActive(true);
				}
			}
		}
		isFinished = true;
	}

	/// <summary>
	/// Renames the instance to the bare prefab name, dropping Unity's "(Clone)" suffix, so later
	/// steps can find it by the same name.
	/// </summary>
	private GameObject LoadPrefabInstance(string prefabName) {
		GameObject prefab = Resources.Load("Tutorial/" + prefabName) as GameObject;
		if (prefab != null) {
			GameObject instance = GameObject.Instantiate(prefab) as GameObject;
			instance.SetActive(true);
			instance.name = prefabName;
			return instance;
		} else {
			LogWarning("NOT FOUND prefab='" + prefabName + "'");
			return null;
		}
	}

	/// <summary>
	/// delay is passed to GameObject.Destroy, so 0 destroys at the end of the frame. The object is
	/// first dropped from hiddenObjects so lookups stop returning it.
	/// </summary>
	public void Destroy() {
		GameObject obj = FindObjectByParamName("target");
		if (obj != null) {

			float delay = Common.Parameter.ParseFloat(parameters, "delay", 0f);
			if (hiddenObjects.ContainsValue(obj) == true) {
				hiddenObjects.Remove(obj.name);
			}
			GameObject.Destroy(obj, delay);
		}
	}

	/// <summary>
	/// Registering the hidden object matters because GameObject.Find only finds active objects;
	/// FindObjectByName checks hiddenObjects first.
	/// </summary>
	public void Hide() {
		GameObject obj = FindObjectByParamName("target");
		if (obj != null) {
			obj.SetActive(false);
			if (!hiddenObjects.ContainsKey(obj.name)) {
				hiddenObjects.Add(obj.name, obj);
			}
		}
	}

	public void Show() {
		GameObject obj = FindObjectByParamName("target");
		if (obj != null) {
			obj.SetActive(true);
			if (hiddenObjects.ContainsKey(obj.name)) {
				hiddenObjects.Remove(obj.name);
			}
		}
	}
	
	/// <summary>
	/// The label text comes from the step's text, localized. With a TypewriterEffect, the running
	/// effect is finished before the text is swapped and then restarted from the beginning.
	/// </summary>
	public void ShowText() {
		GameObject obj = FindObjectByParamName("label");
		if (obj) {
			UILabel lbl = obj.GetComponent<UILabel>();
			if (lbl) {
				TypewriterEffect typeWriter = obj.GetComponent<TypewriterEffect>();
				if (typeWriter != null) {
					typeWriter.Finish();
					lbl.text = curStep.text.Localize();    
					typeWriter.ResetToBeginning();
				} else {
					lbl.text = curStep.text.Localize();    
				}
			}
		}
	}
	
	/// <summary>
	/// alpha defaults to 0 when missing. Any TweenAlpha is removed so a running tween does not
	/// overwrite the value just set.
	/// </summary>
	public void SetAlpha() {
		GameObject obj = FindObjectByParamName("target");
		float alpha = Common.Parameter.ParseFloat(parameters, "alpha", 0f);
		
		if (obj != null) {
			UISprite sprite = obj.GetComponent<UISprite>();
			if (sprite != null) {
				sprite.alpha = alpha;
			}
			UIWidget widget = obj.GetComponent<UIWidget>();
			if (widget != null) {
				widget.alpha = alpha;
			}
			UIPanel panel = obj.GetComponent<UIPanel>();
			if (panel != null) {
				panel.alpha = alpha;
			}
			TweenAlpha tween = obj.GetComponent<TweenAlpha>();
			if (tween != null) {
				GameObject.Destroy(tween);
			}
		}
	}

	/// <summary>
	/// Tries target as a single object, then as a ";" separated list. If neither matches, "none"
	/// locks everything and any other value calls lockInput with no object.
	/// </summary>
	public void LockInput() {
		GameObject obj = FindObjectByParamName("target");
		if (obj) {
			lockInput(obj);
		} else {
			GameObject[] objs = FindObjectsByParamName("target");
			if (objs != null && objs.Length > 0) {
				foreach (GameObject o in objs) {
					if (o) {
						lockInput(o);
					}
				}
			} else {
				if (Common.Parameter.ParseString(parameters, "target", string.Empty) == "none") {
					lockInput(null, lockedAll:true);
				} else {
					lockInput(null);
				}
			}
		}
	}

	/// <summary>
	/// With more than one targetPos, each is added as a target. A single targetPos replaces the
	/// target and turns the previous target into the start, so consecutive MoveTo steps chain from
	/// one point to the next.
	/// </summary>
	public void MoveTo() {
		GameObject obj = FindObjectByParamName("target");
		if (obj) {
			NGUITools.AddMissingComponent<TutorialMoveTo>(obj);
			TutorialMoveTo moveTo = obj.GetComponent<TutorialMoveTo>();

			GameObject[] objs = FindObjectsByParamName("targetPos");
			if (objs != null && objs.Length > 1) {
				foreach (GameObject o in objs) {
					var go = o;
					if (go.GetComponent<UIWidget>() == null) {
						// Non-UI objects are followed through a WorldToUI helper named after each
						// object, so each target gets its own helper.
						go = FindWorldToUIObject(go, "TutorialWorldToUI-" + o.name);
					}
					moveTo.AddTarget(go.transform);
				}
			} else {
				GameObject targetPos = FindObjectByParamName("targetPos");
				if (targetPos) {
					if (targetPos.GetComponent<UIWidget>() == null) {
						targetPos = FindWorldToUIObject(targetPos);
					}
					if (moveTo.targetTransform) {
						moveTo.startTransform = moveTo.targetTransform;
					}
					moveTo.targetTransform = targetPos.transform;
				}
			}

			// time, delay and endTime default to 0 and loop defaults to false when absent.
			moveTo.time = Common.Parameter.ParseFloat(parameters, "time", 0.0f);
			moveTo.loop = Common.Parameter.ParseBool(parameters, "loop", false);
			moveTo.startDelay = Common.Parameter.ParseFloat(parameters, "delay", 0.0f);
			moveTo.endDelay = Common.Parameter.ParseFloat(parameters, "endTime", 0.0f);
		}
	}

	/// <summary>
	/// The step waits only when both the target and the prefab are given; otherwise DoAction's
	/// default lets it finish at once.
	/// </summary>
	public void Highlight() {
		GameObject obj = FindObjectByParamName("target");
		if (obj == null) {
			return;
		}
		if (obj.GetComponent<UIWidget>() == null) {
			obj = FindWorldToUIObject(obj);
		}
		string prefabName = Common.Parameter.ParseString(parameters, "prefab", string.Empty);
		if (obj && prefabName != string.Empty) {
			isFinished = false;
			StartCoroutine(DoHighlight(obj, prefabName));
		}
	}
	

	/// <summary>
	/// The highlight is placed beside the target under the same parent and at the target's world
	/// position; the delay handling matches LoadPrefab.
	/// </summary>
	IEnumerator DoHighlight(GameObject target, string prefabName) {
		yield return null;
		GameObject highlightObj = LoadPrefabInstance(prefabName);
		if (highlightObj != null) {
			highlightObj.transform.SetParent(target.transform.parent, false);
			highlightObj.transform.position = target.transform.position;
		}
		float delay = Common.Parameter.ParseFloat(parameters, "delay", 0f);
		if (delay > 0) {
			// Needed for UIPanel to be required again in the same frame (0.46f)
			string objName = highlightObj.name;
			if (highlightObj.activeSelf) {
				highlightObj.SetActive(false);
			}
			hiddenObjects.Add(highlightObj.name, highlightObj);
			yield return new WaitForSeconds(delay);
			if (hiddenObjects.ContainsKey(objName)) {
				hiddenObjects.Remove(objName);
				highlightObj.SetActive(true);
			}
		}
		isFinished = true;
	}

	// User taps a button or the screen
	public void WaitTap() {
		// GoTo runs before the wait starts, so the tap or timeout later moves to the goto
		// tutorial's step instead of stepId + 1. A target gets a TutorialButton that reports back
		// through OnWaitTap, and input is locked to it unless lock is false. With no target, any
		// screen tap is accepted.
		isFinished = false;
		curButtonTap = null;
		string gotoData = Common.Parameter.ParseString(parameters, "goto", string.Empty);
		GoTo(gotoData);
		GameObject obj = FindObjectByParamName("target");
		if (obj) {
			isFinished = false;
			curButtonTap = NGUITools.AddMissingComponent<TutorialButton>(obj);
			curButtonTap.enabled = true;
			curButtonTap.tutorial = this;
			bool doLock = Common.Parameter.ParseBool(parameters, "lock", true);
			if (doLock) {
				lockInput(obj);   
			}
		} else {
			StartCoroutine(OnWaitTapScreen());
		}
		float timeout = Common.Parameter.ParseFloat(parameters, "timeout", 0f);
		if (timeout > 0) {
			StartCoroutine(OnWaitTimeout(timeout));
		}

	}
	
	/// <summary>
	/// Ignores taps from any button other than the one awaited; the screen wait passes null, which
	/// matches because curButtonTap is null in that case.
	/// </summary>
	public void OnWaitTap(TutorialButton button) {
		if (curButtonTap == button) {
			lockInput(null);
			curButtonTap = null;
			isFinished = true;
		}
	}

	/// <summary>
	/// Captures stepId so a wait left over from an earlier step stops once the tutorial has moved
	/// on.
	/// </summary>
	IEnumerator OnWaitTapScreen() {
		int waitStepId = stepId;
		while (!(Input.GetMouseButtonDown(0) || Input.touchCount > 0) && stepId == waitStepId) {
			yield return null;
		}
		while (Input.GetMouseButtonDown(0) && Input.touchCount > 0 && stepId == waitStepId) {
			yield return null;
		}
		if (stepId == waitStepId) {
			OnWaitTap(null);
		}
	}

	/// <summary>
	/// If the step is unchanged when time runs out, this unlocks input, drops any event wait and
	/// clears gotoStepId. Example: WaitEvent with goto and timeout 5 jumps if the event arrives
	/// within 5 seconds; otherwise it continues at stepId + 1.
	/// </summary>
	IEnumerator OnWaitTimeout(float timeSecs) {
		int waitStepId = stepId;
		yield return new WaitForSeconds(timeSecs);
		if (waitStepId == stepId) {
			if (curButtonTap != null) {
				lockInput(null);
			}
			curButtonTap = null;
			CancelWaitEvent();
			gotoStepId = 0;
			isFinished = true;
		}
	}

	/// <summary>
	/// The lock component lives on the scene's UIRoot and is added once. The locked button is
	/// forced back to its normal state so it does not stay in a hover color.
	/// </summary>
	void lockInput(GameObject lockedObject, bool lockedAll = false) {
		UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		TutorialLockInput lockInput = NGUITools.AddMissingComponent<TutorialLockInput>(root.gameObject);
		lockInput.SetLockedObject(lockedObject);
		lockInput.LockedAll = lockedAll;
		if (lockedObject != null) {
			// Remove the hover state
			UIButton uiButton = lockedObject.GetComponent<UIButton>();
			if (uiButton != null) {
				uiButton.SetState(UIButtonColor.State.Normal, true);
			}
		}
	}

	MessengerEventsEnum eventType;
	Common.Parameters lastEventParams;
	/// <summary>
	/// The event name must be a MessengerEventsEnum member, since Enum.Parse throws otherwise and
	/// DoAction rethrows it.
	/// </summary>
	public void WaitEvent() {
		string eventParam = Common.Parameter.ParseString(parameters, "event", string.Empty);
		eventType = (MessengerEventsEnum)Enum.Parse(typeof(MessengerEventsEnum), eventParam);
		isFinished = false;
		// Values below PARAMETERS_EVENT_START are plain events; the rest carry Common.Parameters,
		// and CancelWaitEvent uses the same test to remove the matching listener type.
		if ((int)eventType < PARAMETERS_EVENT_START) {
			Messenger.AddListener(eventType, OnWaitEvent);
		} else {
			Messenger<Common.Parameters>.AddListener(eventType, OnWaitTutorialEvent);
		}
		string gotoData = Common.Parameter.ParseString(parameters, "goto", string.Empty);
		GoTo(gotoData);
		float timeout = Common.Parameter.ParseFloat(parameters, "timeout", 0f);
		if (timeout > 0) {
			StartCoroutine(OnWaitTimeout(timeout));
		}
	}
	
	void OnWaitEvent() {
		CancelWaitEvent();
		isFinished = true;
	}
	
	/// <summary>
	/// Every step parameter besides event, goto and timeout must equal the same name in the event,
	/// compared as strings. Example: with event=X and item=sword, an X event carrying item=shield
	/// is ignored and the listener stays.
	/// </summary>
	void OnWaitTutorialEvent(Common.Parameters eventParams) {
		// Event Parameter Comparison
		if (parameters.Count > 1) {
			var names = Common.Parameter.GetNames(parameters);
			foreach (string name in names) {
				if (name == "event" || name == "goto" || name == "timeout") { continue; }
				string value = Common.Parameter.ParseString(parameters, name, string.Empty);
				string received = eventParams.ParseString(name, string.Empty);
				if (received != value) {
					return;
				}
			}
		}
		
		// Do not allows multiple calls from the same event  
		try {
			if (eventType != MessengerEventsEnum.NONE) {
				Messenger<Common.Parameters>.RemoveListener(eventType, OnWaitTutorialEvent);
			}
		} catch (Exception) {
			Debug.LogError(string.Format("Tutorial: Error removing listener in step {0}, event '{1}'", curStep.id, eventType));
		}
		eventType = MessengerEventsEnum.NONE;
		// Kept so a later EventIf step can branch on this event's values.
		lastEventParams = eventParams;
		isFinished = true;
	}

	/// <summary>
	/// eventType selects which Messenger overload to unsubscribe from; resetting it to NONE makes
	/// repeated calls do nothing.
	/// </summary>
	void CancelWaitEvent() {
		if (eventType == MessengerEventsEnum.NONE) {
			return;
		}
		try {
			if ((int)eventType < PARAMETERS_EVENT_START) {
				Messenger.RemoveListener(eventType, OnWaitEvent);
			} else {
				Messenger<Common.Parameters>.RemoveListener(eventType, OnWaitTutorialEvent);
			}
			eventType = MessengerEventsEnum.NONE;
		} catch (Exception e) {
			Debug.LogWarning("Removing listeners didn't end well. " + e.Message);
		}
	}

	/// <summary>
	/// Compares every parameter except goto with the last matched parameterized event. Any mismatch
	/// just finishes the step; a full match also applies goto.
	/// </summary>
	public void EventIf() {
		var names = Common.Parameter.GetNames(parameters);
		foreach (string name in names) {
			if (name == "goto") { continue; }
			string value = Common.Parameter.ParseString(parameters, name, string.Empty);
			string received = lastEventParams.ParseString(name, string.Empty);
			if (received != value) {
				isFinished = true;
				return; // the event param don't match the if param(s)
			}
		}
		string gotoData = Common.Parameter.ParseString(parameters, "goto", string.Empty);
		GoTo(gotoData);
		isFinished = true;
	}

	/// <summary>
	/// Listeners started by AddListener steps; they outlive their step until RemoveListener or
	/// EndTutorial stops them.
	/// </summary>
	List<TutorialListener> listeners = new List<TutorialListener>();
	
	public void AddListener() {
		TutorialListener tl = new TutorialListener();
		tl.StartListening(parameters);
		listeners.Add(tl);
		isFinished = true;
	}
	
	public void RemoveListener() {		
		string eventParam = Common.Parameter.ParseString(parameters, "event", string.Empty);
		MessengerEventsEnum eventType = (MessengerEventsEnum)Enum.Parse(typeof(MessengerEventsEnum), eventParam);
		// Walks backward so RemoveAt does not skip the element that shifts into the removed slot.
		for (int i = listeners.Count-1; i >= 0; i--) {
			TutorialListener listener = listeners[i];
			if (listener.EventType == eventType) {
				listener.StopListening();
				listeners.RemoveAt(i);
			}
		}
		isFinished = true;
	}

	void RemoveAllListeners() {
		listeners.ForEach(l => { l.StopListening(); });
		listeners.Clear();
	}

	/// <summary>
	/// gotoId is a tutorial_id, not a step id; completed tutorials are absent from tutorialStart,
	/// so jumps to them are ignored. Example: tutorialStart["shop"] with id "40" sets gotoStepId to
	/// 40. force finishes the current step at once.
	/// </summary>
	public void GoTo(string gotoId, bool force = false) {
		if (gotoId != string.Empty && tutorialStart.ContainsKey(gotoId)) {
			gotoStepId = Int32.Parse(tutorialStart[gotoId].id);
			if (force) {
				isFinished = true;
			}
		}
	}
	
	/// <summary>
	/// Forwards all of the step's parameters, the event name included, as the broadcast payload.
	/// </summary>
	public void Broadcast() {
		string eventParam = Common.Parameter.ParseString(parameters, "event", string.Empty);
		eventType = (MessengerEventsEnum)Enum.Parse(typeof(MessengerEventsEnum), eventParam);
		Common.Parameters eventParams = new Common.Parameters(parameters);
		Messenger<Common.Parameters>.Broadcast(eventType, eventParams);
		isFinished = true;
	}

	/// <summary>
	/// A name of "none" returns null without a warning, so steps can name no object on purpose.
	/// </summary>
	GameObject FindObjectByParamName(string paramName) {
		string objName = Common.Parameter.ParseString(parameters, paramName, string.Empty);
		if (objName != string.Empty) {
			GameObject obj = FindObjectByName(objName);
			if (obj) {
				return obj;
			} else {
				if (objName != "none") {
					LogWarning("NOT FOUND param='" + paramName + "', name='" + objName + "'");
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Example: "a; b;c" loses its spaces and splits into a, b and c, and names not found are
	/// skipped. An empty parameter returns null rather than an empty array.
	/// </summary>
	GameObject[] FindObjectsByParamName(string paramName) {
		string objData = Common.Parameter.ParseString(parameters, paramName, string.Empty);
		List<GameObject> list = new List<GameObject>();
		if (objData != string.Empty) {
			if (objData.Contains(";")) {
				string[] datas = objData.Replace(" ", string.Empty).Split(";"[0]);
				foreach (string data in datas) {
					GameObject obj = FindObjectByName(data);
					if (obj) {
						list.Add(obj);
					}
				}
			} else {
				GameObject obj = FindObjectByName(objData);
				if (obj) {
					list.Add(obj);
				}
			}
			return list.ToArray();
		}
		return null;
	}

	/// <summary>
	/// Name to object for objects hidden by tutorial steps, since GameObject.Find cannot reach
	/// inactive objects.
	/// </summary>
	Dictionary<string, GameObject> hiddenObjects = new Dictionary<string, GameObject>();

	/// <summary>
	/// Search order: hidden objects, then the subtree of the step's parent parameter including
	/// inactive children, then GameObject.Find, then the whole active scene. When the parent itself
	/// is not found, GameObject.Find's result is returned directly.
	/// </summary>
	GameObject FindObjectByName(string objName) {
		// If the object is hidden, the actual object will be in hiddenObjects and avoids to search into the tree
		if (hiddenObjects.ContainsKey(objName)) {
			return hiddenObjects[objName];
		}
		string parent = Common.Parameter.FindParameter(parameters, "parent");
		if (parent != string.Empty) {
			GameObject parentObj = FindParent(parent);
			if (parentObj == null) {
				return GameObject.Find(objName);
			}
			GameObject target = FindWithParent(parentObj, objName);
			if (target != null) {
				return target.gameObject;
			}
		}
		GameObject obj = GameObject.Find(objName);
		if (obj != null) {
			return obj;
		} else {
			if (objName != "none") {
				obj = FindInEntireHierarchy(objName);
				if (obj != null) {
					LogWarning(string.Format("'{0}' was found searching into all hierarchy, is more efficient to provide a parent.", objName));
					return obj;
				}
				LogWarning("'" + objName + "' NOT FOUND");
			}
			return null;
		}
	} 

	GameObject FindParent(string name) {
		GameObject obj = GameObject.Find(name);
		if (obj == null) {
			obj = FindInEntireHierarchy(name);
		}
		if (obj == null) {
			LogWarning(string.Format("parent '{0}' not found.", name));
		}
		return obj;
	} 

	/// <summary>
	/// GetComponentsInChildren includes the parent itself and inactive children; the first name
	/// match in that order wins.
	/// </summary>
	GameObject FindWithParent(GameObject parent, string name) {
		Transform[] trArray = parent.GetComponentsInChildren<Transform>(true);
		foreach (Transform tr in trArray) {
			if (tr.name == name) {
				return tr.gameObject;
			}
		}
		return null;
	} 

	/// <summary>
	/// Searches only the active scene, inactive objects included, and returns the first name match.
	/// </summary>
	public static GameObject FindInEntireHierarchy(string name) {
		var roots = SceneManager.GetActiveScene().GetRootGameObjects();
		foreach (var root in roots) {
			var trs = root.GetComponentsInChildren<Transform>(true);
			foreach(var t in trs) {
				if (t.name == name) {
					return t.gameObject;
				}
			}
		}
		return null;
	}
	
	GameObject FindWorldToUIObject(GameObject targetObj, string helperName = "TutorialWorldToUI") {
		GameObject obj = GameObject.Find(helperName);
		// Create each helper from the TutorialWorldToUI prefab once and keep referencing it
		if (obj == null) {
			UICamera uiCam = FindObjectOfType(typeof(UICamera)) as UICamera;
			UnityEngine.Object prefab = (UnityEngine.Object)Resources.Load("Tutorial/WorldToUI");
			if (prefab != null) {
				obj = (UnityEngine.Object)GameObject.Instantiate(prefab) as GameObject;
				obj.name = helperName;
				obj.transform.SetParent(uiCam.transform);
			} else {
				LogWarning("PREFAB NOT FOUND: Tutorial/WorldToUI");
			}
		}
		WorldToUIPosition wtup = obj.GetComponent<WorldToUIPosition>();
		wtup.SetParent(targetObj);
		return obj;
	}

	string lastTrackedStep;
	public void TrackEvent() {
		lastTrackedStep = Common.Parameter.ParseString(parameters, "step", string.Empty);
		// The elapsed time is whole seconds since app start, truncated: 125.7 is sent as "125".
		TrackingClient.trackCustomEvent("tutorial_step", 
		                                Tracking.Parameters(new [] {
			"om_platform", TrackingClient.Platform,
			"tutorial_step", lastTrackedStep,
			"tutorial_time_since_start", ((int)Time.realtimeSinceStartup).ToString()
		}));
	}

	/// <summary>
	/// SendMessage calls ProfileTutorialCompleted on components of the profile's GameObject.
	/// </summary>
	public void NotifyServerTutorialCompleted() {
		PlayerProfile.Instance.SendMessage("ProfileTutorialCompleted");
	}

}
