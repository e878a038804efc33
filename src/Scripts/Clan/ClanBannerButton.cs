using UnityEngine;

/// <summary>
/// A clan banner that, when the clan is known, opens that clan's profile on a click.
/// </summary>
public class ClanBannerButton : MonoBehaviour {

	public enum Action {
		NONE,
		LOAD_CLAN,
	}

	public ClanBanner banner;

	private Action action;
	private string clanId;

	public void init(string bannerCode, Action action, string clanId) {
		this.action = action;
		this.clanId = clanId;
		if (banner)
			banner.init(bannerCode);
	}

	void OnClick() {
		if (action == Action.LOAD_CLAN)
			Messenger<string>.Broadcast(MessengerEventsEnum.LOAD_FRIENDS_CLAN, clanId);
	}
}
