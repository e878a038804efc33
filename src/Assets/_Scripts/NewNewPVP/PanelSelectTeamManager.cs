/*
 * Fills the team panel with the current army's hero icons and summed stats. It refreshes on enable
 * and on each TEAM_CHANGED broadcast. That listener lives from Awake to OnDestroy, so updates
 * arrive even while the panel is disabled.
 */
using ServiceMessages;
using UnityEngine;
using Lanes;

public class PanelSelectTeamManager : MonoBehaviour
{
    public WarLobbySlotController[] slots;
    public UILabel mana_value;
    public UILabel dps_value;
    public UILabel hp_value;

    /// <summary>
    /// Scales each hero's mana reload rate into the displayed number; for example, 0.004 times 500
    /// gives 2.
    /// </summary>
    private const float MANA_RELOAD_FACTOR = 500f;

    private void Awake()
    {
        Messenger.AddListener(MessengerEventsEnum.TEAM_CHANGED, InvokerChanged);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.TEAM_CHANGED, InvokerChanged);
    }

    private void OnEnable()
    {
        SetHeroImages();
        UpdateStats();
    }

    private void SetHeroImages()
    {
        int indexInTeam = 0;

        PlayerProfile play = PlayerProfile.Instance;

        Army army = play.data.armies[play.data.currentArmy];

        // Fills the slots in army order, so the army must not have more heroes than there are
        // slots, and slots beyond the hero count keep their old icons.
        foreach (string heroName in army.heroes)
        {
            Unit h = Model.Unit.FindUnit(heroName, play.data);
            var hero_tier = h.GetTier();
            var hero_level = h.level;
            slots[indexInTeam].SetHeroIconWarLobby(heroName, hero_tier, hero_level);
            indexInTeam++;
        }
    }

    private void InvokerChanged()
    {
        SetHeroImages();
        UpdateStats();
    }

    /// <summary>
    /// Obtener los stats
    /// </summary>
    private void UpdateStats()
    {
        int dps = 0;
        int hp = 0;
        float mana = 0f;

        PlayerProfile play = PlayerProfile.Instance;

        // Leaves all labels unchanged when there is no profile or no army.
        if (play == null || play.data == null || play.data.armies.Count < 1)
        {
            return;
        }

        Army army = play.data.armies[play.data.currentArmy];

        foreach (string heroName in army.heroes)
        {
            dps += Lanes.CoreContent.Units[heroName].stats.dps;
            hp += Lanes.CoreContent.Units[heroName].stats.hp;
            mana += Lanes.CoreContent.Units[heroName].stats.mana_reload_rate * MANA_RELOAD_FACTOR;
        }

        dps_value.text = dps.ToString();
        hp_value.text = hp.ToString();
        // Mana is summed as a float and truncated only at the end; for example, 2.6 plus 1.6 shows
        // 4.
        mana_value.text = ((int) mana).ToString();
    }
}
