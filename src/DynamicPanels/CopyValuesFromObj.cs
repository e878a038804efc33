using UnityEngine;

/// <summary>
/// Copies a label's text onto another label (the profile's values shown twice on the panel).
/// </summary>
public class CopyValuesFromObj : MonoBehaviour {

	public UILabel source;
	public UILabel target;

	public void Copy() {
		if (source && target)
			target.text = source.text;
	}
}
