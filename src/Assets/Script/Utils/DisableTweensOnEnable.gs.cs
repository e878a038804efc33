/*
 * Whenever this object is enabled, and whenever DisableTweens is called, each tween under it,
 * inactive ones included, is rewound and disabled so it stays still until restarted.
 */
using UnityEngine;

public class DisableTweensOnEnable : MonoBehaviour
{
	void OnEnable()
	{
		UITweener[] tweensInPanel = gameObject.GetComponentsInChildren<UITweener>(true);
		foreach (UITweener tween in tweensInPanel) {
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}

	public void DisableTweens()
	{
		UITweener[] tweensInPanel = gameObject.GetComponentsInChildren<UITweener>(true);
		foreach (UITweener tween in tweensInPanel) {
			tween.ResetToBeginning();
			tween.enabled = false;
		}
	}
}
