using System;
using UnityEngine;

/// <summary>
/// The main menu's header: each of its buttons opens one panel of the menu; a panel opened from another one shows
/// the back button, which returns to that one. The menu loaded after a battle opens the panel in forcePanelToLoad.
/// </summary>
public class PanelHeaderManager : MonoBehaviour
{
    public enum PanelTypes
    {
        NONE,
        WARLOBBY
    }

    [Serializable]
    public class HeaderButton
    {
        public GameObject button;
        public GameObject panel;
    }

    public static PanelTypes forcePanelToLoad = PanelTypes.NONE;
    public static PanelHeaderManager instance;

    public HeaderButton[] buttons = new HeaderButton[0];
    public GameObject backButton;
    public GameObject panelProfileHero;
    public MoreOptions moreOptions;
    public bool bClickableUnit = true;

    private GameObject currentPanel;
    private GameObject backTarget;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (forcePanelToLoad == PanelTypes.WARLOBBY)
        {
            SetButtonSelected("Button War Lobby");
        }
        forcePanelToLoad = PanelTypes.NONE;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SetButtonSelected(string buttonName)
    {
        foreach (HeaderButton header in buttons)
        {
            bool selected = header.button.name == buttonName;
            header.panel.SetActive(selected);
            if (selected)
            {
                currentPanel = header.panel;
            }
        }
        SetBackButtonTarget(null);
    }

    public void SetCurrentPanel(GameObject panel, GameObject from)
    {
        if (from != null)
        {
            from.SetActive(false);
        }
        panel.SetActive(true);
        currentPanel = panel;
        SetBackButtonTarget(from);
    }

    public void SetBackButtonTarget(GameObject target)
    {
        backTarget = target;
        backButton.SetActive(target != null);
    }

    public void OnBackButtonPressed()
    {
        if (backTarget == null)
        {
            return;
        }
        if (currentPanel != null)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = backTarget;
        currentPanel.SetActive(true);
        SetBackButtonTarget(null);
    }

    public void HeroButtonClicked(string heroName, bool showProfile, bool showInfo)
    {
        CurrentHero.id = heroName;
        SetCurrentPanel(panelProfileHero, currentPanel);

        Common.Parameters parameters = new Common.Parameters();
        if (showProfile)
        {
            parameters.Add("action", "show");
        }
        else if (showInfo)
        {
            parameters.Add("action", "info");
        }
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
    }
}
