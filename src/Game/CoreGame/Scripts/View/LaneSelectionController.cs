/*
 * Shows, hides and selects lane objects, with an optional lock by object name; an empty lockedLane
 * means no lock. While a lane is locked, Show displays only the lane with that name, and
 * SelectLane ignores any other lane whose object exists.
 */
using UnityEngine;

public class LaneSelectionController : MonoBehaviour {

	public GameObject[] lanes = new GameObject[0];

	public int SelectedLane { get; private set; }

	string lockedLane = string.Empty;

	public void Show() {
		SetLanesActive(true);
	}

	public void Hide() {
		SetLanesActive(false);
	}

	public void LockLane(string laneName) {
		lockedLane = laneName;
	}

	public void SelectLane(int lane, bool hideOthers) {
		if (lockedLane != string.Empty && lane < lanes.Length && lanes[lane] != null && lanes[lane].name != lockedLane) {
			return;
		}
		SelectedLane = lane;
		for (int i = 0; i < lanes.Length; i++) {
			if (lanes[i] != null) {
				lanes[i].SetActive(i == lane || !hideOthers);
			}
		}
	}

	void SetLanesActive(bool active) {
		foreach (GameObject lane in lanes) {
			if (lane != null) {
				lane.SetActive(active && (lockedLane == string.Empty || lane.name == lockedLane));
			}
		}
	}
}
