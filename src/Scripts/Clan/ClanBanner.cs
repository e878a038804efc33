using UnityEngine;

/// <summary>
/// Shows a clan banner from its code "bg-frame-icon" (as ClanEditBanner composes it); "0-0-0" is no banner.
/// </summary>
public class ClanBanner : MonoBehaviour {

	public UISprite icon;
	public UISprite frame;
	public UISprite bg;

	public string Banner { get; private set; }

	public void init(string banner) {
		Banner = banner;
		bool hasBanner = !string.IsNullOrEmpty(banner) && banner != Model.Clans.NO_BANNER;
		string[] parts = hasBanner ? banner.Split('-') : new string[] { "0", "0", "0" };
		Show(bg, "bg_", parts[0], hasBanner);
		Show(frame, "frame_", parts[1], hasBanner);
		Show(icon, "icon_", parts[2], hasBanner);
	}

	private static void Show(UISprite sprite, string prefix, string part, bool visible) {
		if (sprite) {
			sprite.spriteName = prefix + part;
			sprite.gameObject.SetActive(visible);
		}
	}
}
