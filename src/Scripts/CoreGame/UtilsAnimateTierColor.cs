/*
 * Each frame tints the widget with the color for the player's tier, clamped to the array: tier 5
 * with three colors uses the last.
 */
using UnityEngine;

public class UtilsAnimateTierColor : MonoBehaviour {

	public Common.UnitType unitType;
	public Color[] tierColors = new Color[0];

	UIWidget widget;

	void Awake() {
		widget = GetComponent<UIWidget>();
	}

	void Update() {
		GameManager game = GameManager.Instance;
		if (widget == null || game == null || tierColors.Length == 0) {
			return;
		}
		widget.color = tierColors[Mathf.Clamp(game.GetPlayerTier(), 0, tierColors.Length - 1)];
	}
}
