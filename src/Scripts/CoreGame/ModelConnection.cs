/*
 * Links a scene object to a Common.GameObject model. SetModel subscribes to the model's events and
 * places the object at its team's end of the lane. OnModelEvent forwards each event by reflection
 * to every ViewInterface component gathered in Awake. Disabling the object unsubscribes it and
 * drops its id from the GameUtils lookup cache.
 */
using Common;
using Lanes;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ModelConnection : MonoBehaviour {

	[ReadOnly]
	public Common.GameObject model;

	[Comment("For hints, powerup bar, etc")]
	public int powerupChainNumber;

	public bool allowDeployIfNoTargets = false;

	/// <summary>
	/// Filled in Awake; until then OnModelEvent ignores events.
	/// </summary>
	private List<ViewInterface> views;
	private float buggedUnitCheckTime = 6;

	private void Awake() {
		views = new List<ViewInterface>(GetComponents<ViewInterface>());
	}

	void OnDisable() {
		if (model != null) {
			model.OnEvent -= OnModelEvent;
			CoreGame.GameUtils.RemoveFromCache(model.gameObjectId);
		}
	}

	public void Remove() {
		CharacterUI characterUI = GetComponent<CharacterUI>();
		if (characterUI) {
			characterUI.Hide();
		}

		foreach (ViewInterface view in views) {
			view.OnRemoved();
		}
	}

	void Update() {
		// With no model, every frame sends views the same OnViewDestroyed event that Kill sends,
		// but without the shake parameter.
		if (model == null) {
			Debug.LogWarning(string.Format("No model connection for {0}! Destroying unit", name));
			ViewEventArgs args = new ViewEventArgs { type = "OnViewDestroyed" };
			OnModelEvent(this, args);
		}
	}

	// if for some bug the unit has no life anymore, we should kill it
	private IEnumerator CheckForBuggedUnits() {
		Common.GameObject prevModel = this.model;
		yield return new WaitForSeconds(buggedUnitCheckTime);
		if (prevModel != null && this.model == prevModel && this.model.health <= 0) {
			Debug.LogWarning(string.Format("Unit {0} has had no life for {1} seconds. Looks bugged so it was destroyed.", name, buggedUnitCheckTime));
			Kill();
		}
	}

	[ContextMenu("Kill")]
	public void Kill() {
		ViewEventArgs args = new ViewEventArgs() {
			type = "OnViewDestroyed",
			parameters = new Dictionary<string, float>() { { "shake", 0 } }
		};
		OnModelEvent(this, args);
	}

	public void SetModel(Common.GameObject model) {
		// Unsubscribing the old model keeps a swapped-out model from still driving these views.
		if (this.model != null) {
			this.model.OnEvent -= OnModelEvent;
		}
		this.model = model;
		this.model.OnEvent += OnModelEvent;

		GameManager gameManager = GameManager.Instance;

		if (gameManager != null) {
			// GetPositionByDelta is not mirrored, so the local team starts at delta 0 and the
			// other team at delta 1. Without a GameManager, Red counts as the local team.
			transform.position = CoreGame.GameUtils.GetPositionByDelta(
			model.team != gameManager.GetPlayerTeam() ? 1f : 0f,
			model.lane);
		} else {

			transform.position = CoreGame.GameUtils.GetPositionByDelta(
			model.team != PlayerTeam.Red ? 1f : 0f,
			model.lane);
		}
	}

	private void OnModelEvent(object sender, ViewEventArgs args) {
		object[] arguments = { args };
		if (views == null) {
			return;
		}
		for (int i = 0; i < views.Count; i++) {
			var view = views[i];
			var type = view.GetType();
			// The event type string is used as a method name; for example, "OnViewDestroyed" calls
			// each view's public OnViewDestroyed with the args as its single argument.
			var methodInfo = type.GetMethod(args.type);

			methodInfo.Invoke(view, arguments);
		}
	}

	internal void LaunchScoreParticle(PlayerTeam team) {
		// set 3D position (starting position)
		string tag = team != GameManager.Instance.GetPlayerTeam() ? "PlayerScore" : "EnemyScore";
		UnityEngine.GameObject target = UnityEngine.GameObject.FindGameObjectWithTag(tag);
		if (target == null) {
			Debug.LogWarning(string.Format("No object with '{0}' found. '{1}' Should be defined somewhere in the scene.", tag, tag));
			return;
		}
		CoreGame.GameUtils.LaunchParticleWorldToUI(gameObject, target, Resources.Load<UnityEngine.GameObject>("Particles/StarParticleEmitter"));
	}
}
