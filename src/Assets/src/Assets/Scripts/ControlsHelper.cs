/*
 * Static input helpers that test the cursor against units on screen and look up the player's
 * GameManager lazily.
 */
using UnityEngine;

class ControlsHelper
{
	private static GameManager gameManager;

	public static bool IsBehindUnit (Camera camera, Vector3 mousePosition, GameObject unit)
	{
		if (Hud_HeroDeploy.UnitSelected == Common.UnitType.None) {
			return false;
		}
		// True when the unit's screen x lies right of the cursor; always false with no unit
		// selected.
		return camera.WorldToScreenPoint (unit.transform.position).x > mousePosition.x;
	}

	private static GameManager GameManager ()
	{
		if (gameManager != null) {
			return gameManager;
		}
		// Cached after the first call; assumes a MainCamera-tagged object holding GameManager.
		gameManager = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<GameManager> ();
		return gameManager;
	}

	public static bool IsOverFriendlyUnit ()
	{
		ModelConnection unit = UnderMouseModel ();
		if (unit == null) {
			return false;
		}
		return unit.model.owner == GameManager ().GetPlayerConfig ().profile.id;
	}

	public static ModelConnection UnderMouseModel ()
	{
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit hitInfo;
		// Casts 10000 units through the cursor. Only a first hit tagged "Unit" yields its
		// ModelConnection.
		if (Physics.Raycast (ray, out hitInfo, 10000.0f)) {
			GameObject go = hitInfo.collider.gameObject;
			if (go.tag == "Unit") {
				ModelConnection model = (ModelConnection)go.GetComponent<ModelConnection> ();
				return model;
			}
		}
		return null;
	}
}
