/*
 * Builds the main menu's navigation objects in code. BuildNavigation first creates the service
 * managers, the quality manager and the menu music. It then calls the builders of the tabbed menu,
 * the header, the stacked panels, the settings, the account popup and the exit popup, and last
 * builds the rate-the-app popup. BuildMenuTabs sets the static field menuTabs and BuildHeader sets
 * header; HeaderButton and TabPanel read them, so those two builders must run before anything adds
 * a header button or looks up a tab panel. Most objects are created through Inactive, given their
 * components and references, and only then activated.
 */
using System.Linq;
using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Tab names in menu order. Index i picks both the panel and the button of a tab, and
        /// TabPanel looks tabs up by these exact strings: "Ranking" is index 4.
        /// </summary>
        public static readonly string[] MenuTabs = { "Shop", "Heroes", "Battle", "Clans", "Ranking" };
        /// <summary>
        /// Horizontal spacing of the tab panels in the grid: panel i sits at x = i * 1024, so
        /// "Battle" (index 2) sits at 2048.
        /// </summary>
        const float MenuTabWidth = 1024f;

        /// <summary>
        /// Set by BuildHeader and read by HeaderButton and BuildXPBar; it is null until BuildHeader
        /// has run.
        /// </summary>
        static PanelHeaderManager header;
        /// <summary>
        /// Set by BuildMenuTabs and read by BuildHeader's War Lobby button, TabPanel and
        /// BuildCampaign, so the tabbed menu must be built before any of them.
        /// </summary>
        static MenuHorizontalManager menuTabs;

        /// <summary>
        /// The main menu's navigation: the tabs of the horizontal menu, the settings panel and its button, the
        /// account popup, the rate-the-app popup, the menu music and the sign-in and help-desk managers.
        /// </summary>
        static partial void BuildNavigation()
        {
            // These objects are created active and need no wiring, so Unity runs each component's
            // Awake as soon as it is added.
            new GameObject("SocialManager").AddComponent<SocialManager>();
            new GameObject("GameServicesManager").AddComponent<GameServicesManager>();
            new GameObject("HelpShiftManager").AddComponent<HelpShiftManager>();

            GameObject quality = Inactive("QualityManager", null);
            // ranges is set to an empty array before activation, so QualityManager wakes with a
            // non-null array that holds no ranges.
            quality.AddComponent<QualityManager>().ranges = new QualityManager.QualityRange[0];
            quality.SetActive(true);

            GameObject music = Inactive("MenuMusic", null);
            music.AddComponent<PlayAudioSource>().isMusic = true;
            music.SetActive(true);

            // The order matters. BuildHeader's War Lobby button needs menuTabs from BuildMenuTabs,
            // and every later header button needs header.
            BuildMenuTabs();
            BuildHeader();
            BuildDynamicPanels();
            BuildSettings();
            BuildAccount();
            BuildExitPopup();

            GameObject rate = Inactive("RateTheApp", null);
            RateTheApp rating = rate.AddComponent<RateTheApp>();
            rating.popupRateMe = Inactive("PopupRateMe", rate);
            // The three buttons reach RateTheApp's handlers through method names passed as
            // strings, so renaming a handler breaks its button.
            Button("ButtonRate", rating.popupRateMe, rating, "OnButtonRatePressed");
            Button("ButtonAskLater", rating.popupRateMe, rating, "OnButtonAskLaterPressed");
            Button("ButtonNever", rating.popupRateMe, rating, "OnButtonNeverPressed");
            rate.SetActive(true);
        }

        /// <summary>The tabbed menu, whose panels hold the menus; the header opens it once the profile is loaded.</summary>
        static void BuildMenuTabs()
        {
            GameObject menu = Inactive("MenuHorizontal", null);
            // menuTabs is assigned here so that HeaderButton and TabPanel can reach the tab
            // panels; the menu object itself is not activated in this method.
            MenuHorizontalManager manager = menuTabs = menu.AddComponent<MenuHorizontalManager>();
            GameObject scroll = Child("Scroll", menu);
            manager.scroll = scroll.AddComponent<UIScrollView>();
            manager.grid = Child("Grid", scroll);
            // UICenterOnChild on the grid lets the scroll settle on one of the panels laid out at
            // 1024-unit steps below.
            manager.grid.AddComponent<UICenterOnChild>();
            // Both arrays are sized from MenuTabs, so index i of each belongs to the same tab, and
            // adding a name to MenuTabs adds a panel and a button.
            manager.panels = new GameObject[MenuTabs.Length];
            manager.buttons = new UIButton[MenuTabs.Length];
            for (int i = 0; i < MenuTabs.Length; i++)
            {
                manager.panels[i] = Child("Panel" + MenuTabs[i], manager.grid);
                manager.panels[i].transform.localPosition = new Vector3(i * MenuTabWidth, 0f, 0f);
                // The tab buttons hang directly under the menu, outside the scrolled grid, and get
                // no click target here.
                manager.buttons[i] = Button("Button" + MenuTabs[i], menu, null, null);
            }
        }

        /// <summary>
        /// The main menu's header (PanelHeaderManager): its first button opens the tabbed menu, the others the menus that
        /// the scene builders add (HeaderButton); its back button, which answers the back key, returns to the panel that
        /// another one was opened from.
        /// It wakes once every menu is built.
        /// </summary>
        static void BuildHeader()
        {
            GameObject root = Inactive("PanelHeader", null);
            header = root.AddComponent<PanelHeaderManager>();
            header.backButton = Button("ButtonBack", root, header, "OnBackButtonPressed").gameObject;
            header.backButton.AddComponent<ButtonBackAndroid>();
            header.moreOptions = Inactive("MoreOptions", root).AddComponent<MoreOptions>();
            // The more-options button gets a ButtonController whose targetPanel is the MoreOptions
            // object created inactive just above.
            Button("ButtonMoreOptions", root, null, null).gameObject.AddComponent<ButtonController>().targetPanel = header.moreOptions.gameObject;
            // Added first, so it is element 0 of header.buttons; its panel is the whole tabbed
            // menu object, not a single tab panel.
            HeaderButton("Button War Lobby", menuTabs.gameObject);
        }

        /// <summary>A button of the header that opens panel, closing the header's other panels.</summary>
        static UIButton HeaderButton(string name, GameObject panel)
        {
            UIButton button = Button(name, header.gameObject, null, null);
            // The click calls SetButtonSelected with this button's name as its one argument, so
            // the same string names the object and is the value the header receives.
            EventDelegate select = new EventDelegate(header, "SetButtonSelected");
            select.parameters[0].value = name;
            button.onClick.Add(select);
            // Each call rebuilds header.buttons one element longer, so the array keeps the order
            // in which header buttons are added, each paired with the panel it opens.
            header.buttons = header.buttons.Concat(new[] { new PanelHeaderManager.HeaderButton { button = button.gameObject, panel = panel } }).ToArray();
            return button;
        }

        /// <summary>The panel of the tabbed menu that holds the menu of tab.</summary>
        static GameObject TabPanel(string tab)
        {
            // Array.IndexOf returns -1 for a name that is not in MenuTabs, and indexing with -1
            // throws. "Ranking" gives index 4, the last panel.
            return menuTabs.panels[System.Array.IndexOf(MenuTabs, tab)];
        }

        /// <summary>
        /// The panels that open over the menu in a stack (DynamicPanelsController): the action-in-progress notice and
        /// the no-gems panel, whose close button answers the back key.
        /// </summary>
        static void BuildDynamicPanels()
        {
            GameObject root = Inactive("DynamicPanels", null);
            DynamicPanelsController panels = root.AddComponent<DynamicPanelsController>();
            // MasterFolder is the parent of every stacked panel; BuildBattleLog and BuildCampaign
            // later add theirs under it.
            panels.MasterFolder = Child("MasterFolder", root);

            panels.panelActionInProgress = StackedPanel("PanelActionInProgress", panels.MasterFolder);
            ActionInProgress action = panels.panelActionInProgress.AddComponent<ActionInProgress>();
            action.label = NavLabel("Label", panels.panelActionInProgress, string.Empty);
            action.loadingIcon = Child("LoadingIcon", panels.panelActionInProgress);

            panels.panelNoGems = StackedPanel("PanelNoGems", panels.MasterFolder);
            SocialCloseButton(panels.panelNoGems);
            // Activated last so the controller can be found later: BuildBattleLog and
            // BuildCampaign locate it with FindObjectOfType, which skips inactive objects.
            root.SetActive(true);
        }

        /// <summary>A panel that DynamicPanelsController stacks: inactive until shown.</summary>
        static GameObject StackedPanel(string name, GameObject parent)
        {
            GameObject panel = Inactive(name, parent);
            // Each stacked panel gets its own UIPanel and a PanelChangeDepth and is returned still
            // inactive, for the caller to fill.
            panel.AddComponent<UIPanel>();
            panel.AddComponent<PanelChangeDepth>();
            return panel;
        }

        /// <summary>The settings panel, closed, and the button that opens it; its close button answers the back key.</summary>
        static void BuildSettings()
        {
            // The Settings root is active from the start; the panel and the open button are built
            // inactive under it.
            GameObject root = new GameObject("Settings");
            GameObject panel = Inactive("PanelSettings", root);
            PanelSettingsController settings = panel.AddComponent<PanelSettingsController>();
            settings.LabelVersion = NavLabel("LabelVersion", panel, string.Empty);
            settings.LabelUserId = NavLabel("LabelUserId", panel, string.Empty);
            settings.LabelCompany = NavLabel("LabelCompany", panel, string.Empty);
            settings.LabelLanguage = NavLabel("LabelLanguage", panel, string.Empty);
            settings.LabelFacebook = NavLabel("LabelFacebook", panel, string.Empty);
            settings.FacebookLogin = Button("ButtonFacebook", panel, settings, "OnButtonFacebookClick").gameObject;
            // The music and sound buttons also get a UIToggle, and the controller stores the
            // toggles rather than the GameObjects.
            settings.MusicButton = Button("ButtonMusic", panel, settings, "OnButtonMusicClick").gameObject.AddComponent<UIToggle>();
            settings.SoundButton = Button("ButtonSound", panel, settings, "OnButtonSoundClick").gameObject.AddComponent<UIToggle>();

            GameObject languages = Child("Languages", panel);
            languages.AddComponent<UIScrollView>();
            // languagesParent is the grid that receives one toggle per NavLanguage call, so a new
            // language needs only one more call with its code and display name.
            settings.languagesParent = Child("Grid", languages);
            settings.languagesParent.AddComponent<UIGrid>();
            NavLanguage("en", "English", settings.languagesParent);
            NavLanguage("es", "Español", settings.languagesParent);

            settings.qualityLevel = NavLabel("LabelQuality", panel, string.Empty);
            // The array length must match levels, because the loop writes index i of both. With
            // High and Good the selectors are named QualityHigh and QualityGood, from the enum
            // names.
            settings.qualityLevelSelection = new GameObject[2];
            QualityManager.QualityLevel[] levels = { QualityManager.QualityLevel.High, QualityManager.QualityLevel.Good };
            for (int i = 0; i < levels.Length; i++)
            {
                GameObject selector = Button("Quality" + levels[i], panel, null, null).gameObject;
                // Group 2 makes the quality toggles exclude each other without affecting the
                // language toggles, which use group 1.
                selector.AddComponent<UIToggle>().group = 2;
                selector.AddComponent<QualitySelector>().level = levels[i];
                settings.qualityLevelSelection[i] = selector;
            }

            // Only facebook is enabled and only the FAQ entry gets a button; the other entries
            // keep their default values.
            settings.facebook = new PanelSettingsController.ButtonData { enable = true };
            settings.youtube = new PanelSettingsController.ButtonData();
            settings.twitter = new PanelSettingsController.ButtonData();
            settings.faq = new PanelSettingsController.LinkButtonData { button = Button("ButtonFAQ", panel, settings, "OnButtonFAQClick") };
            settings.credits = new PanelSettingsController.LinkButtonData();
            settings.support = new PanelSettingsController.LinkButtonData();
            settings.privacy = new PanelSettingsController.LinkButtonData();

            UIButton close = Button("ButtonClose", panel, null, null);
            ButtonController closer = close.gameObject.AddComponent<ButtonController>();
            closer.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            // The close button's ButtonController targets the same panel the button sits on.
            closer.targetPanel = panel;
            close.gameObject.AddComponent<ButtonBackAndroid>();

            // The open button is built inactive, given its collider, UIButton and controller, and
            // only then activated.
            GameObject open = Inactive("ButtonSettings", root);
            NavButton(open);
            ButtonController opener = open.AddComponent<ButtonController>();
            opener.targetPanel = panel;
            open.SetActive(true);
        }

        /// <summary>
        /// The account popup, which hides itself until the server answers a link: the choice between this device's
        /// account and the one the sign-in is linked to, with both accounts' fields, and the confirmation.
        /// </summary>
        static void BuildAccount()
        {
            GameObject popup = Inactive("AccountManager", null);
            AccountManager account = popup.AddComponent<AccountManager>();
            // Three sibling panels share the popup: the account choice, an information panel, and
            // a confirmation panel whose header and message labels start empty.
            account.panelChooseAccount = Child("PanelChooseAccount", popup);
            // The current and linked accounts get the same four labels, each set under its own
            // named child.
            account.curAccount = AccountFields("CurrentAccount", account.panelChooseAccount);
            account.linkAccount = AccountFields("LinkedAccount", account.panelChooseAccount);
            Button("ButtonLinkedAccount", account.panelChooseAccount, account, "OnButtonLinkAccountConfirmationClick");
            Button("ButtonCurrentAccount", account.panelChooseAccount, account, "OnButtonLinkAccountCurrentClick");
            Button("ButtonCancel", account.panelChooseAccount, account, "OnButtonLinkAccountCancelClick");
            account.panelAccountInformation = Child("PanelAccountInformation", popup);
            Button("ButtonOk", account.panelAccountInformation, account, "OnButtonLinkAccountInformationClick");
            account.panelAccountConfirmation = Child("PanelAccountConfirmation", popup);
            account.labelAccountHeader = NavLabel("LabelHeader", account.panelAccountConfirmation, string.Empty);
            account.labelAccountMessage = NavLabel("LabelMessage", account.panelAccountConfirmation, string.Empty);
            // The information panel and the confirmation panel each have a child named ButtonOk.
            // Their parents tell them apart, and each calls a different AccountManager handler.
            Button("ButtonOk", account.panelAccountConfirmation, account, "OnPopupLinkAccountConfirmationClick");
            popup.SetActive(true);
        }

        /// <summary>
        /// Adds FillProfileFields to a new child, gives it empty name, rank, gems and timestamp
        /// labels, and returns the component so it can be stored as one of the two accounts.
        /// </summary>
        static FillProfileFields AccountFields(string name, GameObject parent)
        {
            FillProfileFields fields = Child(name, parent).AddComponent<FillProfileFields>();
            fields.labelName = NavLabel("LabelName", fields.gameObject, string.Empty);
            fields.labelRank = NavLabel("LabelRank", fields.gameObject, string.Empty);
            fields.labelGems = NavLabel("LabelGems", fields.gameObject, string.Empty);
            fields.labelTimestamp = NavLabel("LabelTimestamp", fields.gameObject, string.Empty);
            return fields;
        }

        /// <summary>
        /// The exit popup (PopUpExit), which the back key opens when no panel takes it: its content, closed, with
        /// the quit button and the stay button, which the back key presses while it shows.
        /// </summary>
        static void BuildExitPopup()
        {
            GameObject root = Inactive("PopUpExit", null);
            root.AddComponent<ButtonBackAndroid>().handOn = true;
            GameObject content = Inactive("Content", root);
            // Popup is added after the content exists so that its accept and cancel buttons can
            // sit inside it. The quit button's target is a PopUpExit added to the same root.
            Popup popup = root.AddComponent<Popup>();
            popup.accept = Button("ButtonQuit", content, root.AddComponent<PopUpExit>(), "OnButtonAcceptPressed");
            popup.cancel = Button("ButtonStay", content, null, null);
            ButtonController stay = popup.cancel.gameObject.AddComponent<ButtonController>();
            stay.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            // The stay button closes only the content, so the root and its ButtonBackAndroid with
            // handOn set remain active.
            stay.targetPanel = content;
            popup.cancel.gameObject.AddComponent<ButtonBackAndroid>();
            root.SetActive(true);
        }

        /// <summary>
        /// Builds one language toggle. Its UILabel shows the display name, group 1 makes it
        /// exclusive with the other languages, and LanguageSelector keeps the code, for example
        /// "es" for Español.
        /// </summary>
        static void NavLanguage(string code, string name, GameObject parent)
        {
            UIButton button = Button("Language_" + code, parent, null, null);
            button.gameObject.AddComponent<UILabel>().text = name;
            button.gameObject.AddComponent<UIToggle>().group = 1;
            button.gameObject.AddComponent<LanguageSelector>().languageCode = code;
        }

        /// <summary>
        /// Every caller in this file passes string.Empty, so these labels start blank.
        /// </summary>
        static UILabel NavLabel(string name, GameObject parent, string text)
        {
            UILabel label = Child(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// Adds a BoxCollider before the UIButton, since NGUI buttons receive touches through a
        /// collider. The settings open button is built this way instead of through Button.
        /// </summary>
        static UIButton NavButton(GameObject go)
        {
            go.AddComponent<BoxCollider>();
            return go.AddComponent<UIButton>();
        }
    }
}
