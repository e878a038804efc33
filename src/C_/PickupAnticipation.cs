/*
 * Shows a countdown marker where a bonus pickup is about to spawn. Init looks up the spawn task by
 * the command key, picks a projector material by bonus name, places itself on the lane and spawns
 * a UI widget under the UI camera's parent. FixedUpdate counts down and feeds the remaining
 * fraction to the widget, destroying both objects at zero. LateUpdate maps the anchor from
 * game-camera to UI-camera space and hides the widget while off screen. Init must run first, since
 * ui and both cameras are only set there.
 */
using UnityEngine;
using CoreGame;
using Common;
using System;
using Messages;
using GameUtils = CoreGame.GameUtils;

public class PickupAnticipation : MonoBehaviour
{
	public UnityEngine.GameObject uiPrefab;
	public Transform anchor;
	public Projector projector;
	public Material[] projectorMaterials;
    private Camera cameraUI;
	private Camera cameraGame;
	private PickupAnticipationUI ui;
	private float time;
	private float startTime;

	public void Init(PlayerCommand serverCommand, Common.Globals globals)
	{
		var task = GameManager.Instance.GetSimulation().GetSpawnBonusTask(serverCommand.key);
		// The countdown is the smaller of the task's original time and the bonus's charge stat.
		time = startTime = Math.Min(task.originalTime, task.description.stats.charge);

		Debug.Log(String.Format("Bonus {0} will spawn on L{1}.{2} in {3} seconds.", task.description.stats.name, serverCommand.laneId, serverCommand.posx, startTime));

		// Bonus names not listed below keep material 0.
		int materialIndex = 0;

		switch (task.description.stats.name)
		{
			case "PICKUP_DMG":
				materialIndex = 0;
				break;

			case "PICKUP_MANA":
				materialIndex = 1;
				break;

			case "PICKUP_INVINCIBLE":
				materialIndex = 2;
				break;
		}
		
		projector.material = projectorMaterials[materialIndex];

		transform.position = GameUtils.GetPosition(globals, serverCommand.posx, serverCommand.laneId);
		cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
		cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);
		ui = NGUITools.AddChild(cameraUI.transform.parent.gameObject, uiPrefab).GetComponent<PickupAnticipationUI>();
		ui.SetIcon(task.description.stats.name);
	}

    void FixedUpdate()
	{
		time -= Time.fixedDeltaTime;
		// For example, startTime 4 with 1 s left shows 0.25. Clamping keeps overshoot below zero
		// from going negative.
		ui.SetValue(Mathf.Clamp01(time / startTime));

		if (time <= 0f)
		{
			Destroy(ui.gameObject);
			Destroy(gameObject);
		}
	}

	void LateUpdate()
	{
		var viewportPos = cameraGame.WorldToViewportPoint(anchor.position);
		var inViewport = InViewport(viewportPos);

		if (inViewport)
		{
			// ViewportToWorldPoint reads z as the distance from the camera, so the game camera's
			// depth is replaced by the negated z of the UI camera's position.
			viewportPos.z = -cameraUI.transform.position.z;
			ui.transform.position = cameraUI.ViewportToWorldPoint(viewportPos);
		}

		ui.gameObject.SetActive(inViewport);
	}

	bool InViewport(Vector3 pos)
	{
		// z > 0 means in front of the camera; x and y must lie strictly inside 0..1, so exact
		// edges count as off screen.
		return pos.z > 0f &&
		       pos.x > 0f && 
		       pos.x < 1f &&
		       pos.y > 0f &&
		       pos.y < 1f;
	}
}
