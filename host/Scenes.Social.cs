/*
 * Builds the game's social menus in code while the host scene is set up. BuildSocialMenus first
 * creates the four manager objects and registers BuildSocialPrefab as the builder for prefabs
 * under the Social folder, then calls each menu builder in turn. Each builder adds a controller
 * component to a panel and fills that controller's fields with children got through the
 * SceneObjects helpers (Child, Widget, Button, Inactive). The Social* helpers build parts that
 * recur, such as avatars, ranks, flags, banners, clan headers, tab toggles and close buttons, and
 * BuildSocialPrefab reuses them for row prefabs. The clan panels, the clan editor and the friend
 * profile are stacked under the scene's DynamicPanelsController, which must exist before those
 * builders run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Folder name shared by the prefab registration and every Resources.Load path below. For
        /// example, SocialPrefabs + "/FriendSlot" gives "Social/FriendSlot", and FriendSlot is also
        /// a case label in BuildSocialPrefab.
        /// </summary>
        const string SocialPrefabs = "Social";
        /// <summary>
        /// UIToggle group for the friends menu's two tab buttons. Toggles that share a non-zero
        /// group act as radio buttons, so turning one on turns the other off.
        /// </summary>
        const int FriendsTabs = 3;
        /// <summary>
        /// Group for the clan chat's Chat and Inbox tabs. It differs from FriendsTabs, so switching
        /// a clan chat tab never turns off a friends tab, and the reverse holds too.
        /// </summary>
        const int ClanChatTabs = 4;

        /// <summary>
        /// The social menus' managers (the friends list, the player's clan, its chat and its inbox, each kept in step
        /// with the lobby); the header's buttons that open the player's own profile and the friends menu; the clan menu
        /// in the Clans tab; and the clan panels, the clan editor and another player's profile in the panel stack.
        /// </summary>
        static partial void BuildSocialMenus()
        {
            // The four managers sit on bare root objects created before any menu. None of the
            // builders below keeps a reference to them.
            new GameObject("FriendsManager").AddComponent<FriendsManager>();
            new GameObject("ClanManager").AddComponent<ClanManager>();
            new GameObject("ClanChatManager").AddComponent<ClanChatManager>();
            new GameObject("InboxManager").AddComponent<InboxManager>();
            // Registered before the builders below, each of which loads prefabs from this same
            // folder, so the callback is in place by the time they load them.
            Resources.RegisterPrefabs(SocialPrefabs, BuildSocialPrefab);
            GameObject social = new GameObject("Social");
            // The profile is built before the header button because that button needs both the
            // panel's object and its controller.
            UserProfileController profile = BuildUserProfile(social);
            // Besides the panel passed to HeaderButton, a click also calls OnShowProfile on the
            // profile controller.
            HeaderButton("Button Profile", profile.gameObject).onClick.Add(new EventDelegate(profile, "OnShowProfile"));
            // The friends button gets no extra handler; BuildFriends returns the menu's root
            // object for it.
            HeaderButton("Button Friends", BuildFriends(social));
            // The remaining builders attach to parents that already exist: BuildClans to the Clans
            // tab, and the other three to the DynamicPanelsController's MasterFolder.
            BuildClans();
            BuildClanPanels();
            BuildClanEdit();
            BuildFriendProfile();
        }

        /// <summary>
        /// The player's own profile: rank, friend code, the name field (submitted when typed), the avatar and its
        /// selectors, and the country with its flags.
        /// </summary>
        static UserProfileController BuildUserProfile(GameObject social)
        {
            GameObject panel = Child("PanelUserProfile", social);
            // The panel is switched off before any component is added. Unity then defers the
            // controllers' Awake and OnEnable until the panel is first shown, and by then every
            // field set below is filled.
            panel.SetActive(false);
            UserProfileController profile = panel.AddComponent<UserProfileController>();
            profile.rank = SocialRank(panel);
            profile.userIDLabel = Child("UserId", panel).AddComponent<UILabel>();
            profile.editableUserNameLabel = Child("UserName", panel).AddComponent<UILabel>();
            // The name label doubles as the field's text. UIInput writes into it, submitting with
            // Enter calls SetPlayerName, and the BoxCollider lets NGUI's events hit the label so
            // it can take focus.
            UIInput name = profile.editableUserNameLabel.gameObject.AddComponent<UIInput>();
            name.label = profile.editableUserNameLabel;
            name.onSubmit.Add(new EventDelegate(profile, "SetPlayerName"));
            profile.editableUserNameLabel.gameObject.AddComponent<BoxCollider>();
            // The three lists start empty here; nothing in this builder adds to them.
            profile.activeIfEditable = new List<GameObject>();
            profile.inactiveIfEditable = new List<GameObject>();
            profile.copiers = new List<CopyValuesFromObj>();
            profile.PanelProfile = Child("PanelProfile", panel);
            profile.PanelStats = Child("PanelStats", panel);
            profile.avatar = SocialAvatar("Avatar", profile.PanelProfile);
            profile.country = Child("Country", profile.PanelProfile).AddComponent<PlayerCountryDisplay>();
            profile.country.flag = Widget<UISprite>("Flag", profile.country.gameObject);
            profile.country.countryName = Widget<UILabel>("Name", profile.country.gameObject);

            // SetSelectedAvatar holds its own avatar preview and a button that calls its Activate.
            // The avatar grid below is given this same instance.
            profile.setSelectedAvatar = Child("SelectedAvatar", profile.PanelProfile).AddComponent<SetSelectedAvatar>();
            profile.setSelectedAvatar.avatar = SocialAvatar("Avatar", profile.setSelectedAvatar.gameObject);
            Button("ButtonSelectAvatar", profile.setSelectedAvatar.gameObject, profile.setSelectedAvatar, "Activate");
            // SocialScroll returns the grid, not the scroll view. FillAvatarSelectors therefore
            // lands on the grid, and the scroll view is read back from the grid's parent, where
            // SocialScroll added it.
            FillAvatarSelectors avatars = SocialScroll("Avatars", profile.PanelProfile).AddComponent<FillAvatarSelectors>();
            avatars.scrollView = avatars.transform.parent.GetComponent<UIScrollView>();
            // At most four avatars per line. For example, twelve selectors lay out as three lines
            // of four, and ten as lines of four, four and two.
            avatars.GetComponent<UIGrid>().maxPerLine = 4;
            avatars.setSelectedAvatar = profile.setSelectedAvatar;
            // Each selector is made from the AvatarSelector prefab, which BuildSocialPrefab gives
            // a SelectAvatar whose click calls Activate.
            avatars.avatarButtonPrefab = Resources.Load<GameObject>(SocialPrefabs + "/AvatarSelector");

            // Laid out like the avatars, except that the flag grid keeps the grid's default
            // maxPerLine and is given the profile controller itself instead of a selector.
            FillFlags flags = SocialScroll("Flags", profile.PanelProfile).AddComponent<FillFlags>();
            flags.scrollView = flags.transform.parent.GetComponent<UIScrollView>();
            flags.userProfileController = profile;
            flags.flagButtonPrefab = Resources.Load<GameObject>(SocialPrefabs + "/FlagSelector");
            return profile;
        }

        /// <summary>
        /// The friends menu: the list with its pages of requests, friends and blocked players, its gift request and
        /// received gifts, the search by friend code, and the help that the list and the search show (FriendsContainerHelp).
        /// </summary>
        static GameObject BuildFriends(GameObject social)
        {
            GameObject root = Child("Friends", social);
            // Switched off while it is wired, like the profile panel, so its controllers wake with
            // their fields already set.
            root.SetActive(false);
            FriendsController friends = root.AddComponent<FriendsController>();
            friends.panelFriends = Child("PanelFriends", root);
            friends.panelClan = Child("PanelClan", root);
            // The search page alone comes from Inactive rather than Child. Its tab toggle later
            // sets its active state to the toggle's value.
            friends.panelSearch = Inactive("PanelSearch", root);
            friends.panelHelp = Child("PanelHelp", root);
            FriendsContainerHelp help = friends.panelHelp.AddComponent<FriendsContainerHelp>();
            // Title and description hang under the help's Container, which comes from Inactive,
            // while the help component itself sits on PanelHelp.
            help.container = Inactive("Container", friends.panelHelp);
            help.title = Widget<UILabel>("Title", help.container);
            help.desc = Widget<UILabel>("Description", help.container);
            // Both toggles share FriendsTabs, so turning one on turns the other off. Each toggle's
            // change then shows or hides its own page.
            friends.friendsBtn = SocialTabButton("ButtonFriends", root, friends.panelFriends, FriendsTabs);
            friends.searchBtn = SocialTabButton("ButtonSearch", root, friends.panelSearch, FriendsTabs);
            PanelFriendsManager list = friends.panelFriends.AddComponent<PanelFriendsManager>();
            list.panelFriends = Child("PanelList", friends.panelFriends);
            // The table and its scroll view share one object. Under it sit separate grids for
            // requests, friends and blocked players, each with its own heading label.
            list.table = Child("Table", list.panelFriends).AddComponent<UITable>();
            list.scrollView = list.table.gameObject.AddComponent<UIScrollView>();
            list.grid_request = Child("GridRequests", list.table.gameObject);
            list.grid_friends = Child("GridFriends", list.table.gameObject);
            list.grid_blocked = Child("GridBlocked", list.table.gameObject);
            foreach (GameObject grid in new[] { list.grid_request, list.grid_friends, list.grid_blocked }) grid.AddComponent<UIGrid>();
            list.request_label = Child("LabelRequests", list.table.gameObject);
            list.friends_label = Child("LabelFriends", list.table.gameObject);
            list.blocked_label = Child("LabelBlocked", list.table.gameObject);
            // rowPrefab is the FriendSlot row and slotLoadMore the SlotLoadMore row. The search
            // page reuses this same rowPrefab at the end of this method.
            list.rowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/FriendSlot");
            list.slotLoadMore = Resources.Load<GameObject>(SocialPrefabs + "/SlotLoadMore");
            // The confirmation panel holds one label per outcome: request accepted, friend
            // removed, blocked, unblocked and gift sent.
            list.panelConfirmation = Child("PanelConfirmation", friends.panelFriends);
            list.labelRequestAccepted = Child("LabelRequestAccepted", list.panelConfirmation);
            list.labelFriendRemoved = Child("LabelFriendRemoved", list.panelConfirmation);
            list.labelFriendBlocked = Child("LabelFriendBlocked", list.panelConfirmation);
            list.labelFriendUnblocked = Child("LabelFriendUnblocked", list.panelConfirmation);
            list.labelGiftSent = Child("LabelGiftSent", list.panelConfirmation);
            // The gift request button calls OnGiftRequestClick on the list manager. Its icon,
            // label and timer sit beside it under PanelFriends.
            list.buttonGiftRequest = Button("ButtonGiftRequest", friends.panelFriends, list, "OnGiftRequestClick");
            list.iconGiftRequest = Child("IconGiftRequest", friends.panelFriends).AddComponent<UISprite>();
            list.labelGiftRequest = Child("LabelGiftRequest", friends.panelFriends).AddComponent<UILabel>();
            list.labelGiftTimer = Child("LabelGiftTimer", friends.panelFriends).AddComponent<UILabel>();
            // Both gift panels come from Inactive, and each gets its own grid and card prefab:
            // GiftTokenCard rows for requesting gifts, GiftReceived rows for collecting them.
            list.panelGiftsRequest = Inactive("PanelGiftsRequest", friends.panelFriends);
            PanelGiftsRequest request = list.panelGiftsRequest.AddComponent<PanelGiftsRequest>();
            request.grid = Widget<UIGrid>("Grid", list.panelGiftsRequest);
            request.prefab = Resources.Load<GameObject>(SocialPrefabs + "/GiftTokenCard");
            list.panelGiftsCollect = Inactive("PanelGiftsCollect", friends.panelFriends);
            PanelGiftsReceived received = list.panelGiftsCollect.AddComponent<PanelGiftsReceived>();
            received.grid = Child("Grid", list.panelGiftsCollect).AddComponent<UIGrid>();
            received.prefab = Resources.Load<GameObject>(SocialPrefabs + "/GiftReceived");

            PanelSearchFriendsManager search = friends.panelSearch.AddComponent<PanelSearchFriendsManager>();
            UIInput code = Widget<UIInput>("InputFriendCode", friends.panelSearch);
            // One label serves two owners. The chained assignment makes it both the input's
            // display label and the search manager's labelFriendCode.
            code.label = search.labelFriendCode = Widget<UILabel>("Label", code.gameObject);
            // Every edit of the code calls OnInputSearchChange. Submitting with Enter and tapping
            // ButtonSearchCode both call OnButtonSearchClick, so the two paths start the same
            // search.
            code.onChange.Add(new EventDelegate(search, "OnInputSearchChange"));
            code.onSubmit.Add(new EventDelegate(search, "OnButtonSearchClick"));
            search.buttonUsernameSearch = Button("ButtonSearchCode", friends.panelSearch, search, "OnButtonSearchClick");
            search.panelSearching = Child("PanelSearching", friends.panelSearch);
            search.panelInvite = Child("PanelInvite", friends.panelSearch);
            search.panelResults = Child("PanelResults", friends.panelSearch);
            // The results grid is looked up under the scroll view's object, and only its
            // GameObject is kept.
            search.scrollView = Widget<UIScrollView>("Scroll", search.panelResults);
            search.grid = Widget<UIGrid>("Grid", search.scrollView.gameObject).gameObject;
            search.rowPrefab = list.rowPrefab;
            // The search page gets its own close button, which also answers the back key, and
            // stores it as backButton.
            search.backButton = SocialCloseButton(friends.panelSearch);
            return root;
        }

        /// <summary>A button of a menu's tab bar: a toggle of the bar's group that shows panel while it is on.</summary>
        static UIToggle SocialTabButton(string name, GameObject parent, GameObject panel, int group)
        {
            // Button is given no target or method; the toggle added here handles the click itself.
            UIToggle toggle = Button(name, parent, null, null).gameObject.AddComponent<UIToggle>();
            toggle.group = group;
            // The lambda reads toggle.value when the event fires, by which time the variable is
            // set, so the panel follows every change: on shows it, off hides it. Because it
            // captures panel, each button drives only its own page.
            toggle.onChange.Add(new EventDelegate(() => panel.SetActive(toggle.value)));
            return toggle;
        }

        /// <summary>The close button of a panel, which also answers the back key.</summary>
        static GameObject SocialCloseButton(GameObject panel)
        {
            // The ButtonController is a CLOSE_BUTTON whose targetPanel is the same panel the
            // button was placed under, so the button closes its own parent.
            GameObject close = Button("ButtonClose", panel, null, null).gameObject;
            ButtonController closer = close.AddComponent<ButtonController>();
            closer.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            closer.targetPanel = panel;
            close.AddComponent<ButtonBackAndroid>();
            return close;
        }

        /// <summary>A grid in its scroll view.</summary>
        static GameObject SocialScroll(string name, GameObject parent)
        {
            // The scroll view goes on the named object and the grid under it. The grid is
            // returned, so a caller that needs the scroll view reads it from the grid's parent.
            GameObject scroll = Child(name, parent);
            scroll.AddComponent<UIScrollView>();
            return Widget<UIGrid>("Grid", scroll).gameObject;
        }

        static PlayerAvatarDisplay SocialAvatar(string name, GameObject parent)
        {
            // Used for the profile's own avatar and for the preview inside SetSelectedAvatar; both
            // a UI2DSprite and a UITexture child are wired in.
            PlayerAvatarDisplay avatar = Child(name, parent).AddComponent<PlayerAvatarDisplay>();
            avatar.sprite = Widget<UI2DSprite>("Sprite", avatar.gameObject);
            avatar.texture = Widget<UITexture>("Texture", avatar.gameObject);
            return avatar;
        }

        static RankVisual SocialRank(GameObject parent)
        {
            // Used for the player's profile and for each SlotClanMember row; the sprite and both
            // value labels are children of one Rank object.
            RankVisual rank = Child("Rank", parent).AddComponent<RankVisual>();
            rank.rank_sprite = Widget<UISprite>("RankSprite", rank.gameObject);
            rank.rank_value = Widget<UILabel>("RankValue", rank.gameObject);
            rank.elo_value = Widget<UILabel>("EloValue", rank.gameObject);
            return rank;
        }

        /// <summary>A country flag with its name below and beside it, plain and selected.</summary>
        static CountryFlag SocialFlag(string name, GameObject parent)
        {
            // Reused by the clan header, the SlotClan row, the clan information panel and the clan
            // editor, so all four show a country the same way.
            CountryFlag flag = Child(name, parent).AddComponent<CountryFlag>();
            flag.flagIcon = Widget<UISprite>("Icon", flag.gameObject);
            flag.countryName = Widget<UILabel>("Name", flag.gameObject);
            flag.countryNameSide = Widget<UILabel>("NameSide", flag.gameObject);
            flag.countryName_selected = Widget<UILabel>("NameSelected", flag.gameObject);
            flag.countryNameSide_selected = Widget<UILabel>("NameSideSelected", flag.gameObject);
            flag.selected = Child("Selected", flag.gameObject);
            return flag;
        }

        static ClanBanner SocialBanner(string name, GameObject parent)
        {
            // Three layered sprites under one object, reused in the clan header, the SlotClan row,
            // the clan information panel and the clan editor.
            ClanBanner banner = Child(name, parent).AddComponent<ClanBanner>();
            banner.bg = Widget<UISprite>("Bg", banner.gameObject);
            banner.frame = Widget<UISprite>("Frame", banner.gameObject);
            banner.icon = Widget<UISprite>("Icon", banner.gameObject);
            return banner;
        }

        /// <summary>
        /// A clan's header (SlotHeaderClanInfo): banner, name, flag, members, score and visibility, with the buttons
        /// to edit, leave, join, ask to join, accept an invitation and see its information.
        /// </summary>
        static SlotHeaderClanInfo SocialClanHeader(GameObject go)
        {
            // Called both on the Clans tab's own Header and from BuildSocialPrefab for the
            // SlotClanHeader prefab, so the two share this layout.
            SlotHeaderClanInfo header = go.AddComponent<SlotHeaderClanInfo>();
            header.clan_name = Widget<UILabel>("ClanName", go);
            header.members = Widget<UILabel>("Members", go);
            header.clan_banner = SocialBanner("ClanBanner", go);
            header.clan_flag = SocialFlag("ClanFlag", go);
            header.clan_score = Widget<UILabel>("Score", go);
            // The index order Public, Private, Hidden is repeated in the clan editor's typeOfClan,
            // so the two arrays line up by index.
            header.typeOfClan = new[] { Child("Public", go), Child("Private", go), Child("Hidden", go) };
            // Each button calls the named method on this header through an EventDelegate, which
            // finds the method by its string name. Renaming such a method means changing the
            // string here too.
            header.edit = Button("ButtonEdit", go, header, "Edit");
            header.leave = Button("ButtonLeave", go, header, "Leave");
            header.join = Button("ButtonJoin", go, header, "Join");
            header.joinRequest = Button("ButtonJoinRequest", go, header, "JoinRequest");
            header.acceptInvitation = Button("ButtonAcceptInvitation", go, header, "AcceptInvitation");
            header.info = Button("ButtonInfo", go, header, "showExpandedInfo");
            return header;
        }

        /// <summary>
        /// Registered as the callback for the Social folder, it picks the wiring by the prefab's
        /// name. A name that matches no case passes through unchanged.
        /// </summary>
        static void BuildSocialPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "FriendSlot":
                    // UIDragScrollView lets a drag that starts on a row scroll the list that holds
                    // it.
                    prefab.AddComponent<UIDragScrollView>();
                    FriendSlot slot = prefab.AddComponent<FriendSlot>();
                    prefab.AddComponent<FillProfileFields>().labelName = Widget<UILabel>("Name", prefab);
                    slot.ImageOnline = Child("ImageOnline", prefab);
                    slot.ImageOffline = Child("ImageOffline", prefab);
                    slot.ImageBusy = Child("ImageBusy", prefab);
                    // The slot's buttons get no target or method here; only their objects are
                    // stored on the FriendSlot.
                    slot.ButtonProfile = Button("ButtonProfile", prefab, null, null);
                    slot.PanelRequest = Child("PanelRequest", prefab);
                    slot.ButtonAcceptFriend = Button("ButtonAccept", slot.PanelRequest, null, null);
                    slot.ButtonRejectFriend = Button("ButtonDecline", slot.PanelRequest, null, null);
                    slot.PanelFriend = Child("PanelFriend", prefab);
                    slot.ButtonAddFriend = Button("ButtonAddFriend", slot.PanelFriend, null, null);
                    slot.ButtonSendGift = Button("ButtonSendGift", slot.PanelFriend, null, null);
                    slot.LabelGiftsValue = Widget<UILabel>("LabelGifts", slot.PanelFriend);
                    slot.IconRequestGift = Widget<UISprite>("IconRequestGift", slot.PanelFriend);
                    slot.LabelTokensOwned = Widget<UILabel>("LabelTokensOwned", slot.PanelFriend);
                    slot.PanelBlocked = Child("PanelBlocked", prefab);
                    slot.ButtonUnblock = Button("ButtonUnblock", slot.PanelBlocked, null, null);
                    slot.PanelProcessing = Child("PanelProcessing", prefab);
                    slot.TooltipSendGift = Child("TooltipSendGift", prefab);
                    slot.IconGiftSending = Widget<UISprite>("Icon", slot.TooltipSendGift);
                    slot.LabelGiftSending = Widget<UILabel>("LabelSending", slot.TooltipSendGift);
                    slot.LabelSentGift = Widget<UILabel>("LabelSent", slot.TooltipSendGift).gameObject;
                    slot.LabelSentGiftValue = Widget<UILabel>("LabelSentValue", slot.TooltipSendGift);
                    slot.TooltipNoTokens = Child("TooltipNoTokens", prefab);
                    break;
                case "GiftReceived":
                    GiftReceived gift = prefab.AddComponent<GiftReceived>();
                    gift.labelName = Widget<UILabel>("Name", prefab);
                    gift.labelValue = Widget<UILabel>("Value", prefab);
                    gift.iconToken = Widget<UISprite>("Token", prefab);
                    break;
                case "GiftTokenCard":
                    prefab.AddComponent<BoxCollider>();
                    GiftTokenCard card = prefab.AddComponent<GiftTokenCard>();
                    // The token count and fill bar sit inside HeroData, while the maximum, avatar
                    // and token icon hang directly on the card.
                    card.container_hero_data = Child("HeroData", prefab);
                    card.maxQuantity = Widget<UILabel>("MaxQuantity", prefab);
                    card.avatar = Widget<UISprite>("Avatar", prefab);
                    card.tks_quantity = Widget<UILabel>("Tokens", card.container_hero_data);
                    card.bar_fill = Widget<UISprite>("Bar", card.container_hero_data);
                    card.token_icon = Widget<UISprite>("TokenIcon", prefab);
                    // Index 0 is Unlocked and index 1 is Locked.
                    card.card_background = new[] { Child("Unlocked", prefab), Child("Locked", prefab) };
                    // Select keeps the array's order, so frame_rarity[0] is Common, rising to
                    // frame_rarity[3] for Legend.
                    card.frame_rarity = new[] { "Common", "Rare", "Epic", "Legend" }.Select(r => Child(r, prefab)).ToArray();
                    break;
                case "HeroSlot":
                    Child("Avatar", prefab).AddComponent<UI2DSprite>();
                    break;
                case "AvatarSelector":
                    prefab.AddComponent<UIDragScrollView>();
                    SelectAvatar select = prefab.AddComponent<SelectAvatar>();
                    prefab.AddComponent<BoxCollider>();
                    // The click calls Activate on the SelectAvatar added just above, and the
                    // BoxCollider lets NGUI register the tap.
                    prefab.AddComponent<UIButton>().onClick.Add(new EventDelegate(select, "Activate"));
                    Widget<UISprite>("sprite_avatar_circle", prefab);
                    select.frame = Widget<UISprite>("Frame", prefab);
                    select.bgUnlocked = Child("BgUnlocked", prefab);
                    break;
                case "FlagSelector":
                    // Unlike AvatarSelector, the flag root also gets a UIWidget. Its click calls
                    // Activate on SetFlag.
                    prefab.AddComponent<UIWidget>();
                    prefab.AddComponent<UIDragScrollView>();
                    SetFlag flag = prefab.AddComponent<SetFlag>();
                    prefab.AddComponent<BoxCollider>();
                    prefab.AddComponent<UIButton>().onClick.Add(new EventDelegate(flag, "Activate"));
                    Widget<UISprite>("flag_icon", prefab);
                    Widget<UILabel>("Region_Label", prefab);
                    // The Current Flag marker starts hidden on the prefab.
                    Child("Current Flag", prefab).SetActive(false);
                    break;
                case "SlotClanHeader":
                    // Shares SocialClanHeader with the header that BuildClans wires in place.
                    SocialClanHeader(prefab);
                    break;
                case "SlotClanMember":
                    prefab.AddComponent<BoxCollider>();
                    SlotClanMember member = prefab.AddComponent<SlotClanMember>();
                    member.playerName = Widget<UILabel>("Name", prefab);
                    member.xp = Widget<UILabel>("Level", prefab);
                    member.flag = Widget<UISprite>("Flag", prefab);
                    member.playerAvatar = Child("Avatar", prefab);
                    Widget<UISprite>("Sprite", member.playerAvatar);
                    // The rank block comes from SocialRank, the same one the player's profile
                    // uses.
                    member.rank = SocialRank(prefab);
                    member.clan_role = Widget<UILabel>("Role", prefab);
                    member.highlight = Child("Highlight", prefab);
                    member.trophies_value = Widget<UILabel>("Trophies", prefab);
                    GameObject status = Child("Status", prefab);
                    // Status icons come in Online, Offline, Busy order, the same as
                    // SlotFriendInviteToClan's status_icon. Here they sit under a Status object;
                    // there they sit directly on the prefab.
                    member.status_icon = new[] { Child("Online", status), Child("Offline", status), Child("Busy", status) };
                    break;
                case "SlotClan":
                    prefab.AddComponent<BoxCollider>();
                    SlotClan row = prefab.AddComponent<SlotClan>();
                    row.clanBanner = SocialBanner("ClanBanner", prefab);
                    row.clanName = Widget<UILabel>("ClanName", prefab);
                    row.clanFlag = SocialFlag("ClanFlag", prefab);
                    row.members = Widget<UILabel>("Members", prefab);
                    row.trophies = Widget<UILabel>("Trophies", prefab);
                    // Join and request call clickJoin and clickRequest on the SlotClan row itself.
                    row.join = Button("ButtonJoin", prefab, row, "clickJoin");
                    row.request = Button("ButtonRequest", prefab, row, "clickRequest");
                    break;
                case "SlotInviteFriends":
                    prefab.AddComponent<BoxCollider>();
                    // Only a collider and a tooltip child. BuildClans loads this prefab as the
                    // members list's slotInviteFriends.
                    prefab.AddComponent<SlotClanMemberInviteToClan>().tooltip_invite_friends = Child("Tooltip", prefab);
                    break;
                case "SlotFriendInviteToClan":
                    SlotFriendInviteToClan invite = prefab.AddComponent<SlotFriendInviteToClan>();
                    prefab.AddComponent<FillProfileFields>().labelName = Widget<UILabel>("Name", prefab);
                    invite.buttonInvite = Button("ButtonInvite", prefab, invite, "Invite");
                    invite.status_icon = new[] { Child("Online", prefab), Child("Offline", prefab), Child("Busy", prefab) };
                    break;
                // The three line prefabs share one layout, a single Text label. ChatController
                // tells its own lines from others' only by which of two prefabs it is given.
                case "ChatLine":
                case "OwnChatLine":
                case "InboxLine":
                    Widget<UILabel>("Text", prefab);
                    break;
            }
        }

        /// <summary>
        /// The clan menu in the Clans tab (PanelClanManager): without a clan, the first look with its create button, the
        /// name popup that opens the editor, and the clan search; with one, the clan's header, its members and its chat
        /// and inbox; and the list of friends to invite.
        /// </summary>
        static void BuildClans()
        {
            // The root is switched on only at the end of this method, once its controllers are
            // wired, so their Awake runs with every field set.
            GameObject root = Inactive("PanelClans", TabPanel("Clans"));
            PanelClanManager clans = root.AddComponent<PanelClanManager>();
            clans.panelNoClan = Child("PanelNoClan", root);
            // Without a clan, PanelFirstLook owns two containers: the suggested one, with create
            // and search buttons, and the created one, with the name entry.
            PanelFirstLook first = clans.panelNoClan.AddComponent<PanelFirstLook>();
            first.containerSuggested = Child("ContainerSuggested", clans.panelNoClan);
            Button("ButtonCreateClan", first.containerSuggested, first, "ClickCreate");
            // The search button targets the PanelClanManager rather than PanelFirstLook, unlike
            // the create button beside it.
            Button("ButtonSearchClan", first.containerSuggested, clans, "searchClan");
            first.containerCreated = Child("ContainerCreated", clans.panelNoClan);
            ClanCreateName name = first.containerCreated.AddComponent<ClanCreateName>();
            name.input = Widget<UIInput>("InputClanName", first.containerCreated);
            name.input.label = Widget<UILabel>("Label", name.input.gameObject);
            // Enter in the name field and ButtonAccept both call Send on ClanCreateName.
            name.input.onSubmit.Add(new EventDelegate(name, "Send"));
            Button("ButtonAccept", first.containerCreated, name, "Send");

            clans.panelClan = Child("PanelClan", root);
            PanelMyClanManager2 mine = clans.panelClan.AddComponent<PanelMyClanManager2>();
            // The player's own clan header is wired in place on a Header child, using the same
            // builder as the SlotClanHeader prefab.
            mine.panelHeaderClan = SocialClanHeader(Child("Header", clans.panelClan));
            mine.panelClanMembers = Child("Members", clans.panelClan).AddComponent<PanelClanMembers>();
            // The scroll view goes on the Members object with its grid beneath. Member rows come
            // from SlotClanMember and the invite slot from SlotInviteFriends.
            mine.panelClanMembers.scroll = mine.panelClanMembers.gameObject.AddComponent<UIScrollView>();
            mine.panelClanMembers.grid = Widget<UIGrid>("Grid", mine.panelClanMembers.gameObject);
            mine.panelClanMembers.slotClanMember = Resources.Load<GameObject>(SocialPrefabs + "/SlotClanMember");
            mine.panelClanMembers.slotInviteFriends = Resources.Load<GameObject>(SocialPrefabs + "/SlotInviteFriends");
            mine.panelChat = BuildClanChat(clans.panelClan);

            // The invite list keeps a NoFriends text next to its grid of SlotFriendInviteToClan
            // rows, and has its own close button.
            clans.panelInviteFriendsToClan = Child("PanelInviteFriends", root);
            PanelInviteFriendsToClan invite = clans.panelInviteFriendsToClan.AddComponent<PanelInviteFriendsToClan>();
            invite.grid = Widget<UIGrid>("Grid", invite.gameObject);
            invite.slotInvite = Resources.Load<GameObject>(SocialPrefabs + "/SlotFriendInviteToClan");
            invite.text_noFriends = Child("NoFriends", invite.gameObject);
            SocialCloseButton(invite.gameObject);
            root.SetActive(true);
        }

        /// <summary>
        /// The clan's chat and inbox (PanelClanChat): the chat's lines and the input that speaks, the inbox's entries,
        /// the tab buttons between them and the button that opens the chat's container.
        /// </summary>
        static PanelClanChat BuildClanChat(GameObject parent)
        {
            GameObject panel = Child("PanelClanChat", parent);
            PanelClanChat chat = panel.AddComponent<PanelClanChat>();
            chat.tweens = Child("Tweens", panel);
            chat.containerInput = Widget<UIWidget>("ContainerInput", panel);
            // The input is shared: PanelClanChat holds it, and the same instance is handed to
            // ChatController below as chat.chat.input.
            chat.input = Widget<UIInput>("Input", chat.containerInput.gameObject);
            chat.input.label = Widget<UILabel>("Label", chat.input.gameObject);
            chat.chat = Child("Chat", panel).AddComponent<ChatController>();
            chat.chat.grid = Widget<UIGrid>("Grid", chat.chat.gameObject);
            // Others' lines and the player's own lines use different prefabs, both built by
            // BuildSocialPrefab with one Text label.
            chat.chat.rowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/ChatLine");
            chat.chat.ownRowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/OwnChatLine");
            chat.chat.input = chat.input;
            // Enter and ButtonSend both call OnSubmit on the ChatController, not on PanelClanChat.
            chat.input.onSubmit.Add(new EventDelegate(chat.chat, "OnSubmit"));
            Button("ButtonSend", chat.containerInput.gameObject, chat.chat, "OnSubmit");
            chat.inbox = Child("Inbox", panel).AddComponent<InboxController>();
            chat.inbox.grid = Widget<UIGrid>("Grid", chat.inbox.gameObject);
            chat.inbox.rowPrefab = Resources.Load<GameObject>(SocialPrefabs + "/InboxLine");
            // Chat and Inbox form a tab pair in ClanChatTabs; each toggle shows or hides its own
            // controller's object.
            chat.chatButton = SocialTabButton("ButtonChat", panel, chat.chat.gameObject, ClanChatTabs);
            chat.logButton = SocialTabButton("ButtonInbox", panel, chat.inbox.gameObject, ClanChatTabs);
            // The open/close button calls openContainerChat and also answers the back key. Its two
            // icon children are stored on PanelClanChat.
            chat.buttonOpenClose = Button("ButtonOpenClose", panel, chat, "openContainerChat").gameObject;
            chat.buttonOpenClose.AddComponent<ButtonBackAndroid>();
            chat.iconOpen = Child("IconOpen", chat.buttonOpenClose);
            chat.iconClose = Child("IconClose", chat.buttonOpenClose);
            return chat;
        }

        /// <summary>
        /// The clan panels of the panel stack: another clan's profile with its header and members (loaded by
        /// ShowFriendsClan when a clan banner or row is tapped), a clan's expanded information and the clan search with its rows.
        /// </summary>
        static void BuildClanPanels()
        {
            // A DynamicPanelsController must already be in the scene. With none, FindObjectOfType
            // returns null and the next line throws a NullReferenceException.
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            // ShowFriendsClan goes on the controller's own object.
            panels.gameObject.AddComponent<ShowFriendsClan>();
            // Each panel built here is stacked under the controller's MasterFolder and stored in
            // the matching field on the controller.
            panels.panelFriendClan = StackedPanel("PanelFriendClan", panels.MasterFolder);
            PanelFriendClan friendClan = panels.panelFriendClan.AddComponent<PanelFriendClan>();
            // This header is an empty holder with the SlotClanHeader prefab given alongside it,
            // unlike the Clans tab, which wires its header in place.
            friendClan.clanHeader = Child("Header", friendClan.gameObject);
            friendClan.slotClanHeader = Resources.Load<GameObject>(SocialPrefabs + "/SlotClanHeader");
            // Member rows use the same SlotClanMember prefab as the player's own clan list.
            friendClan.slotClanMemeber = Resources.Load<GameObject>(SocialPrefabs + "/SlotClanMember");
            friendClan.gridMembers = Widget<UIGrid>("Members", friendClan.gameObject);
            SocialCloseButton(friendClan.gameObject);

            panels.panelClanInfo = StackedPanel("PanelClanInfo", panels.MasterFolder);
            ClanShowInfo info = panels.panelClanInfo.AddComponent<ClanShowInfo>();
            info.clan_banner = SocialBanner("ClanBanner", info.gameObject);
            info.clan_name = Widget<UILabel>("ClanName", info.gameObject);
            info.clan_flag = SocialFlag("ClanFlag", info.gameObject);
            info.description = Widget<UILabel>("Description", info.gameObject);
            info.visibility = Widget<UILabel>("Visibility", info.gameObject);
            info.members = Widget<UILabel>("Members", info.gameObject);
            info.clan_score = Widget<UILabel>("Score", info.gameObject);
            SocialCloseButton(info.gameObject);

            panels.panelClanSearch = StackedPanel("PanelClanSearch", panels.MasterFolder);
            PanelClanSearch search = panels.panelClanSearch.AddComponent<PanelClanSearch>();
            search.input = Widget<UIInput>("InputClanName", search.gameObject);
            search.input.label = Widget<UILabel>("Label", search.input.gameObject);
            // Enter in the name field and ButtonSearch both call search, and the results use
            // SlotClan rows.
            search.input.onSubmit.Add(new EventDelegate(search, "search"));
            Button("ButtonSearch", search.gameObject, search, "search");
            search.grid = Widget<UIGrid>("Grid", search.gameObject);
            search.slotClan = Resources.Load<GameObject>(SocialPrefabs + "/SlotClan");
            SocialCloseButton(panels.panelClanSearch);
        }

        /// <summary>The clan editor and the confirmation popup, opened by DynamicPanelsController.</summary>
        static void BuildClanEdit()
        {
            // Same precondition as BuildClanPanels: without a controller in the scene, the next
            // line throws.
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            // The popup is stacked before the editor, and both are stored on the controller.
            panels.confirmationPopup = StackedPanel("ConfirmationPopup", panels.MasterFolder);
            ConfirmationPopup popup = panels.confirmationPopup.AddComponent<ConfirmationPopup>();
            popup.title = Child("Title", popup.gameObject).AddComponent<UILabel>();
            popup.text = Child("Text", popup.gameObject).AddComponent<UILabel>();
            Button("ButtonAccept", popup.gameObject, popup, "ClickAccept");
            Button("ButtonCancel", popup.gameObject, popup, "ClickCancel");
            GameObject panel = StackedPanel("PanelClanEdit", panels.MasterFolder);
            panels.panelClanEdit = panel;
            ClanEditInfo edit = panel.AddComponent<ClanEditInfo>();
            edit.containerEdit = Child("ContainerEdit", panel);
            edit.containerBanners = Child("ContainerBanners", panel);
            // ClanEditBanner is given the editor's own ContainerEdit, the same object stored on
            // ClanEditInfo.
            edit.containerBanners.AddComponent<ClanEditBanner>().containerEdit = edit.containerEdit;
            edit.containerFlags = Child("ContainerFlags", panel);
            edit.clan_name = Child("ClanName", edit.containerEdit).AddComponent<UILabel>();
            edit.clan_description = Child("ClanDescription", edit.containerEdit);
            // The label must be added before the UIInput, because GetComponent<UILabel> on the
            // next line has to find it to make it the input's label. Reversed, the input would get
            // null.
            edit.clan_description.AddComponent<UILabel>();
            edit.clan_description.AddComponent<UIInput>().label = edit.clan_description.GetComponent<UILabel>();
            edit.create_cost = Child("CreateCost", edit.containerEdit).AddComponent<UILabel>();
            // Create and update are stored on the editor; the visibility, terminate and cancel
            // buttons are wired to their methods by name but not stored.
            edit.button_create = Button("ButtonCreate", edit.containerEdit, edit, "createClan");
            edit.button_update = Button("ButtonUpdate", edit.containerEdit, edit, "updateClan");
            Button("ButtonVisibility", edit.containerEdit, edit, "changeTypeOfClanForward");
            Button("ButtonTerminate", edit.containerEdit, edit, "TerminateClan");
            Button("ButtonCancel", edit.containerEdit, edit, "buttonCancel");
            edit.clan_banner = SocialBanner("ClanBanner", edit.containerEdit);
            edit.clan_flag = SocialFlag("ClanFlag", edit.containerEdit);
            // Same Public, Private, Hidden order as SocialClanHeader's typeOfClan.
            edit.typeOfClan = new[] { Child("Public", edit.containerEdit), Child("Private", edit.containerEdit), Child("Hidden", edit.containerEdit) };
        }

        /// <summary>
        /// Another player's profile, opened by DynamicPanelsController: their fields, unlocked heroes, friend buttons
        /// and their clan with the role buttons (invite, promote, demote, kick, accept a request or an invitation).
        /// </summary>
        static void BuildFriendProfile()
        {
            // Same lookup and precondition as the two builders above.
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = StackedPanel("PanelFriendProfile", panels.MasterFolder);
            panels.panelFriendProfile = panel;
            FriendProfileManager profile = panel.AddComponent<FriendProfileManager>();
            // The action buttons share one grid. The disabled and sent challenge states are plain
            // objects, not buttons.
            profile.buttons_grid = Child("Buttons", panel).AddComponent<UIGrid>();
            profile.ButtonUnfriend = Button("ButtonUnfriend", profile.buttons_grid.gameObject, profile, "OnButtonUnfriendClick").gameObject;
            profile.ButtonBlock = Button("ButtonBlock", profile.buttons_grid.gameObject, profile, "OnButtonBlockClick").gameObject;
            profile.ButtonChallenge = Button("ButtonChallenge", profile.buttons_grid.gameObject, profile, "OnButtonChallengeClick").gameObject;
            profile.ButtonChallengeDisabled = Child("ButtonChallengeDisabled", profile.buttons_grid.gameObject);
            profile.ButtonChallengeSent = Child("ButtonChallengeSent", profile.buttons_grid.gameObject);
            // This button gets no method; the AddFriend component is added to its object instead.
            profile.ButtonAddFriend = Button("ButtonAddFriend", profile.buttons_grid.gameObject, null, null).gameObject;
            profile.ButtonAddFriend.AddComponent<AddFriend>();
            profile.LabelChallenge = Child("LabelChallenge", panel);
            // The three status images sit under Connection, and the offline, busy and notification
            // labels sit under Tooltip.
            profile.ConnectionObject = Child("Connection", panel);
            profile.ImageOnline = Child("ImageOnline", profile.ConnectionObject);
            profile.ImageOffline = Child("ImageOffline", profile.ConnectionObject);
            profile.ImageBusy = Child("ImageBusy", profile.ConnectionObject);
            profile.Tooltip = Child("Tooltip", panel);
            profile.LabelOffline = Child("LabelOffline", profile.Tooltip);
            profile.LabelBusy = Child("LabelBusy", profile.Tooltip);
            profile.LabelNotificationSent = Child("LabelNotificationSent", profile.Tooltip);
            Button("ButtonBattleLog", panel, profile, "OnButtonClickBattleLog");
            // FillProfileFields sits on the panel root with its name label in a Name child, as on
            // the FriendSlot and SlotFriendInviteToClan rows.
            panel.AddComponent<FillProfileFields>().labelName = Child("Name", panel).AddComponent<UILabel>();
            ListUnlockedHeroes heroes = panel.AddComponent<ListUnlockedHeroes>();
            heroes.grid = Child("Heroes", panel).AddComponent<UIGrid>();
            // Hero slots come from the HeroSlot prefab, which BuildSocialPrefab gives only an
            // Avatar sprite.
            heroes.slot = Resources.Load<GameObject>(SocialPrefabs + "/HeroSlot");
            ClanInfoPlayerProfile clan = panel.AddComponent<ClanInfoPlayerProfile>();
            clan.grid = Child("Clan", panel).AddComponent<UIGrid>();
            // The banner is a ClanBannerButton with a BoxCollider so that it can be tapped.
            clan.clan_banner = Child("ClanBanner", clan.grid.gameObject).AddComponent<ClanBannerButton>();
            clan.clan_banner.gameObject.AddComponent<BoxCollider>();
            clan.clan_name = Child("ClanName", clan.grid.gameObject).AddComponent<UILabel>();
            clan.clan_role = Child("ClanRole", clan.grid.gameObject).AddComponent<UILabel>();
            clan.gridButtons = Child("ClanButtons", panel).AddComponent<UIGrid>();
            // Each role names both the button and its method. For example, "Kick" yields the
            // object ButtonKick, which calls Kick on ClanInfoPlayerProfile, so each method must
            // keep exactly this name.
            string[] roles = { "Invite", "Promote", "Demote", "Kick", "AcceptRequest", "AcceptInvitation" };
            // buttons keeps the roles' order: index 0 is Invite, 3 is Kick and 5 is
            // AcceptInvitation.
            clan.buttons = roles.Select(r => Button("Button" + r, clan.gridButtons.gameObject, clan, r)).ToArray();
            SocialCloseButton(panel);
        }
    }
}
