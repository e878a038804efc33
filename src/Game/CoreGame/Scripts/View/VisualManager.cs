/*
 * A scene-wide view helper reached through the static Instance set in Awake. It holds the lane tap
 * HUD, spotlight and camera controller. Selecting a unit starts a hint for the local player's own
 * units and can make the camera follow it; UnSelect undoes both.
 */
using UnityEngine;

public class VisualManager : MonoBehaviour {

	public static VisualManager Instance { get; private set; }
	
	public GameObject tapHUDLane;
	public bool SelectedUnitChanged { get; set; }
	public GameObject spotlight;
	public CameraController camc;
	public LaneSelectionController laneSelectionController;
	
	void Awake() {
		Instance = this;
		laneSelectionController.gameObject.SetActive(true);
	}

	// Use this for initialization
	void Start () {
		camc = GetComponent<CameraController>();
		
		SelectedUnitChanged = false;
		
		tapHUDLane.SetActive(false);
		
		if (spotlight) {
			Projector[] ps = spotlight.GetComponentsInChildren<Projector>(true);
			if (ps.Length > 0){
				// Only the first Projector found under the spotlight is passed to HintViewer.
				HintViewer.SetSpotlight(ps[0]);
			}
		}
	}

	public void SelectUnit(GameObject unit, bool follow = true)
	{
		if (unit == null) return;
		
		Common.GameObject model = unit.GetComponent<ModelConnection>().model;
		if (model.owner == GameManager.Instance.GetPlayerConfig().profile.id){
			unit.AddMissingComponent<HintViewer>().StartHint();
		} else {
			HintViewer.DisableAnyHint();
		}

		if (follow) camc.StartFollow(unit, false);
		
	}
	
	public void UnSelect()
	{
		camc.EndFollow(false);
		HintViewer.DisableAnyHint();
	}
}
