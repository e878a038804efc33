/*
 * Fills optional name, banner, banner-button and role widgets from a player's clan, or blanks them
 * all when the clan is null. Each widget is checked before use, so a prefab may wire any subset of
 * them.
 */
using Model;
using ServiceMessages;
using UnityEngine;

public class PlayerClanDisplayer : MonoBehaviour
{
	public UILabel clanName;
    public UILabel clanRole;
    public ClanBanner clanBanner;
    public ClanBannerButton clanBannerButton;

    /// <summary>
    /// Turns credentials into a role key with Clans.Role and localizes it; static so other code can
    /// reuse it without an instance.
    /// </summary>
    public static string GetLocalizedRole(Clans.Credentials credentials)
    {
        return InGame.Utils.LocUtils.Localize(Clans.Role(credentials));
    }

    public void Display(PlayerClan clan)
    {
        if (clan != null)
        {
			if (clanName)
            {
                clanName.text = clan.name;
            }
			if (clanBanner)
			{
				clanBanner.init(clan.banner);
			}
			if (clanBannerButton)
			{
				clanBannerButton.init(clan.banner, ClanBannerButton.Action.LOAD_CLAN, clan.id);
			}
            if (clanRole)
            {
                clanRole.text = GetLocalizedRole(clan.credentials);
            }
        }
        else
        {
            Clear();
        }
    }

    public void Clear()
    {
		if (clanName)
        {
            clanName.text = string.Empty;
        }
		if (clanBanner)
		{
			// Resets the banner to a fixed placeholder banner string, and the button to that same
			// string with no action and an empty clan id.
			clanBanner.init("0-0-0");
		}
		if (clanBannerButton)
		{
			clanBannerButton.init("0-0-0", ClanBannerButton.Action.NONE, string.Empty);
		}
        if (clanRole)
        {
            clanRole.text = string.Empty;
        }
    }

}
