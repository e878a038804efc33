/*
 * Turns a lane click into a powerup deploy for the unit type selected in Hud_HeroDeploy. It
 * listens only while enabled. It checks for a selection, a running simulation and an own unit of
 * that type. It then checks the lane against that unit and broadcasts a feedback event for the
 * first check that fails.
 */
using UnityEngine;
using System.Linq;
using Common;

class TapScreenToDeployPowerup : MonoBehaviour
{
	private LaneSelectionController laneSelection;

	void OnEnable ()
	{
		Messenger<int>.AddListener (MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	}

	void OnDisable ()
	{
		Messenger<int>.RemoveListener (MessengerEventsEnum.LANE_CLICK, OnLaneClick);
	}

	void OnLaneClick (int lane)
	{
		if (Hud_HeroDeploy.UnitSelected == UnitType.None) {
			Messenger.Broadcast (MessengerEventsEnum.FEEDBACK_NO_UNIT_SELECTED);
			return;
		}

		Simulation simulation = GameManager.Instance.GetSimulation ();
		if (simulation == null) {
			return;
		}
		var objects = simulation.GetObjectsByType (GameObjectType.Unit, GameManager.Instance.GetPlayerTeam ()).Where (o => o.unitType == Hud_HeroDeploy.UnitSelected);
		if (objects.Count () == 0) {
			return;
		}

		// Uses the first matching unit's lane: a Red player must tap that same lane, a Blue player
		// any other lane.
		if (lane != objects.First ().lane && GameManager.Instance.GetPlayerTeam () == PlayerTeam.Red
		    || lane == objects.First ().lane && GameManager.Instance.GetPlayerTeam () == PlayerTeam.Blue) {
			Messenger.Broadcast (MessengerEventsEnum.FEEDBACK_POWERUP_DEPLOY_WRONG_LANE);
			return;
		}
		GameManager.Instance.DeployPowerup (Hud_HeroDeploy.UnitSelected);
		ShowFeedback (lane);
	}

	private void ShowFeedback (int lane)
	{
		// Runs after the deploy request. Low mana is reported before cooldown, and only when
		// neither applies is the lane highlighted.
		if (GameManager.Instance.GetPlayerMana () < GameManager.Instance.GetPowerupMana (Hud_HeroDeploy.UnitSelected)) {
			Messenger.Broadcast (MessengerEventsEnum.FEEDBACK_NO_MANA);
			return;
		}

		if (GameManager.Instance.GetPowerupCooldown (Hud_HeroDeploy.UnitSelected) > 0) {
			Messenger.Broadcast (MessengerEventsEnum.FEEDBACK_POWERUP_COOLDOWN);
			return;
		}

		ShowDeployFeedback (lane);
	}

	private void ShowDeployFeedback (int lane)
	{
		if (laneSelection == null) {
			// Looked up once and cached for later clicks.
			laneSelection = FindObjectOfType<LaneSelectionController> ();
		}

		laneSelection.Show ();
		laneSelection.SelectLane (lane, false);
	}
}
