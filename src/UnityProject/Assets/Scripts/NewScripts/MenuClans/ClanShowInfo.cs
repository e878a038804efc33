using ServiceMessages;
using UnityEngine;

/// <summary>
/// The expanded information of a clan: banner, name, flag, description, visibility, members and score.
/// </summary>
public class ClanShowInfo : MonoBehaviour {

	public ClanBanner clan_banner;
	public UILabel clan_name;
	public CountryFlag clan_flag;
	public UILabel description;
	public UILabel visibility;
	public UILabel members;
	public UILabel clan_score;

	public void init(Clan clan) {
		clan_banner.init(clan.info.banner);
		clan_name.text = clan.info.name;
		clan_flag.init(clan.info.countryflag, true, CountryFlag.textPos.Side);
		description.text = clan.info.desc;
		visibility.text = InGame.Utils.LocUtils.Localize(Model.Clans.Visibility(clan.info.access));
		members.text = clan.members.Count + "/" + clan.info.maxCapacity;
		clan_score.text = Model.Clans.getClanScore(clan).ToString();
	}
}
