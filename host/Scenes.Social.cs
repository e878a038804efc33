using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static Host.SceneObjects;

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
            GameObject panel = Child("PanelUserProfile", social);
            panel.SetActive(false);
            UserProfileController profile = panel.AddComponent<UserProfileController>();
            profile.rank = Child("Rank", panel).AddComponent<RankVisual>();
            profile.rank.rank_sprite = Child("RankSprite", profile.gameObject).AddComponent<UISprite>();
            profile.rank.rank_value = Child("RankValue", profile.rank.gameObject).AddComponent<UILabel>();
            profile.rank.elo_value = Child("EloValue", profile.rank.gameObject).AddComponent<UILabel>();
            profile.userIDLabel = Child("UserId", panel).AddComponent<UILabel>();
            profile.editableUserNameLabel = Child("UserName", panel).AddComponent<UILabel>();
            profile.editableUserNameLabel.gameObject.AddComponent<UIInput>();
            profile.editableUserNameLabel.gameObject.AddComponent<BoxCollider>();
            profile.activeIfEditable = new List<GameObject>();
            profile.inactiveIfEditable = new List<GameObject>();
            profile.copiers = new List<CopyValuesFromObj>();
            profile.PanelProfile = Child("PanelProfile", panel);
            profile.PanelStats = Child("PanelStats", panel);
        }

        /// <summary>The friends menu: the list with its pages of requests, friends and blocked players, and its gift buttons.</summary>
        static void BuildFriends(GameObject social)
        {
            GameObject root = Child("Friends", social);
            root.SetActive(false);
            FriendsController friends = root.AddComponent<FriendsController>();
            friends.panelFriends = Child("PanelFriends", root);
            friends.panelClan = Child("PanelClan", root);
            friends.panelSearch = Child("PanelSearch", root);
            friends.panelHelp = Child("PanelHelp", root);
            friends.friendsBtn = Child("ButtonFriends", root).AddComponent<UIToggle>();
            friends.searchBtn = Child("ButtonSearch", root).AddComponent<UIToggle>();
            PanelFriendsManager list = friends.panelFriends.AddComponent<PanelFriendsManager>();
            list.table = Child("Table", friends.panelFriends).AddComponent<UITable>();
            list.scrollView = list.table.gameObject.AddComponent<UIScrollView>();
            list.grid_request = Child("GridRequests", list.table.gameObject);
            list.grid_friends = Child("GridFriends", list.table.gameObject);
            list.grid_blocked = Child("GridBlocked", list.table.gameObject);
            foreach (GameObject grid in new[] { list.grid_request, list.grid_friends, list.grid_blocked }) grid.AddComponent<UIGrid>();
            list.request_label = Child("LabelRequests", list.table.gameObject);
            list.friends_label = Child("LabelFriends", list.table.gameObject);
            list.blocked_label = Child("LabelBlocked", list.table.gameObject);
            list.rowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/FriendSlot");
            list.slotLoadMore = Resources.Load<GameObject>(SocialPrefabs + "/SlotLoadMore");
            list.panelFriends = Child("PanelList", friends.panelFriends);
            list.panelConfirmation = Child("PanelConfirmation", friends.panelFriends);
            list.labelRequestAccepted = Child("LabelRequestAccepted", list.panelConfirmation);
            list.labelFriendRemoved = Child("LabelFriendRemoved", list.panelConfirmation);
            list.labelFriendBlocked = Child("LabelFriendBlocked", list.panelConfirmation);
            list.labelFriendUnblocked = Child("LabelFriendUnblocked", list.panelConfirmation);
            list.labelGiftSent = Child("LabelGiftSent", list.panelConfirmation);
            list.buttonGiftRequest = Child("ButtonGiftRequest", friends.panelFriends).AddComponent<UIButton>();
            list.iconGiftRequest = Child("IconGiftRequest", friends.panelFriends).AddComponent<UISprite>();
            list.labelGiftRequest = Child("LabelGiftRequest", friends.panelFriends).AddComponent<UILabel>();
            list.labelGiftTimer = Child("LabelGiftTimer", friends.panelFriends).AddComponent<UILabel>();
            list.panelGiftsRequest = Child("PanelGiftsRequest", friends.panelFriends);
            list.panelGiftsCollect = Child("PanelGiftsCollect", friends.panelFriends);
            PanelGiftsReceived received = list.panelGiftsCollect.AddComponent<PanelGiftsReceived>();
            received.grid = Child("Grid", list.panelGiftsCollect).AddComponent<UIGrid>();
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
                    Child("Avatar", prefab).AddComponent<UI2DSprite>();
                    break;
            }
        }

        /// <summary>The clan editor and the confirmation popup, opened by DynamicPanelsController.</summary>
        static void BuildClanEdit()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            panels.confirmationPopup = StackedPanel("ConfirmationPopup", panels.MasterFolder);
            ConfirmationPopup popup = panels.confirmationPopup.AddComponent<ConfirmationPopup>();
            popup.title = Child("Title", popup.gameObject).AddComponent<UILabel>();
            popup.text = Child("Text", popup.gameObject).AddComponent<UILabel>();
            GameObject panel = StackedPanel("PanelClanEdit", panels.MasterFolder);
            panels.panelClanEdit = panel;
            ClanEditInfo edit = panel.AddComponent<ClanEditInfo>();
            edit.containerEdit = Child("ContainerEdit", panel);
            edit.containerBanners = Child("ContainerBanners", panel);
            edit.containerBanners.AddComponent<ClanEditBanner>().containerEdit = edit.containerEdit;
            edit.containerFlags = Child("ContainerFlags", panel);
            edit.clan_name = Child("ClanName", edit.containerEdit).AddComponent<UILabel>();
            edit.clan_description = Child("ClanDescription", edit.containerEdit);
            edit.clan_description.AddComponent<UILabel>();
            edit.clan_description.AddComponent<UIInput>();
            edit.create_cost = Child("CreateCost", edit.containerEdit).AddComponent<UILabel>();
            edit.button_create = Child("ButtonCreate", edit.containerEdit).AddComponent<UIButton>();
            edit.button_update = Child("ButtonUpdate", edit.containerEdit).AddComponent<UIButton>();
            edit.clan_banner = Child("ClanBanner", edit.containerEdit).AddComponent<ClanBanner>();
            GameObject flag = Child("ClanFlag", edit.containerEdit);
            edit.clan_flag = flag.AddComponent<CountryFlag>();
            edit.clan_flag.flagIcon = Child("Icon", flag).AddComponent<UISprite>();
            edit.clan_flag.countryName = Child("Name", flag).AddComponent<UILabel>();
            edit.clan_flag.countryNameSide = Child("NameSide", flag).AddComponent<UILabel>();
            edit.clan_flag.countryName_selected = Child("NameSelected", flag).AddComponent<UILabel>();
            edit.clan_flag.countryNameSide_selected = Child("NameSideSelected", flag).AddComponent<UILabel>();
            edit.clan_flag.selected = Child("Selected", flag);
            edit.typeOfClan = new[] { Child("Public", edit.containerEdit), Child("Private", edit.containerEdit), Child("Hidden", edit.containerEdit) };
        }

        /// <summary>
        /// Another player's profile, opened by DynamicPanelsController: their fields, unlocked heroes, friend buttons
        /// and their clan with the role buttons (invite, promote, demote, kick, accept a request or an invitation).
        /// </summary>
        static void BuildFriendProfile()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = StackedPanel("PanelFriendProfile", panels.MasterFolder);
            panels.panelFriendProfile = panel;
            FriendProfileManager profile = panel.AddComponent<FriendProfileManager>();
            profile.buttons_grid = Child("Buttons", panel).AddComponent<UIGrid>();
            profile.ButtonUnfriend = Child("ButtonUnfriend", profile.buttons_grid.gameObject);
            profile.ButtonBlock = Child("ButtonBlock", profile.buttons_grid.gameObject);
            profile.ButtonChallenge = Button("ButtonChallenge", profile.buttons_grid.gameObject, profile, "OnButtonChallengeClick").gameObject;
            profile.ButtonChallengeDisabled = Child("ButtonChallengeDisabled", profile.buttons_grid.gameObject);
            profile.ButtonChallengeSent = Child("ButtonChallengeSent", profile.buttons_grid.gameObject);
            profile.ButtonAddFriend = Child("ButtonAddFriend", profile.buttons_grid.gameObject);
            profile.ButtonAddFriend.AddComponent<AddFriend>();
            profile.LabelChallenge = Child("LabelChallenge", panel);
            profile.ConnectionObject = Child("Connection", panel);
            profile.ImageOnline = Child("ImageOnline", profile.ConnectionObject);
            profile.ImageOffline = Child("ImageOffline", profile.ConnectionObject);
            profile.ImageBusy = Child("ImageBusy", profile.ConnectionObject);
            profile.Tooltip = Child("Tooltip", panel);
            profile.LabelOffline = Child("LabelOffline", profile.Tooltip);
            profile.LabelBusy = Child("LabelBusy", profile.Tooltip);
            profile.LabelNotificationSent = Child("LabelNotificationSent", profile.Tooltip);
            panel.AddComponent<FillProfileFields>().labelName = Child("Name", panel).AddComponent<UILabel>();
            ListUnlockedHeroes heroes = panel.AddComponent<ListUnlockedHeroes>();
            heroes.grid = Child("Heroes", panel).AddComponent<UIGrid>();
            heroes.slot = Resources.Load<GameObject>(SocialPrefabs + "/HeroSlot");
            ClanInfoPlayerProfile clan = panel.AddComponent<ClanInfoPlayerProfile>();
            clan.grid = Child("Clan", panel).AddComponent<UIGrid>();
            clan.clan_banner = Child("ClanBanner", clan.grid.gameObject).AddComponent<ClanBannerButton>();
            clan.clan_name = Child("ClanName", clan.grid.gameObject).AddComponent<UILabel>();
            clan.clan_role = Child("ClanRole", clan.grid.gameObject).AddComponent<UILabel>();
            clan.gridButtons = Child("ClanButtons", panel).AddComponent<UIGrid>();
            string[] roleButtons = { "ButtonInvite", "ButtonPromote", "ButtonDemote", "ButtonKick", "ButtonAcceptRequest", "ButtonAcceptInvitation" };
            clan.buttons = roleButtons.Select(b => Child(b, clan.gridButtons.gameObject).AddComponent<UIButton>()).ToArray();
        }
    }
}
