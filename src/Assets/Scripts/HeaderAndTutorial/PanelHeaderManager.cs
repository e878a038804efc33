using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main menu's header: each of its buttons opens one panel of the menu; a panel opened from another one shows
/// the back button, which returns to that one, and so on back to the header's panel. Once the profile is loaded the first button's panel opens, or after a
/// battle the panel in forcePanelToLoad.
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
    private readonly Stack<GameObject> backTargets = new Stack<GameObject>();

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        if (PlayerProfile.IsLoaded)
        {
            ProfileLoaded();
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        if (currentPanel == null)
        {
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        }
    }

    // The menus read the profile as they open: the first panel opens once it is loaded.
    void ProfileLoaded()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        SetButtonSelected(forcePanelToLoad == PanelTypes.WARLOBBY ? "Button War Lobby" : buttons[0].button.name);
        forcePanelToLoad = PanelTypes.NONE;
    }

    public void SetButtonSelected(string buttonName)
    {
        while (backTargets.Count > 0)
        {
            OnBackButtonPressed();
        }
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
        if (from != null && from != panel)
        {
            from.SetActive(false);
            backTargets.Push(from);
        }
        panel.SetActive(true);
        currentPanel = panel;
        backButton.SetActive(backTargets.Count > 0);
    }

    // The panel that the back button returns to from the current one; none clears the way back.
    public void SetBackButtonTarget(GameObject target)
    {
        if (target == null)
        {
            backTargets.Clear();
        }
        else
        {
            if (backTargets.Count > 0)
            {
                backTargets.Pop();
            }
            backTargets.Push(target);
        }
        backButton.SetActive(backTargets.Count > 0);
    }

    public void OnBackButtonPressed()
    {
        if (backTargets.Count == 0)
        {
            return;
        }
        if (currentPanel != null)
        {
            currentPanel.SetActive(false);
        }
        currentPanel = backTargets.Pop();
        currentPanel.SetActive(true);
        backButton.SetActive(backTargets.Count > 0);
    }

    public void HeroButtonClicked(string heroName, bool showProfile, bool showInfo)
    {
        CurrentHero.id = heroName;
        SetCurrentPanel(panelProfileHero, currentPanel);
        MainMenuCamera.instance.LoadProfileHeroObj(heroName);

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
