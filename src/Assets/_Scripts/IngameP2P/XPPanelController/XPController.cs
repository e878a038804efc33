using UnityEngine;

/// <summary>
/// The menu's keeper of the player's XP: the XP gained that the bars have not yet shown (delta_xp), and the
/// level-up popup, opened while the profile holds a level-up whose reward is not yet claimed.
/// </summary>
public class XPController : MonoBehaviour
{
    public static XPController Instance { get; private set; }

    public GameObject panelLevelUp;
    public int delta_xp;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool isNewXP()
    {
        return PlayerProfile.Instance.data.xp_level_up;
    }

    public void showPanel()
    {
        panelLevelUp.SetActive(true);
    }
}
