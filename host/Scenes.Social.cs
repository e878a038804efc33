using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        const string SocialPrefabs = "Social";

        /// <summary>
        /// The social menus' managers (the friends list, the player's clan, its chat and its inbox, each kept in step
        /// with the lobby), the friends menu, the player's own profile panel and the clan editor in the panel stack,
        /// all left closed.
        /// </summary>
        static partial void BuildSocialMenus()
        {
            new GameObject("FriendsManager").AddComponent<FriendsManager>();
            new GameObject("ClanManager").AddComponent<ClanManager>();
            new GameObject("ClanChatManager").AddComponent<ClanChatManager>();
            new GameObject("InboxManager").AddComponent<InboxManager>();
            Resources.RegisterPrefabs(SocialPrefabs, BuildSocialPrefab);
            GameObject social = new GameObject("Social");
            BuildUserProfile(social);
            BuildFriends(social);
            BuildClanEdit();
            BuildFriendProfile();
        }

        static void BuildUserProfile(GameObject social)
        {
            GameObject panel = SocialChild("PanelUserProfile", social);
            panel.SetActive(false);
            UserProfileController profile = panel.AddComponent<UserProfileController>();
            profile.rank = SocialChild("Rank", panel).AddComponent<RankVisual>();
            profile.rank.rank_sprite = SocialChild("RankSprite", profile.gameObject).AddComponent<UISprite>();
            profile.rank.rank_value = SocialChild("RankValue", profile.rank.gameObject).AddComponent<UILabel>();
            profile.rank.elo_value = SocialChild("EloValue", profile.rank.gameObject).AddComponent<UILabel>();
            profile.userIDLabel = SocialChild("UserId", panel).AddComponent<UILabel>();
            profile.editableUserNameLabel = SocialChild("UserName", panel).AddComponent<UILabel>();
            profile.editableUserNameLabel.gameObject.AddComponent<UIInput>();
            profile.editableUserNameLabel.gameObject.AddComponent<BoxCollider>();
            profile.activeIfEditable = new List<GameObject>();
            profile.inactiveIfEditable = new List<GameObject>();
            profile.copiers = new List<CopyValuesFromObj>();
            profile.PanelProfile = SocialChild("PanelProfile", panel);
            profile.PanelStats = SocialChild("PanelStats", panel);
        }

        /// <summary>The friends menu: the list with its pages of requests, friends and blocked players, and its gift buttons.</summary>
        static void BuildFriends(GameObject social)
        {
            GameObject root = SocialChild("Friends", social);
            root.SetActive(false);
            FriendsController friends = root.AddComponent<FriendsController>();
            friends.panelFriends = SocialChild("PanelFriends", root);
            friends.panelClan = SocialChild("PanelClan", root);
            friends.panelSearch = SocialChild("PanelSearch", root);
            friends.panelHelp = SocialChild("PanelHelp", root);
            friends.friendsBtn = SocialChild("ButtonFriends", root).AddComponent<UIToggle>();
            friends.searchBtn = SocialChild("ButtonSearch", root).AddComponent<UIToggle>();
            PanelFriendsManager list = friends.panelFriends.AddComponent<PanelFriendsManager>();
            list.table = SocialChild("Table", friends.panelFriends).AddComponent<UITable>();
            list.scrollView = list.table.gameObject.AddComponent<UIScrollView>();
            list.grid_request = SocialChild("GridRequests", list.table.gameObject);
            list.grid_friends = SocialChild("GridFriends", list.table.gameObject);
            list.grid_blocked = SocialChild("GridBlocked", list.table.gameObject);
            foreach (GameObject grid in new[] { list.grid_request, list.grid_friends, list.grid_blocked }) grid.AddComponent<UIGrid>();
            list.request_label = SocialChild("LabelRequests", list.table.gameObject);
            list.friends_label = SocialChild("LabelFriends", list.table.gameObject);
            list.blocked_label = SocialChild("LabelBlocked", list.table.gameObject);
            list.rowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/FriendSlot");
            list.slotLoadMore = Resources.Load<GameObject>(SocialPrefabs + "/SlotLoadMore");
            list.panelFriends = SocialChild("PanelList", friends.panelFriends);
            list.panelConfirmation = SocialChild("PanelConfirmation", friends.panelFriends);
            list.labelRequestAccepted = SocialChild("LabelRequestAccepted", list.panelConfirmation);
            list.labelFriendRemoved = SocialChild("LabelFriendRemoved", list.panelConfirmation);
            list.labelFriendBlocked = SocialChild("LabelFriendBlocked", list.panelConfirmation);
            list.labelFriendUnblocked = SocialChild("LabelFriendUnblocked", list.panelConfirmation);
            list.labelGiftSent = SocialChild("LabelGiftSent", list.panelConfirmation);
            list.buttonGiftRequest = SocialChild("ButtonGiftRequest", friends.panelFriends).AddComponent<UIButton>();
            list.iconGiftRequest = SocialChild("IconGiftRequest", friends.panelFriends).AddComponent<UISprite>();
            list.labelGiftRequest = SocialChild("LabelGiftRequest", friends.panelFriends).AddComponent<UILabel>();
            list.labelGiftTimer = SocialChild("LabelGiftTimer", friends.panelFriends).AddComponent<UILabel>();
            list.panelGiftsRequest = SocialChild("PanelGiftsRequest", friends.panelFriends);
            list.panelGiftsCollect = SocialChild("PanelGiftsCollect", friends.panelFriends);
            PanelGiftsReceived received = list.panelGiftsCollect.AddComponent<PanelGiftsReceived>();
            received.grid = SocialChild("Grid", list.panelGiftsCollect).AddComponent<UIGrid>();
            received.prefab = Resources.Load<GameObject>(SocialPrefabs + "/GiftReceived");
        }

        static void BuildSocialPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "FriendSlot":
                    prefab.AddComponent<UIDragScrollView>();
                    prefab.AddComponent<FriendSlot>();
                    break;
                case "GiftReceived":
                    prefab.AddComponent<GiftReceived>();
                    break;
                case "HeroSlot":
                    SocialChild("Avatar", prefab).AddComponent<UI2DSprite>();
                    break;
            }
        }

        /// <summary>The clan editor and the confirmation popup, opened by DynamicPanelsController.</summary>
        static void BuildClanEdit()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            panels.confirmationPopup = SocialStackedPanel("ConfirmationPopup", panels.MasterFolder);
            ConfirmationPopup popup = panels.confirmationPopup.AddComponent<ConfirmationPopup>();
            popup.title = SocialChild("Title", popup.gameObject).AddComponent<UILabel>();
            popup.text = SocialChild("Text", popup.gameObject).AddComponent<UILabel>();
            GameObject panel = SocialStackedPanel("PanelClanEdit", panels.MasterFolder);
            panels.panelClanEdit = panel;
            ClanEditInfo edit = panel.AddComponent<ClanEditInfo>();
            edit.containerEdit = SocialChild("ContainerEdit", panel);
            edit.containerBanners = SocialChild("ContainerBanners", panel);
            edit.containerBanners.AddComponent<ClanEditBanner>().containerEdit = edit.containerEdit;
            edit.containerFlags = SocialChild("ContainerFlags", panel);
            edit.clan_name = SocialChild("ClanName", edit.containerEdit).AddComponent<UILabel>();
            edit.clan_description = SocialChild("ClanDescription", edit.containerEdit);
            edit.clan_description.AddComponent<UILabel>();
            edit.clan_description.AddComponent<UIInput>();
            edit.create_cost = SocialChild("CreateCost", edit.containerEdit).AddComponent<UILabel>();
            edit.button_create = SocialChild("ButtonCreate", edit.containerEdit).AddComponent<UIButton>();
            edit.button_update = SocialChild("ButtonUpdate", edit.containerEdit).AddComponent<UIButton>();
            edit.clan_banner = SocialChild("ClanBanner", edit.containerEdit).AddComponent<ClanBanner>();
            GameObject flag = SocialChild("ClanFlag", edit.containerEdit);
            edit.clan_flag = flag.AddComponent<CountryFlag>();
            edit.clan_flag.flagIcon = SocialChild("Icon", flag).AddComponent<UISprite>();
            edit.clan_flag.countryName = SocialChild("Name", flag).AddComponent<UILabel>();
            edit.clan_flag.countryNameSide = SocialChild("NameSide", flag).AddComponent<UILabel>();
            edit.clan_flag.countryName_selected = SocialChild("NameSelected", flag).AddComponent<UILabel>();
            edit.clan_flag.countryNameSide_selected = SocialChild("NameSideSelected", flag).AddComponent<UILabel>();
            edit.clan_flag.selected = SocialChild("Selected", flag);
            edit.typeOfClan = new[] { SocialChild("Public", edit.containerEdit), SocialChild("Private", edit.containerEdit), SocialChild("Hidden", edit.containerEdit) };
        }

        /// <summary>
        /// Another player's profile, opened by DynamicPanelsController: their fields, unlocked heroes, friend buttons
        /// and their clan with the role buttons (invite, promote, demote, kick, accept a request or an invitation).
        /// </summary>
        static void BuildFriendProfile()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = SocialStackedPanel("PanelFriendProfile", panels.MasterFolder);
            panels.panelFriendProfile = panel;
            FriendProfileManager profile = panel.AddComponent<FriendProfileManager>();
            profile.buttons_grid = SocialChild("Buttons", panel).AddComponent<UIGrid>();
            profile.ButtonUnfriend = SocialChild("ButtonUnfriend", profile.buttons_grid.gameObject);
            profile.ButtonBlock = SocialChild("ButtonBlock", profile.buttons_grid.gameObject);
            profile.ButtonChallenge = SocialChild("ButtonChallenge", profile.buttons_grid.gameObject);
            profile.ButtonChallenge.AddComponent<UIButton>();
            profile.ButtonChallengeDisabled = SocialChild("ButtonChallengeDisabled", profile.buttons_grid.gameObject);
            profile.ButtonChallengeSent = SocialChild("ButtonChallengeSent", profile.buttons_grid.gameObject);
            profile.ButtonAddFriend = SocialChild("ButtonAddFriend", profile.buttons_grid.gameObject);
            profile.ButtonAddFriend.AddComponent<AddFriend>();
            profile.LabelChallenge = SocialChild("LabelChallenge", panel);
            profile.ConnectionObject = SocialChild("Connection", panel);
            profile.ImageOnline = SocialChild("ImageOnline", profile.ConnectionObject);
            profile.ImageOffline = SocialChild("ImageOffline", profile.ConnectionObject);
            profile.ImageBusy = SocialChild("ImageBusy", profile.ConnectionObject);
            profile.Tooltip = SocialChild("Tooltip", panel);
            profile.LabelOffline = SocialChild("LabelOffline", profile.Tooltip);
            profile.LabelBusy = SocialChild("LabelBusy", profile.Tooltip);
            profile.LabelNotificationSent = SocialChild("LabelNotificationSent", profile.Tooltip);
            panel.AddComponent<FillProfileFields>().labelName = SocialChild("Name", panel).AddComponent<UILabel>();
            ListUnlockedHeroes heroes = panel.AddComponent<ListUnlockedHeroes>();
            heroes.grid = SocialChild("Heroes", panel).AddComponent<UIGrid>();
            heroes.slot = Resources.Load<GameObject>(SocialPrefabs + "/HeroSlot");
            ClanInfoPlayerProfile clan = panel.AddComponent<ClanInfoPlayerProfile>();
            clan.grid = SocialChild("Clan", panel).AddComponent<UIGrid>();
            clan.clan_banner = SocialChild("ClanBanner", clan.grid.gameObject).AddComponent<ClanBannerButton>();
            clan.clan_name = SocialChild("ClanName", clan.grid.gameObject).AddComponent<UILabel>();
            clan.clan_role = SocialChild("ClanRole", clan.grid.gameObject).AddComponent<UILabel>();
            clan.gridButtons = SocialChild("ClanButtons", panel).AddComponent<UIGrid>();
            string[] roleButtons = { "ButtonInvite", "ButtonPromote", "ButtonDemote", "ButtonKick", "ButtonAcceptRequest", "ButtonAcceptInvitation" };
            clan.buttons = roleButtons.Select(b => SocialChild(b, clan.gridButtons.gameObject).AddComponent<UIButton>()).ToArray();
        }

        static GameObject SocialStackedPanel(string name, GameObject parent)
        {
            GameObject panel = SocialChild(name, parent);
            panel.SetActive(false);
            panel.AddComponent<UIPanel>();
            panel.AddComponent<PanelChangeDepth>();
            return panel;
        }

        static GameObject SocialChild(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }
    }
}
