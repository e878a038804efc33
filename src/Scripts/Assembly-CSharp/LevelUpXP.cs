/*
 * Shows the player level-up popup when enabled. It shows the old and new level, the arena unlocked
 * at that level, the next arena to unlock, the reward box icon and the XP bar values. Each
 * showPopup claims one level's reward locally and on the server. If xp_level_up_nlevels is still
 * nonzero afterwards, it waits for the panel to close and runs again.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Lanes;
using InGame.Utils;

public class LevelUpXP : MonoBehaviour
{
    public GameObject panel_level_up;
	public UILabel value_old;
	public UILabel value_new;
	public UISprite box_icon;

    public UILabel xp_points;//amount of XP points you have.
    public UILabel xp_points_max;//amount of XP points you nedd to have to level up.

    public GameObject newArenaPanel;
    public UITexture newArenaTexture;
    public UILabel newArenaName;

    public GameObject nextArenaPanel;
    public UITexture nextArenaTexture;
    public UILabel nextArenaName;
    public UILabel unlock_at;

    void OnEnable()
    {
        showPopup();
    }

    /// <summary>
    /// With xp_level_up_nlevels as the number of pending levels, the popup shows the earliest one.
    /// For example, actual level 7 with 3 pending shows 4 to 5 and checks arenas for level 5.
    /// </summary>
    void showPopup()
    {
        int actualLevel = Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser);
        int levelBeforeXP = actualLevel - PlayerProfile.Instance.data.xp_level_up_nlevels + 1;
        value_old.text = (actualLevel - PlayerProfile.Instance.data.xp_level_up_nlevels).ToString();
        value_new.text = levelBeforeXP.ToString();

        checkNewArenaUnlocked(levelBeforeXP);
        checkNextArenaToUnlock(levelBeforeXP);

		// The reward is looked up under the actual level's key. Only the first gacha sets the box
		// icon, and with no gachas the icon keeps its previous sprite.
		var r = Lanes.Content.xp[actualLevel.ToString()].reward;
		Lanes.Box box;
		if (r.gachas.Count > 0) {
			box = Lanes.Content.Boxes[r.gachas[0].type.ToString()];
			box_icon.spriteName = box.image;
		}

        setXPvalues();

		panel_level_up.SetActive(true);
		panel_level_up.GetComponent<GachaNotificationPanelLevelUp>().boxHUD.SetActive(true);

		// The reward is claimed in the local profile before the server claim and profile refresh
		// are sent.
		Model.Profile.ClaimLevelUpReward(PlayerProfile.Instance.data, Lanes.Content.Parser);
		Lanes.ClientSession.instance.Send("ProfileClaimLevelUpReward");
		Lanes.ClientSession.instance.Send("ProfileRequest");
		Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.PLAYER_LEVELUP, new Common.Parameters());
        TrackingClient.trackPlayerLevelUpXP();

        // Checked after the claim, so it sees the count left once this level's reward has been
        // claimed.
        if (PlayerProfile.Instance.data.xp_level_up_nlevels != 0)
            StartCoroutine(multipleLevelUp());
    }

    /// <summary>
    /// Checks once per frame until the level-up panel is closed, then shows the next pending level.
    /// </summary>
    IEnumerator multipleLevelUp()
    {
        while (panel_level_up.activeSelf)
            yield return null;
        showPopup();
    }

    /// <summary>
    /// Finds the first XP table entry, in the dictionary's enumeration order, whose threshold is
    /// above the player's points. This relies on entries running in ascending XP order. For
    /// example, entries 1:0, 2:100 and 3:250 with 120 points skip the first two and show 250 as the
    /// maximum.
    /// </summary>
    void setXPvalues()
    {
        //-----------XP Bar
        int current_points = PlayerProfile.Instance.data.pub.xp;
        if (xp_points != null)
            xp_points.text = current_points + "";

        var next_level = Lanes.Content.Parser.xp
            .ToList()
            .SkipWhile(p => p.Value.xp <= current_points)
            .Select(p => p.Key)
            .FirstOrDefault();

        // When every threshold is at or below the current points, the maximum label keeps its old
        // text.
        if (next_level == null)
            return;

        // int.Parse throws if a table key is not numeric.
        int next_lvl_nmbr = int.Parse(next_level);

        int next_lvl_xp = Lanes.Content.Parser.xp[next_lvl_nmbr.ToString()].xp;

        if (xp_points_max != null)
            xp_points_max.text = next_lvl_xp + "";
    }

    void checkNewArenaUnlocked(int level)
    {
        // Only an arena whose unlock level equals the given level counts, and the panel is hidden
        // when there is none.
        MetaContentParser.LevelData scenesUnlockedLevel = Content.Scenes.Values.Where(u => (u.unlock_by_level == level)).FirstOrDefault();

        newArenaPanel.SetActive(scenesUnlockedLevel != null);
        if (scenesUnlockedLevel != null)
        {
            newArenaTexture.mainTexture = (Texture)Resources.Load<Texture2D>("Arenas/" + scenesUnlockedLevel.image);
            newArenaName.text = InGame.Utils.LocUtils.Localize(scenesUnlockedLevel.name);

            TrackingClient.trackArenaUnlocked(scenesUnlockedLevel.id);
        }
    }

    /// <summary>
    /// Picks among the scenes that unlock above the given level, ordered by unlock_by_level through
    /// FirstInOrder, and hides the panel when none remain.
    /// </summary>
    void checkNextArenaToUnlock(int level)
    {
        MetaContentParser.LevelData nextArenaUnlockedLevel = Content.Scenes.Values.Where(u => (u.unlock_by_level > level)).FirstInOrder(u => u.unlock_by_level);

        nextArenaPanel.SetActive(nextArenaUnlockedLevel != null);
        if (nextArenaUnlockedLevel != null)
        {
            unlock_at.text = InGame.Utils.LocUtils.Localize("TID_UNLOCKED_AT_XP_LEVEL", nextArenaUnlockedLevel.unlock_by_level.ToString());
            nextArenaName.text = InGame.Utils.LocUtils.Localize(nextArenaUnlockedLevel.name);
            nextArenaTexture.mainTexture = (Texture)Resources.Load<Texture2D>("Arenas/" + nextArenaUnlockedLevel.image);
        }
    }
}
