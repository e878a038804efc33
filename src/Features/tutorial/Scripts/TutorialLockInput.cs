/*
 * Restricts taps during the tutorial by enabling or disabling every BoxCollider under this object.
 * SetLockedObject and LockedAll only record the wanted state and mark it dirty. The next Update
 * rescans the children and applies it, so colliders added since the last change are covered too.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using GameObject = UnityEngine.GameObject;

public class TutorialLockInput : MonoBehaviour {
	
	List<Transform> lockedTransforms = new List<Transform>();
	BoxCollider[] colliders;
	bool lockedAll = false;
	
	bool isDirty = false;
	bool isClickDown = false;
	float unlockTime = 0;
	
	void Update() {
		if (colliders == null) {
			colliders = GetComponentsInChildren<BoxCollider>(true);
		}
		
		if (isDirty) {
			colliders = GetComponentsInChildren<BoxCollider>(true);
			isDirty = false;
			foreach (BoxCollider c in colliders) {
				if (c == null) continue;
				
				if (lockedAll) {
					c.enabled = false;
					continue;
				}
				
				// With nothing locked, every collider is on; otherwise only the locked objects and
				// their descendants stay clickable. LockedAll overrides both cases.
				if (lockedTransforms.Count == 0 || lockedTransforms.Contains(c.transform)) {
					c.enabled = true;
				} else if (IsChildOfLocked(c.transform)) {
					c.enabled = true;
				} else {
					c.enabled = false;
				} 
				
				if (c.enabled) {
					UIButton button = c.gameObject.GetComponent<UIButton>();
					if (button != null) {
						// Each re-enabled button is set straight to its Normal state.
						button.SetState(UIButtonColor.State.Normal, true);
					}
				}
			}
		}
	}

	static float UNLOCK_TIME = 3f;
	public bool LockedAll {
		get { 
			return lockedAll; 
		}
		set {
			lockedAll = value;
			isDirty = true;
		}
	}
		
	bool IsChildOfLocked (Transform target){
		// Recursion climbs through the parents and stops at this component's own transform.
		if (lockedTransforms.Count == 0 || target == transform) {
			return false;
		}
		
		foreach (Transform t in lockedTransforms) {
			if (target.IsChildOf(t)) {
				return true;
			}
		}
		
		return IsChildOfLocked(target.parent);
	}
	
	public void SetLockedObject(GameObject lockedObject) {
		// A null object clears all locks instead of adding one.
		if (lockedObject == null) {
			if (lockedTransforms.Count > 0) {
				lockedTransforms.Clear();
				isDirty = true;
			}
		} else if (lockedTransforms.Contains(lockedObject.transform) == false){
			lockedTransforms.Add(lockedObject.transform);
			isDirty = true;
		}
	}
}
