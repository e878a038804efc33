/*
 * Offsets the depth of every UIPanel under this object by a given amount, and puts the recorded
 * depths back when the object is disabled.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelChangeDepth : MonoBehaviour {
	Dictionary<UIPanel, int> panels = new Dictionary<UIPanel, int>();
	
	void OnDisable () {
		DynamicPanelsController.Instance.remove(gameObject);
		restoreDepths();
	}
	
	public void setDepth(int depth) {
		StartCoroutine(change(depth));
	}
	
	IEnumerator change(int depth) {
		yield return new WaitForEndOfFrame();
		getDepths();
		applyDepth(depth);
	}
	
	void applyDepth(int depth) {
		foreach (KeyValuePair<UIPanel, int> kv in panels) {
			kv.Key.depth = kv.Value + depth;
		}
	}
	
	void getDepths() {
		UIPanel[] panelArray = gameObject.GetComponentsInChildren<UIPanel>();
		foreach (UIPanel panel in panelArray) {
			// Depths are recorded only the first time a panel is seen, so offsets never stack.
			// Depth 3 becomes 13 after setDepth(10), then 23 (not 33) after setDepth(20), and 3
			// again on restore.
			if (!panels.ContainsKey(panel)) {
				panels.Add(panel, panel.depth);
			}
		}
		panels = panels.Where(kv => kv.Key != null).ToDictionary(kv => kv.Key, kv => kv.Value);
	}
	
	void restoreDepths() {
		applyDepth(0);
	}
}
