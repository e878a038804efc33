/*
 * Shows the upgrade object only while the stat is held down, and only if it has an upgrade that is
 * not yet ready. The arrow object can be toggled on its own and replays its animation whenever it
 * is shown.
 */
using UnityEngine;

public class StatController : MonoBehaviour {

	public GameObject upgrade;
	public GameObject arrows_upgrade;
	ShowStats.type _type;
	bool _hasUpgrade=false;
	bool _UpgradeIsReady;

	public ShowStats.type type { get { return _type; } set{_type = value; } }
	public bool hasUpgrade { get { return _hasUpgrade; } set{_hasUpgrade = value; } }
	public bool upgradeIsReady { get { return _UpgradeIsReady; } set{_UpgradeIsReady = value; } }
	
	void OnPress(bool isPressed)
	{
		if (!hasUpgrade) return;
		if (upgradeIsReady) return;
		upgrade.SetActive(isPressed);
	}
	public void showArrowsUpgrade(bool show)
	{
		arrows_upgrade.SetActive(show);
		if (show)
			arrows_upgrade.ResetAndPlay(5);
	}
}
