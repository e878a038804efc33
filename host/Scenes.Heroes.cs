/*
 * Builds the menus for heroes and purchases. The header labels and server time are made only when
 * none exist yet. The ad, in-app purchase and sponsored objects are then created, followed by each
 * panel in turn. As elsewhere, objects are made inactive, their component fields are set, and then
 * they are activated, so components wake with references in place. Several panels share objects:
 * one stats prefab is loaded and handed to the hero level, the ability, its popup and the
 * sponsored profile; the training-busy popup is used by both the profile manager and the level
 * container; and the gacha panel is built first so the shop can open it. `BuildHeroPrefab`,
 * registered for the HeroMenus folder, fills the loaded prefabs by their names.
 */
using System.Linq;
using Inventory;
using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        const string HeroPrefabs = "HeroMenus";

        /// <summary>
        /// The menus where heroes are looked after and boxes and gems are bought: the team editor and its hero cards,
        /// the box shop and its purchase popup, the gems store button and its popups, the gacha altar, the inventory
        /// with its wish list, and the ad and in-app purchase managers they call.
        /// </summary>
        static partial void BuildHeroMenus()
        {
            // Registered before any `Resources.Load` from HeroPrefabs in the builders below.
            Resources.RegisterPrefabs(HeroPrefabs, BuildHeroPrefab);
            // Skipped when a `LabelsManager` already exists, so there is no second header.
            if (Object.FindObjectOfType<LabelsManager>() == null)
            {
                GameObject header = Inactive("Header", null);
                LabelsManager labels = header.AddComponent<LabelsManager>();
                labels.header_gems = Widget<UILabel>("LabelGems", header);
                labels.header_joker_tokens = Widget<UILabel>("LabelJokers", header);
                labels.header_username = Widget<UILabel>("LabelUsername", header);
                header.SetActive(true);
            }
            if (Object.FindObjectOfType<CurrentServerTime>() == null)
            {
                new GameObject("CurrentServerTime").AddComponent<CurrentServerTime>();
            }
            // Unlike the header and server time, these three are created on every call, with no
            // check for existing ones.
            new GameObject("AdsController").AddComponent<AdsController>();
            new GameObject("IAPManager").AddComponent<IAPManager>();
            new GameObject("SponsoredCheck").AddComponent<SponsoredCheck>();
            BuildIAPPopups();
            BuildHeroProfile();
            BuildEditTeam();
            // `BuildGacha` runs first because the shop needs the gacha panel as its altar.
            BuildShop(BuildGacha());
            BuildMenuCamera();
            BuildInventory();
        }

        static void BuildIAPPopups()
        {
            GameObject root = Inactive("IAPpopups", null);
            IAPpopups popups = root.AddComponent<IAPpopups>();
            // `waiting`, `succed` and `fail` are children of the single popup. The gems label and
            // clan reward sit inside the success child.
            popups.popup = Inactive("Popup", root);
            popups.waiting = Inactive("Waiting", popups.popup);
            popups.succed = Inactive("Succeed", popups.popup);
            popups.fail = Inactive("Fail", popups.popup);
            popups.label_error = Widget<UILabel>("LabelError", popups.fail);
            popups.value_gems = Widget<UILabel>("LabelGems", popups.succed);
            popups.clanReward = Inactive("ClanReward", popups.succed);
            popups.clanBanner = Widget<ClanBanner>("ClanBanner", popups.clanReward);
            root.SetActive(true);
        }

        // One gems button for each SKU of the content, in the shop's gems grid; IAPManager fills them in once the store
        // knows the products.
        static void BuildGemsButtons(Transform grid)
        {
            // For example, three SKUs give three buttons, and an empty SKU list gives none. The
            // buttons carry no SKU of their own; only their count matches.
            for (int i = 0; i < Lanes.Content.SKUs.Count; i++)
            {
                BuildGemsButton(grid.gameObject);
            }
        }

        static void BuildGemsButton(GameObject grid)
        {
            // Built inactive and activated at the end, once every field is set.
            GameObject button = Inactive("ShopGemsButton", grid);
            button.AddComponent<BoxCollider>();
            ShopGemsButton gems = button.AddComponent<ShopGemsButton>();
            gems.icon_gems = Widget<UISprite>("IconGems", button);
            gems.label_amount = Widget<UILabel>("LabelAmount", button);
            gems.label_cost = Widget<UILabel>("LabelCost", button);
            gems.sticker = Inactive("Sticker", button);
            // A sticker label with no field pointing at it.
            Widget<UILabel>("text", gems.sticker);
            gems.sparks = Inactive("Sparks", button);
            button.SetActive(true);
        }

        // A hero's profile with its training container: start, wait, collect; the hero shown is CurrentHero.id. A hero new
        // from a box is first shown in its unlocked popup, whose close button leads on to the profile. Its navigation
        // goes to the previous or next hero and opens the hero's info, whose close button goes back to the profile.
        static void BuildHeroProfile()
        {
            GameObject root = Inactive("PanelProfileHero", null);
            // Hands the profile root to `header` through its `panelProfileHero` field. The root
            // itself is not activated in this method.
            header.panelProfileHero = root;
            PanelProfileHeroManager manager = root.AddComponent<PanelProfileHeroManager>();
            manager.panelHeader = Child("Header", root);
            manager.panelLocked = Inactive("PanelLocked", root);
            manager.panelSponsoredProfile = Inactive("PanelSponsored", root);
            manager.containerOptNavigations = Child("Navigation", root);
            manager.back_button = Child("ButtonBack", root);
            manager.popupUpgradeCompleted = Inactive("PopupUpgradeCompleted", root);
            manager.popupTrainingBusy = Inactive("PopupTrainingBusy", root);
            manager.popupAbilityUpgradeCompleted = Inactive("PopupAbilityUpgradeCompleted", root);
            manager.panelProfileHero = Inactive("PanelProfile", root);

            GameObject panel = Inactive("ContainerHeroLevel", manager.panelProfileHero);
            ContainerHeroLevel level = panel.AddComponent<ContainerHeroLevel>();
            // The same popup object as the manager's, so the level container and the manager show
            // one popup.
            level.popupTrainingBusy = manager.popupTrainingBusy;
            level.current_level = Widget<UILabel>("Level", panel);
            level.grid_stats = Widget<UIGrid>("GridStats", panel);
            // Loaded once and reused by the ability container, the ability popup and the sponsored
            // profile.
            level.stats_prefab = Resources.Load<GameObject>(HeroPrefabs + "/HeroStat");
            level.max_level_panel = Inactive("MaxLevel", panel);
            level.notificationButtonLevelup = Child("Notification", panel);
            level.containerUpgrade = Child("ContainerUpgrade", panel);
            level.content_bar = Child("Bar", level.containerUpgrade);
            level.bar_fill = Widget<UISprite>("Fill", level.content_bar);
            level.cost_value = Widget<UILabel>("Cost", level.containerUpgrade);
            level.token_icon = Widget<UISprite>("TokenIcon", level.containerUpgrade);
            level.upgradeTime = Widget<UILabel>("UpgradeTime", level.containerUpgrade);
            level.buttonLevelup = Button("ButtonLevelUp", level.containerUpgrade, level, "OnButtonUpgradePressed").gameObject;
            // Unlike the level-up button, speed-up is built inactive and wired through a method
            // delegate rather than a method name. Its remaining-time label and cost are its
            // children.
            level.buttonSpeedup = Inactive("ButtonSpeedUp", panel);
            level.buttonSpeedup.AddComponent<BoxCollider>();
            level.buttonSpeedup.AddComponent<UIButton>().onClick.Add(new EventDelegate(level.OnButtonSpeedUpPressed));
            level.remaining_time_upgrade = Widget<UILabel>("RemainingTime", level.buttonSpeedup);
            level.remaining_time_upgrade.gameObject.AddComponent<TimerHeroUpgrade>();
            CostSpeedUp speedUpCost = Widget<UILabel>("Cost", level.buttonSpeedup).gameObject.AddComponent<CostSpeedUp>();
            speedUpCost.gemsIcon = Child("IconGems", level.buttonSpeedup);
            // Activated in itself, but its parent `PanelProfile` is still inactive. Its components
            // wake only when `PanelProfile` and the root become active.
            panel.SetActive(true);

            // Fills the popup made inactive above; the popup is left inactive.
            PopupUpgradeAbilityComplete complete = manager.popupAbilityUpgradeCompleted.AddComponent<PopupUpgradeAbilityComplete>();
            complete.icon = Widget<UITexture>("Icon", manager.popupAbilityUpgradeCompleted);
            complete.icon_base = Child("IconBase", manager.popupAbilityUpgradeCompleted);
            complete.level_value = Widget<UILabel>("Level", manager.popupAbilityUpgradeCompleted);
            complete.avatar = Widget<UI2DSprite>("Avatar", manager.popupAbilityUpgradeCompleted);
            complete.grid_stats = Widget<UIGrid>("GridStats", manager.popupAbilityUpgradeCompleted);
            complete.stat_prefab = level.stats_prefab;

            // Built like the level container, but with a material icon in place of the token icon.
            // It has no speed-up.
            GameObject ability = Inactive("ContainerHeroPowerup", manager.panelProfileHero);
            ContainerHeroPowerup powerup = ability.AddComponent<ContainerHeroPowerup>();
            powerup.title_label = Widget<UILabel>("Title", ability);
            powerup.current_level = Widget<UILabel>("Level", ability);
            powerup.NeedsHeroLevel = Widget<UILabel>("NeedsHeroLevel", ability);
            powerup.icon = Widget<UITexture>("Icon", ability);
            powerup.icon_tooltip = Widget<Tooltip>("IconTooltip", ability);
            powerup.grid_stats = Widget<UIGrid>("GridStats", ability);
            powerup.stats_prefab = level.stats_prefab;
            powerup.max_level_panel = Inactive("MaxLevel", ability);
            powerup.notificationButtonLevelup = Child("Notification", ability);
            powerup.containerUpgrade = Child("ContainerUpgrade", ability);
            powerup.content_bar = Child("Bar", powerup.containerUpgrade);
            powerup.bar_fill = Widget<UISprite>("Fill", powerup.content_bar);
            powerup.cost_value = Widget<UILabel>("Cost", powerup.containerUpgrade);
            powerup.material_icon = Widget<UISprite>("MaterialIcon", powerup.containerUpgrade);
            powerup.buttonLevelup = Button("ButtonLevelUp", powerup.containerUpgrade, powerup, "OnButtonUpgradePressed").gameObject;
            ability.SetActive(true);
            BuildHeroTitle(manager.panelProfileHero);
            BuildSponsoredProfile(manager.panelSponsoredProfile, level.stats_prefab);
            HeroNavigationButton("ButtonPrev", manager.containerOptNavigations, ChangeHeroButton.button_types.PREV);
            HeroNavigationButton("ButtonNext", manager.containerOptNavigations, ChangeHeroButton.button_types.NEXT);
            // The info button's object is handed to the locked panel as well as added to the
            // navigation.
            BuildLockedProfile(manager.panelLocked, HeroNavigationButton("ButtonInfo", manager.containerOptNavigations, ChangeHeroButton.button_types.INFO));
            BuildTrainingBusy(manager.popupTrainingBusy);

            // Sits on the same root as the profile manager and is given the same profile,
            // navigation and locked panels.
            NavigationController navigation = root.AddComponent<NavigationController>();
            navigation.panelProfileHero = manager.panelProfileHero;
            navigation.containerOptNavigations = manager.containerOptNavigations;
            navigation.panelHeroLocked = manager.panelLocked;
            navigation.panelHeroInfo = Inactive("PanelInfo", root);
            PanelInfo info = navigation.panelHeroInfo.AddComponent<PanelInfo>();
            info.unit_name = Widget<UILabel>("Name", navigation.panelHeroInfo);
            info.unit_desc = Widget<UILabel>("Description", navigation.panelHeroInfo);
            SocialCloseButton(navigation.panelHeroInfo);
            GameObject popup = Inactive("PopupHeroUnlocked", root);
            // `HeroIsNew` on the root holds the unlocked popup. The popup's `back_button` is the
            // profile's back button.
            root.AddComponent<HeroIsNew>().popup_hero_unlocked = popup;
            PopupHeroUnlocked unlocked = popup.AddComponent<PopupHeroUnlocked>();
            unlocked.heroName = Widget<UILabel>("Name", popup);
            unlocked.icon = Widget<UISprite>("Icon", popup);
            unlocked.rarity = Widget<UILabel>("Rarity", popup);
            unlocked.back_button = manager.back_button;
            SocialCloseButton(popup);
        }

        // The hero's name, rarity, category (its icon's tooltip names it), range and speed.
        static void BuildHeroTitle(GameObject panel)
        {
            ProfileHero title = panel.AddComponent<ProfileHero>();
            title.unit_name = Widget<UILabel>("Name", panel);
            title.rarity = Widget<UILabel>("Rarity", panel);
            title.unit_category_label = Widget<UILabel>("Category", panel);
            title.unit_category_icon = Widget<UISprite>("CategoryIcon", panel);
            // The tooltip sits on the category icon's own object.
            title.unit_category_tooltip = title.unit_category_icon.gameObject;
            title.unit_category_tooltip.AddComponent<Tooltip>();
            title.unit_range = Widget<UILabel>("Range", panel);
            title.unit_speed = Widget<UILabel>("Speed", panel);
        }

        // The profile's previous and next hero buttons, and its info button.
        static GameObject HeroNavigationButton(string name, GameObject navigation, ChangeHeroButton.button_types type)
        {
            // No click target is given. `ChangeHeroButton` on the same object acts according to
            // its `button_type`.
            GameObject button = Button(name, navigation, null, null).gameObject;
            button.AddComponent<ChangeHeroButton>().button_type = type;
            return button;
        }

        // The hero in training shown when another one is to train: its time, and the buttons that speed it up with gems
        // or collect it once ready, either closing the popup.
        static void BuildTrainingBusy(GameObject popup)
        {
            UnitUpgradeSlot slot = popup.AddComponent<UnitUpgradeSlot>();
            slot.popupTrainingBusy = popup;
            // The popup refers to the menu tabs' object through `panelInventory`.
            slot.panelInventory = menuTabs.gameObject;
            slot.content = Child("Content", popup);
            slot.sprite_avatar = Widget<UI2DSprite>("Avatar", slot.content);
            slot.level_value = Widget<UILabel>("Level", slot.content);
            slot.time_value = Widget<UILabel>("Time", slot.content);
            slot.time_value.gameObject.AddComponent<TimerHeroUpgrade>();
            // Makes Color0, Color1 and Color2 under the content.
            slot.colors = HeroChildren("Color", 3, slot.content);
            slot.button_speed_up = Button("ButtonSpeedUp", slot.content, slot, "OnButtonSpeedUpPressed").gameObject;
            Widget<UILabel>("Cost", slot.button_speed_up).gameObject.AddComponent<CostSpeedUp>();
            slot.button_ready = Button("ButtonReady", slot.content, slot, "OnButtonReadyPressed").gameObject;
        }

        // A locked hero's profile: its name, rarity and token, the token that unlocks it, and its icons; it hides the info button.
        static void BuildLockedProfile(GameObject panel, GameObject infoButton)
        {
            PanelHeroLocked locked = panel.AddComponent<PanelHeroLocked>();
            locked.unit_name = Widget<UILabel>("Name", panel);
            locked.rarity = Widget<UILabel>("Rarity", panel);
            locked.token_icon = Widget<UISprite>("TokenIcon", panel);
            locked.body_req_parent = Widget<UILabel>("Requirement", panel).gameObject;
            locked.navigationInfoButton = infoButton;
            // Built inactive and never activated here.
            locked.scrollViewIcons = Inactive("Icons", panel);
            locked.scrollViewIcons.AddComponent<UIScrollView>();
            FillGridIconsDescHero icons = locked.scrollViewIcons.AddComponent<FillGridIconsDescHero>();
            icons.gridIcons = Widget<UIGrid>("Grid", locked.scrollViewIcons);
            icons.element = HeroIcon("Element", icons.gridIcons.gameObject);
            icons.category = HeroIcon("Category", icons.gridIcons.gameObject);
            icons.magic = HeroIcon("Magic", icons.gridIcons.gameObject);
            icons.antimagic = HeroIcon("AntiMagic", icons.gridIcons.gameObject);
            icons.piercing = HeroIcon("Piercing", icons.gridIcons.gameObject);
            icons.powerup = HeroIcon("Powerup", icons.gridIcons.gameObject);
            // Only the powerup icon gets an extra texture and a base child besides its label.
            Widget<UITexture>("Icon", icons.powerup);
            icons.powerup_base = Child("Base", icons.powerup);
            icons.auto = HeroIcon("Auto", icons.gridIcons.gameObject);
        }

        static GameObject HeroIcon(string name, GameObject parent)
        {
            // Each icon is a sprite with a child label named "Label".
            GameObject icon = Widget<UISprite>(name, parent).gameObject;
            Widget<UILabel>("Label", icon);
            return icon;
        }

        // A sponsored hero's profile: its stats and ability, and the button that plays a video ad to try it.
        static void BuildSponsoredProfile(GameObject panel, GameObject statsPrefab)
        {
            SponsoredHeroProfile profile = panel.AddComponent<SponsoredHeroProfile>();
            profile.current_level = Widget<UILabel>("Level", panel);
            profile.grid_stats = Widget<UIGrid>("GridStats", panel);
            profile.stats_prefab = statsPrefab;
            profile.powerup_icon = Widget<UITexture>("PowerupIcon", panel);
            profile.title_powerup = Widget<UILabel>("PowerupTitle", panel);
            profile.desc_powerup = Widget<UILabel>("PowerupDescription", panel);
            profile.grid_powerup = Widget<UIGrid>("GridPowerup", panel);
            SponsoredController sponsored = panel.AddComponent<SponsoredController>();
            sponsored.buttonViewAd = Button("ButtonViewAd", panel, sponsored, "OnWatchVideoButtonClicked").gameObject;
            sponsored.labelMessage = Widget<UILabel>("Message", panel);
            sponsored.labelTimer = Widget<UILabel>("Timer", panel);
            sponsored.labelLimitedTime = Child("LimitedTime", panel);
            sponsored.labelAvailable = Child("Available", panel);
            sponsored.labelTimerAvailable = Widget<UILabel>("TimerAvailable", sponsored.labelAvailable);
        }

        static void BuildEditTeam()
        {
            GameObject panel = Inactive("PanelEditTeam", TabPanel("Heroes"));
            PanelEditTeam team = panel.AddComponent<PanelEditTeam>();
            team.Container_Height = Widget<UIWidget>("ContainerHeight", panel);
            // Its components come from the HeroCard case of `BuildHeroPrefab`.
            team.HeroCardPrefab = Resources.Load<GameObject>(HeroPrefabs + "/HeroCard");
            team.scroll = Widget<UIScrollView>("Scroll", panel);
            team.table = Widget<UITable>("Table", team.scroll.gameObject);
            // The three lines are made in order under the table: totems, heroes, then titans.
            team.grid_invokers = Widget<UIGrid>("Line Totems", team.table.gameObject);
            team.grid_heroes = Widget<UIGrid>("Line Heroes", team.table.gameObject);
            team.grid_titans = Widget<UIGrid>("Line Titans", team.table.gameObject);
            team.teamSlots = Child("TeamSlots", panel);
            team.grid_team = Widget<UIGrid>("GridTeam", team.teamSlots);
            panel.SetActive(true);
        }

        // The box shop in the Shop tab; its altar button opens the gacha panel, which the header's back button leaves.
        static void BuildShop(GameObject altar)
        {
            GameObject panel = Inactive("Shop", TabPanel("Shop"));
            ShopController shop = panel.AddComponent<ShopController>();
            shop.ScrollTabs = Widget<UIScrollView>("ScrollTabs", panel);
            shop.grid_items = Widget<UIGrid>("GridItems", shop.ScrollTabs.gameObject);
            // The gem buttons are built under this grid, within the scroll view, alongside the box
            // grid.
            shop.gridGems = Child("GridGems", shop.ScrollTabs.gameObject).transform;
            BuildGemsButtons(shop.gridGems);
            shop.shop_button_prefab = Resources.Load<GameObject>(HeroPrefabs + "/ShopButton");
            shop.panelAltar = altar;
            // Its handler is given `panelAltar`, set on the line above.
            Button("ButtonAltar", panel, shop, "OnButtonGoToAltar");
            GameObject popup = Child("ShopItemPopup", panel);
            shop.shopItemCtrl = popup.AddComponent<ShopItemCtrl>();
            shop.shopItemCtrl.box_icon = Widget<UISprite>("BoxIcon", popup);
            shop.shopItemCtrl.title = Widget<UILabel>("Title", popup);
            shop.shopItemCtrl.description = Widget<UILabel>("Description", popup);
            shop.shopItemCtrl.cost = Widget<UILabel>("Cost", popup);
            Button("ButtonBuy", popup, shop.shopItemCtrl, "OnButtonBuy");
            panel.SetActive(true);
        }

        static GameObject BuildGacha()
        {
            // Among the box prefabs, only the one whose name equals the "Guaranteed" box's image
            // gets `GuaranteedGachaBoxPrefab`.
            Resources.RegisterPrefabs("Gatcha/Boxes", prefab =>
            {
                if (prefab.name == Lanes.Content.Boxes["Guaranteed"].image) prefab.AddComponent<GuaranteedGachaBoxPrefab>();
            });
            // Left inactive; the shop's altar button is what opens it.
            GameObject panel = Inactive("PanelGatcha", null);
            GameObject altar = Child("Gatcha3D", panel);
            GameObject box = Child("Box", panel);
            box.AddComponent<BoxCollider>();
            GameObject end = Child("EndPosition", panel);
            GachaController gacha = panel.AddComponent<GachaController>();
            gacha.gatcha3d = altar.AddComponent<Animator>();
            gacha.panelGatcha = panel;
            gacha.gatcha_box = altar;
            // A child of the altar with no field pointing at it.
            Child("box", altar);
            gacha.gatchaBoxDragDrop = box.AddComponent<GatchaBoxDragDropItem>();
            gacha.endpos_collider = end.AddComponent<BoxCollider>();
            gacha.title = Widget<UILabel>("Title", panel);
            gacha.boxesNum = Widget<UILabel>("BoxesNum", panel);
            gacha.arrow = Child("Arrow", panel);
            gacha.dragToOpen = Child("DragToOpen", panel);
            gacha.boxesUI = Child("BoxesUI", panel);
            // Three box sprites, Box0 to Box2, under `boxesUI`.
            gacha.boxes = new GameObject[3];
            for (int i = 0; i < gacha.boxes.Length; i++)
            {
                gacha.boxes[i] = Widget<UISprite>("Box" + i, gacha.boxesUI).gameObject;
            }
            gacha.tap_to_continue = Inactive("TapToContinue", panel);
            gacha.panelNewHeroUnlocked = Inactive("PanelNewHeroUnlocked", panel);
            Button("ButtonViewNow", gacha.panelNewHeroUnlocked, gacha, "HeroUnlockViewNow");
            Button("ButtonViewLater", gacha.panelNewHeroUnlocked, gacha, "HeroUnlockViewLater");
            TweenAlpha received = Widget<TweenAlpha>("RewardsAway", panel);
            received.tweenGroup = 39;
            // Disabled so the tween does not play on creation. When it finishes, it calls
            // `TokensReceived` on the gacha controller.
            received.enabled = false;
            received.onFinished.Add(new EventDelegate(gacha, "TokensReceived"));
            gacha.rewardHeroUnlockAnchor = Child("RewardHeroUnlockAnchor", panel).transform;
            // Six reward anchors, RewardAnchor0 to RewardAnchor5, directly under the panel.
            gacha.rewardAnchors = new Transform[6];
            for (int i = 0; i < gacha.rewardAnchors.Length; i++)
            {
                gacha.rewardAnchors[i] = Child("RewardAnchor" + i, panel).transform;
            }
            return panel;
        }

        // The 3D camera of the menus, with the places it looks at and where the heroes stand.
        static void BuildMenuCamera()
        {
            GameObject root = Inactive("MainMenuCamera", null);
            root.AddComponent<Camera>();
            MainMenuCamera camera = root.AddComponent<MainMenuCamera>();
            camera.dummyHeroProfile = Child("DummyHeroProfile", root).transform;
            camera.dummyWarLobby = Child("DummyWarLobby", root).transform;
            camera.dummyGatcha = Child("DummyGatcha", root).transform;
            camera.dummyNull = Child("DummyNull", root).transform;
            camera.placeHolderHero = Child("PlaceHolderHero", root).transform;
            // Five positions, WarLobbyHero0 to WarLobbyHero4, taken as their transforms. Each then
            // gets a "neon_char_profile" child.
            camera.warLobbyHeroPositions = HeroChildren("WarLobbyHero", 5, root).Select(g => g.transform).ToArray();
            foreach (Transform position in camera.warLobbyHeroPositions)
            {
                Child("neon_char_profile", position.gameObject);
            }
            root.SetActive(true);
        }

        // The inventory's materials and tokens, each dragged onto the wish list to make it the wish.
        static void BuildInventory()
        {
            // Built inactive and not activated in this method. Its header button comes from
            // `HeaderButton`.
            GameObject panel = Inactive("PanelInventory", null);
            HeaderButton("Button Inventory", panel);
            StorageController storage = panel.AddComponent<StorageController>();
            storage.grid = Widget<UIGrid>("Grid", panel).gameObject;
            storage.materialItem = Resources.Load<GameObject>(HeroPrefabs + "/InventoryMaterial");
            storage.tokenItem = Resources.Load<GameObject>(HeroPrefabs + "/InventoryToken");
            storage.atlasBW = Widget<UIAtlas>("AtlasBW", panel);
            storage.popupMatDescr = Inactive("PopupMaterial", panel);
            PopUpItemDescr material = storage.popupMatDescr.AddComponent<PopUpItemDescr>();
            // Only the material popup sets `item_type`; the token popup keeps the default.
            material.item_type = PopUpItemDescr.item_types.MATERIAL;
            material.title = Widget<UILabel>("Title", storage.popupMatDescr);
            material.item_icon = Widget<UISprite>("Icon", storage.popupMatDescr);
            material.label_value = Widget<UILabel>("Value", storage.popupMatDescr);
            material.materialDescription = Widget<UILabel>("Description", storage.popupMatDescr);
            storage.popupTokenDescr = Inactive("PopupToken", panel);
            PopUpItemDescr token = storage.popupTokenDescr.AddComponent<PopUpItemDescr>();
            token.title = Widget<UILabel>("Title", storage.popupTokenDescr);
            token.item_icon = Widget<UISprite>("Icon", storage.popupTokenDescr);
            token.label_value = Widget<UILabel>("Value", storage.popupTokenDescr);
            // A one-element array. Its sprite gets three background children: bg_Blue, bg_Green
            // and bg_Red.
            token.heroes_sprites = new[] { Widget<UI2DSprite>("Hero", storage.popupTokenDescr) };
            foreach (string element in new[] { "bg_Blue", "bg_Green", "bg_Red" })
            {
                Child(element, token.heroes_sprites[0].gameObject);
            }

            GameObject wishlist = Child("wishlist", panel);
            // The collider lets inventory items be dropped onto the wish list, with `DrawToWish`
            // on the item prefabs.
            wishlist.AddComponent<BoxCollider>();
            WishController wish = wishlist.AddComponent<WishController>();
            wish.materialGameObject = Child("Material", wishlist);
            wish.materialSprite = Widget<UISprite>("Icon", wish.materialGameObject);
            wish.tokenGameObject = Child("Token", wishlist);
            wish.tokenSprite = Widget<UISprite>("Icon", wish.tokenGameObject);
            BuildStickers(panel);
        }

        // The inventory's album of hero cards by tier, each card opening its hero's profile.
        static void BuildStickers(GameObject inventory)
        {
            // Inactive until its scroll view, table and three lines are built.
            GameObject album = Inactive("Stickers", inventory);
            StickersController stickers = album.AddComponent<StickersController>();
            stickers.cardPrefab = Resources.Load<GameObject>(HeroPrefabs + "/StickerCard");
            stickers.scrollView = Widget<UIScrollView>("Scroll", album);
            stickers.table = Widget<UITable>("Table", stickers.scrollView.gameObject);
            stickers.invokers = StickerLine("Line Totems", stickers.table.gameObject);
            stickers.heroes = StickerLine("Line Heroes", stickers.table.gameObject);
            stickers.titans = StickerLine("Line Titans", stickers.table.gameObject);
            album.SetActive(true);
        }

        /// <summary>
        /// Each line holds a grid and a current/max pair of labels, returned as plain data rather
        /// than a component.
        /// </summary>
        static UnitCategoryData StickerLine(string name, GameObject parent)
        {
            GameObject line = Child(name, parent);
            return new UnitCategoryData
            {
                grid = Widget<UIGrid>("Grid", line).gameObject,
                amount = new CurrentMaxLabel { current = Widget<UILabel>("Current", line), max = Widget<UILabel>("Max", line) }
            };
        }

        // The prefabs these menus instantiate: a hero card of the team editor and of the album, a box button of the shop
        // and the inventory's piles.
        static void BuildHeroPrefab(GameObject prefab)
        {
            // Prefab names not listed below are left untouched.
            switch (prefab.name)
            {
                case "HeroCard":
                    prefab.AddComponent<BoxCollider>();
                    HeroCardManager card = prefab.AddComponent<HeroCardManager>();
                    prefab.AddComponent<HeroCardDragDrop>();
                    card.container_hero_data = Child("HeroData", prefab);
                    card.avatar = Widget<UISprite>("Avatar", prefab);
                    card.atlasBW = Widget<UIAtlas>("AtlasBW", prefab);
                    card.atlasColor = Widget<UIAtlas>("AtlasColor", prefab);
                    card.unit_category_icon = Widget<UISprite>("CategoryIcon", card.container_hero_data);
                    card.levelValue = Widget<UILabel>("Level", card.container_hero_data);
                    card.containerBar = Child("Bar", card.container_hero_data);
                    card.bar_fill = Widget<UISprite>("Fill", card.containerBar);
                    card.tks_quantity = Widget<UILabel>("Tokens", card.containerBar);
                    card.token_icon = Widget<UISprite>("TokenIcon", card.containerBar);
                    card.maxLevelLabel = Child("MaxLevel", card.container_hero_data);
                    card.new_Notification = Child("New", prefab);
                    card.upgrade_Notification = Child("Upgrade", prefab);
                    card.readyEffect = Child("Ready", prefab);
                    card.locked = Child("Locked", prefab);
                    card.tooltip = Child("Tooltip", prefab);
                    card.tooltip_text = Widget<UILabel>("Text", card.tooltip);
                    card.sponsoredTimer = Widget<UILabel>("SponsoredTimer", prefab);
                    // Makes Background0 and Background1, Frame0 to Frame3, and Sponsored0 to
                    // Sponsored2.
                    card.card_background = HeroChildren("Background", 2, prefab);
                    card.frame_rarity = HeroChildren("Frame", 4, prefab);
                    card.sponsored_background = HeroChildren("Sponsored", 3, prefab);
                    break;
                case "StickerCard":
                    prefab.AddComponent<BoxCollider>();
                    CardController sticker = prefab.AddComponent<CardController>();
                    sticker.avatar = Widget<UISprite>("Avatar", prefab);
                    sticker.locked = Child("Locked", prefab);
                    sticker.notification = Child("Notification", prefab);
                    sticker.new_notification = Child("New", prefab);
                    sticker.readyEffect = Child("Ready", prefab);
                    sticker.colors = HeroChildren("Color", 4, prefab);
                    sticker.labelMaxLevel = Widget<UILabel>("MaxLevel", prefab);
                    sticker.levelValue = Widget<UILabel>("Level", prefab);
                    sticker.bar_fill = Widget<UISprite>("Fill", prefab);
                    sticker.atlasBW = Widget<UIAtlas>("AtlasBW", prefab);
                    sticker.atlasColor = Widget<UIAtlas>("AtlasColor", prefab);
                    break;
                case "HeroStat":
                    // The stat prefab's root is itself a label with a tooltip, and its upgrade
                    // child is a label too.
                    prefab.AddComponent<UILabel>();
                    prefab.AddComponent<Tooltip>();
                    StatController stat = prefab.AddComponent<StatController>();
                    stat.upgrade = Child("upgrade", prefab);
                    stat.upgrade.AddComponent<UILabel>();
                    stat.arrows_upgrade = Child("arrows", prefab);
                    Widget<UISprite>("icon", prefab);
                    break;
                case "ShopButton":
                    prefab.AddComponent<BoxCollider>();
                    ShopButtonCtrl button = prefab.AddComponent<ShopButtonCtrl>();
                    button.box_icon = Widget<UISprite>("BoxIcon", prefab);
                    button.title = Widget<UILabel>("Title", prefab);
                    button.short_description = Widget<UILabel>("Description", prefab);
                    button.cost = Widget<UILabel>("Cost", prefab);
                    button.timer = Widget<UILabel>("Timer", prefab);
                    button.buttonColorBase = Widget<UISprite>("ColorBase", prefab);
                    button.botonGradient = Widget<UISprite>("Gradient", prefab);
                    button.atlasBW = Widget<UIAtlas>("AtlasBW", prefab);
                    button.notification = Widget<UILabel>("Notification", prefab);
                    button.limitedOfferSticker = Child("LimitedOffer", prefab);
                    button.limited_offer_timer = Widget<UILabel>("LimitedOfferTimer", prefab);
                    button.guaranteed_skin = Child("GuaranteedSkin", prefab);
                    Child("Label_LimitedOffer", button.guaranteed_skin);
                    button.guaranteed_avatar = Widget<UI2DSprite>("GuaranteedAvatar", button.guaranteed_skin);
                    button.Free = Widget<UILabel>("Free", prefab);
                    button.sparks = Child("Sparks", prefab);
                    break;
                case "InventoryMaterial":
                    prefab.AddComponent<BoxCollider>();
                    InventoryItem item = prefab.AddComponent<InventoryItem>();
                    item.label = Widget<UILabel>("Quantity", prefab);
                    item.sprite = Widget<UISprite>("Icon", prefab);
                    // An empty array, so `DrawToWish` has nothing listed to destroy.
                    prefab.AddComponent<DrawToWish>().destroyFromClone = new GameObject[0];
                    break;
                case "InventoryToken":
                    prefab.AddComponent<BoxCollider>();
                    InventoryToken token = prefab.AddComponent<InventoryToken>();
                    token.label = Widget<UILabel>("Quantity", prefab);
                    token.sprite = Widget<UISprite>("Icon", prefab);
                    prefab.AddComponent<DrawToWish>().destroyFromClone = new GameObject[0];
                    break;
            }
        }

        /// <summary>
        /// Children are named with an index suffix: "Color" with a count of 3 gives Color0, Color1
        /// and Color2. A count of 0 gives an empty array.
        /// </summary>
        static GameObject[] HeroChildren(string name, int count, GameObject parent)
        {
            GameObject[] children = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                children[i] = Child(name + i, parent);
            }
            return children;
        }
    }
}
