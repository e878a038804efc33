/*
 * Handles HERO_PROFILE_NAVIGATION requests while enabled. Every request first re-activates the
 * profile panel and its navigation container. "show" then broadcasts LOAD_HERO so the profile
 * manager rebuilds the hero view, and "info" swaps in the hero info panel for CurrentHero.id.
 */
using UnityEngine;

public class NavigationController : MonoBehaviour
{

    public GameObject panelHeroLocked;
    public GameObject panelProfileHero;
    public GameObject containerOptNavigations;
    public GameObject backButton;
    public GameObject panelHeroInfo;
    public GameObject panelHeroUnlocked;

    void OnEnable()
    {
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
    }

    void OnDisable()
    {
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, startNavigation);
    }

    private void startNavigation(Common.Parameters parameters)
    {
        panelProfileHero.SetActive(true);
        containerOptNavigations.SetActive(true);
        // Any other action value only re-activates the two panels.
        if (parameters.ParseString("action", string.Empty) == "show")
        {
            Messenger.Broadcast(MessengerEventsEnum.LOAD_HERO);
        }
        if (parameters.ParseString("action", string.Empty) == "info")
        {
            showInfo(CurrentHero.id);
        }
    }

    /// <summary>
    /// Hides the locked and profile panels before showing info. When the info panel is closed, it
    /// broadcasts "show" to return here.
    /// </summary>
    private void showInfo(string hero_name)
    {
        panelHeroLocked.SetActive(false);
        panelProfileHero.SetActive(false);
        panelHeroInfo.SetActive(true);
        panelHeroInfo.GetComponent<PanelInfo>().createPopup(hero_name);
        PlayTweens.ResetAndPlay(panelHeroInfo, 5);
    }
}
