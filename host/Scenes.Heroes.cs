using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        const string HeroPrefabs = "HeroMenus";

        /// <summary>
        /// The menus where heroes are looked after and boxes and gems are bought: the team editor and its hero cards,
        /// the box shop and its purchase popup, the gems store button and its popups, the gacha altar, and the ad and
        /// in-app purchase managers they call.
        /// </summary>
        static partial void BuildHeroMenus()
        {
            Resources.RegisterPrefabs(HeroPrefabs, BuildHeroPrefab);
            if (Object.FindObjectOfType<LabelsManager>() == null)
            {
                GameObject header = HeroInactive("Header", null);
                LabelsManager labels = header.AddComponent<LabelsManager>();
                labels.header_gems = HeroWidget<UILabel>("LabelGems", header);
                labels.header_joker_tokens = HeroWidget<UILabel>("LabelJokers", header);
                labels.header_username = HeroWidget<UILabel>("LabelUsername", header);
                header.SetActive(true);
            }
            if (Object.FindObjectOfType<CurrentServerTime>() == null)
            {
                new GameObject("CurrentServerTime").AddComponent<CurrentServerTime>();
            }
            new GameObject("AdsController").AddComponent<AdsController>();
            new GameObject("IAPManager").AddComponent<IAPManager>();
            BuildIAPPopups();
            BuildGemsButton();
            BuildHeroProfile();
            BuildEditTeam();
            BuildShop();
            BuildGacha();
        }

        static void BuildIAPPopups()
        {
            GameObject root = HeroInactive("IAPpopups", null);
            IAPpopups popups = root.AddComponent<IAPpopups>();
            popups.popup = HeroInactive("Popup", root);
            popups.waiting = HeroInactive("Waiting", popups.popup);
            popups.succed = HeroInactive("Succeed", popups.popup);
            popups.fail = HeroInactive("Fail", popups.popup);
            popups.label_error = HeroWidget<UILabel>("LabelError", popups.fail);
            popups.value_gems = HeroWidget<UILabel>("LabelGems", popups.succed);
            popups.clanReward = HeroInactive("ClanReward", popups.succed);
            popups.clanBanner = HeroWidget<ClanBanner>("ClanBanner", popups.clanReward);
            root.SetActive(true);
        }

        static void BuildGemsButton()
        {
            GameObject button = HeroInactive("ShopGemsButton", null);
            button.AddComponent<BoxCollider>();
            ShopGemsButton gems = button.AddComponent<ShopGemsButton>();
            gems.icon_gems = HeroWidget<UISprite>("IconGems", button);
            gems.label_amount = HeroWidget<UILabel>("LabelAmount", button);
            gems.label_cost = HeroWidget<UILabel>("LabelCost", button);
            gems.sticker = HeroInactive("Sticker", button);
            HeroWidget<UILabel>("text", gems.sticker);
            gems.sparks = HeroInactive("Sparks", button);
            button.SetActive(true);
        }

        // A hero's profile with its training container: start, wait, collect; the hero shown is CurrentHero.id.
        static void BuildHeroProfile()
        {
            GameObject root = HeroInactive("PanelProfileHero", null);
            PanelProfileHeroManager manager = root.AddComponent<PanelProfileHeroManager>();
            manager.panelHeader = HeroChild("Header", root);
            manager.panelLocked = HeroInactive("PanelLocked", root);
            manager.panelSponsoredProfile = HeroInactive("PanelSponsored", root);
            manager.containerOptNavigations = HeroChild("Navigation", root);
            manager.back_button = HeroChild("ButtonBack", root);
            manager.popupUpgradeCompleted = HeroInactive("PopupUpgradeCompleted", root);
            manager.popupTrainingBusy = HeroInactive("PopupTrainingBusy", root);
            manager.popupAbilityUpgradeCompleted = HeroInactive("PopupAbilityUpgradeCompleted", root);
            manager.panelProfileHero = HeroInactive("PanelProfile", root);

            GameObject panel = HeroInactive("ContainerHeroLevel", manager.panelProfileHero);
            ContainerHeroLevel level = panel.AddComponent<ContainerHeroLevel>();
            level.popupTrainingBusy = manager.popupTrainingBusy;
            level.current_level = HeroWidget<UILabel>("Level", panel);
            level.grid_stats = HeroWidget<UIGrid>("GridStats", panel);
            level.stats_prefab = Resources.Load<GameObject>(HeroPrefabs + "/HeroStat");
            level.max_level_panel = HeroInactive("MaxLevel", panel);
            level.notificationButtonLevelup = HeroChild("Notification", panel);
            level.containerUpgrade = HeroChild("ContainerUpgrade", panel);
            level.content_bar = HeroChild("Bar", level.containerUpgrade);
            level.bar_fill = HeroWidget<UISprite>("Fill", level.content_bar);
            level.cost_value = HeroWidget<UILabel>("Cost", level.containerUpgrade);
            level.token_icon = HeroWidget<UISprite>("TokenIcon", level.containerUpgrade);
            level.upgradeTime = HeroWidget<UILabel>("UpgradeTime", level.containerUpgrade);
            UIButton levelUp = HeroWidget<BoxCollider>("ButtonLevelUp", level.containerUpgrade).gameObject.AddComponent<UIButton>();
            levelUp.onClick.Add(new EventDelegate(level.OnButtonUpgradePressed));
            level.buttonLevelup = levelUp.gameObject;
            level.buttonSpeedup = HeroInactive("ButtonSpeedUp", panel);
            level.buttonSpeedup.AddComponent<BoxCollider>();
            level.buttonSpeedup.AddComponent<UIButton>().onClick.Add(new EventDelegate(level.OnButtonSpeedUpPressed));
            level.remaining_time_upgrade = HeroWidget<UILabel>("RemainingTime", level.buttonSpeedup);
            level.remaining_time_upgrade.gameObject.AddComponent<TimerHeroUpgrade>();
            CostSpeedUp speedUpCost = HeroWidget<UILabel>("Cost", level.buttonSpeedup).gameObject.AddComponent<CostSpeedUp>();
            speedUpCost.gemsIcon = HeroChild("IconGems", level.buttonSpeedup);
            panel.SetActive(true);

            PopupUpgradeAbilityComplete complete = manager.popupAbilityUpgradeCompleted.AddComponent<PopupUpgradeAbilityComplete>();
            complete.icon = HeroWidget<UITexture>("Icon", manager.popupAbilityUpgradeCompleted);
            complete.icon_base = HeroChild("IconBase", manager.popupAbilityUpgradeCompleted);
            complete.level_value = HeroWidget<UILabel>("Level", manager.popupAbilityUpgradeCompleted);
            complete.avatar = HeroWidget<UI2DSprite>("Avatar", manager.popupAbilityUpgradeCompleted);
            complete.grid_stats = HeroWidget<UIGrid>("GridStats", manager.popupAbilityUpgradeCompleted);
            complete.stat_prefab = level.stats_prefab;

            GameObject ability = HeroInactive("ContainerHeroPowerup", manager.panelProfileHero);
            ContainerHeroPowerup powerup = ability.AddComponent<ContainerHeroPowerup>();
            powerup.title_label = HeroWidget<UILabel>("Title", ability);
            powerup.current_level = HeroWidget<UILabel>("Level", ability);
            powerup.NeedsHeroLevel = HeroWidget<UILabel>("NeedsHeroLevel", ability);
            powerup.icon = HeroWidget<UITexture>("Icon", ability);
            powerup.icon_tooltip = HeroWidget<Tooltip>("IconTooltip", ability);
            powerup.grid_stats = HeroWidget<UIGrid>("GridStats", ability);
            powerup.stats_prefab = level.stats_prefab;
            powerup.max_level_panel = HeroInactive("MaxLevel", ability);
            powerup.notificationButtonLevelup = HeroChild("Notification", ability);
            powerup.containerUpgrade = HeroChild("ContainerUpgrade", ability);
            powerup.content_bar = HeroChild("Bar", powerup.containerUpgrade);
            powerup.bar_fill = HeroWidget<UISprite>("Fill", powerup.content_bar);
            powerup.cost_value = HeroWidget<UILabel>("Cost", powerup.containerUpgrade);
            powerup.material_icon = HeroWidget<UISprite>("MaterialIcon", powerup.containerUpgrade);
            UIButton abilityUp = HeroWidget<BoxCollider>("ButtonLevelUp", powerup.containerUpgrade).gameObject.AddComponent<UIButton>();
            abilityUp.onClick.Add(new EventDelegate(powerup.OnButtonUpgradePressed));
            powerup.buttonLevelup = abilityUp.gameObject;
            ability.SetActive(true);
        }

        static void BuildEditTeam()
        {
            GameObject panel = HeroInactive("PanelEditTeam", null);
            PanelEditTeam team = panel.AddComponent<PanelEditTeam>();
            team.Container_Height = HeroWidget<UIWidget>("ContainerHeight", panel);
            team.HeroCardPrefab = Resources.Load<GameObject>(HeroPrefabs + "/HeroCard");
            team.scroll = HeroWidget<UIScrollView>("Scroll", panel);
            team.table = HeroWidget<UITable>("Table", team.scroll.gameObject);
            team.grid_invokers = HeroWidget<UIGrid>("Line Totems", team.table.gameObject);
            team.grid_heroes = HeroWidget<UIGrid>("Line Heroes", team.table.gameObject);
            team.grid_titans = HeroWidget<UIGrid>("Line Titans", team.table.gameObject);
            team.teamSlots = HeroChild("TeamSlots", panel);
            team.grid_team = HeroWidget<UIGrid>("GridTeam", team.teamSlots);
        }

        static void BuildShop()
        {
            GameObject panel = HeroInactive("PanelShop", null);
            ShopController shop = panel.AddComponent<ShopController>();
            shop.ScrollTabs = HeroWidget<UIScrollView>("ScrollTabs", panel);
            shop.grid_items = HeroWidget<UIGrid>("GridItems", shop.ScrollTabs.gameObject);
            shop.gridGems = HeroChild("GridGems", shop.ScrollTabs.gameObject).transform;
            shop.shop_button_prefab = Resources.Load<GameObject>(HeroPrefabs + "/ShopButton");
            shop.panelAltar = HeroChild("PanelAltar", panel);
            GameObject popup = HeroChild("ShopItemPopup", panel);
            shop.shopItemCtrl = popup.AddComponent<ShopItemCtrl>();
            shop.shopItemCtrl.box_icon = HeroWidget<UISprite>("BoxIcon", popup);
            shop.shopItemCtrl.title = HeroWidget<UILabel>("Title", popup);
            shop.shopItemCtrl.description = HeroWidget<UILabel>("Description", popup);
            shop.shopItemCtrl.cost = HeroWidget<UILabel>("Cost", popup);
            HeroWidget<BoxCollider>("ButtonBuy", popup).gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(shop.shopItemCtrl.OnButtonBuy));
        }

        static void BuildGacha()
        {
            GameObject panel = HeroInactive("PanelGatcha", null);
            GameObject altar = HeroChild("Gatcha3D", panel);
            GameObject box = HeroChild("Box", panel);
            box.AddComponent<BoxCollider>();
            GameObject end = HeroChild("EndPosition", panel);
            GachaController gacha = panel.AddComponent<GachaController>();
            gacha.gatcha3d = altar.AddComponent<Animator>();
            gacha.panelGatcha = panel;
            gacha.gatcha_box = altar;
            HeroChild("box", altar);
            gacha.gatchaBoxDragDrop = box.AddComponent<GatchaBoxDragDropItem>();
            gacha.endpos_collider = end.AddComponent<BoxCollider>();
            gacha.title = HeroWidget<UILabel>("Title", panel);
            gacha.boxesNum = HeroWidget<UILabel>("BoxesNum", panel);
            gacha.arrow = HeroChild("Arrow", panel);
            gacha.dragToOpen = HeroChild("DragToOpen", panel);
            gacha.boxesUI = HeroChild("BoxesUI", panel);
            gacha.boxes = new GameObject[3];
            for (int i = 0; i < gacha.boxes.Length; i++)
            {
                gacha.boxes[i] = HeroWidget<UISprite>("Box" + i, gacha.boxesUI).gameObject;
            }
            gacha.tap_to_continue = HeroInactive("TapToContinue", panel);
            gacha.panelNewHeroUnlocked = HeroInactive("PanelNewHeroUnlocked", panel);
            gacha.rewardHeroUnlockAnchor = HeroChild("RewardHeroUnlockAnchor", panel).transform;
            gacha.rewardAnchors = new Transform[6];
            for (int i = 0; i < gacha.rewardAnchors.Length; i++)
            {
                gacha.rewardAnchors[i] = HeroChild("RewardAnchor" + i, panel).transform;
            }
        }

        // The prefabs these menus instantiate: a hero card of the team editor and a box button of the shop.
        static void BuildHeroPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "HeroCard":
                    prefab.AddComponent<BoxCollider>();
                    HeroCardManager card = prefab.AddComponent<HeroCardManager>();
                    prefab.AddComponent<HeroCardDragDrop>();
                    card.container_hero_data = HeroChild("HeroData", prefab);
                    card.avatar = HeroWidget<UISprite>("Avatar", prefab);
                    card.atlasBW = HeroWidget<UIAtlas>("AtlasBW", prefab);
                    card.atlasColor = HeroWidget<UIAtlas>("AtlasColor", prefab);
                    card.unit_category_icon = HeroWidget<UISprite>("CategoryIcon", card.container_hero_data);
                    card.levelValue = HeroWidget<UILabel>("Level", card.container_hero_data);
                    card.containerBar = HeroChild("Bar", card.container_hero_data);
                    card.bar_fill = HeroWidget<UISprite>("Fill", card.containerBar);
                    card.tks_quantity = HeroWidget<UILabel>("Tokens", card.containerBar);
                    card.token_icon = HeroWidget<UISprite>("TokenIcon", card.containerBar);
                    card.maxLevelLabel = HeroChild("MaxLevel", card.container_hero_data);
                    card.new_Notification = HeroChild("New", prefab);
                    card.upgrade_Notification = HeroChild("Upgrade", prefab);
                    card.readyEffect = HeroChild("Ready", prefab);
                    card.locked = HeroChild("Locked", prefab);
                    card.tooltip = HeroChild("Tooltip", prefab);
                    card.tooltip_text = HeroWidget<UILabel>("Text", card.tooltip);
                    card.sponsoredTimer = HeroWidget<UILabel>("SponsoredTimer", prefab);
                    card.card_background = HeroChildren("Background", 2, prefab);
                    card.frame_rarity = HeroChildren("Frame", 4, prefab);
                    card.sponsored_background = HeroChildren("Sponsored", 3, prefab);
                    break;
                case "HeroStat":
                    prefab.AddComponent<UILabel>();
                    prefab.AddComponent<Tooltip>();
                    StatController stat = prefab.AddComponent<StatController>();
                    stat.upgrade = HeroChild("upgrade", prefab);
                    stat.upgrade.AddComponent<UILabel>();
                    stat.arrows_upgrade = HeroChild("arrows", prefab);
                    HeroWidget<UISprite>("icon", prefab);
                    break;
                case "ShopButton":
                    prefab.AddComponent<BoxCollider>();
                    ShopButtonCtrl button = prefab.AddComponent<ShopButtonCtrl>();
                    button.box_icon = HeroWidget<UISprite>("BoxIcon", prefab);
                    button.title = HeroWidget<UILabel>("Title", prefab);
                    button.short_description = HeroWidget<UILabel>("Description", prefab);
                    button.cost = HeroWidget<UILabel>("Cost", prefab);
                    button.timer = HeroWidget<UILabel>("Timer", prefab);
                    button.buttonColorBase = HeroWidget<UISprite>("ColorBase", prefab);
                    button.botonGradient = HeroWidget<UISprite>("Gradient", prefab);
                    button.atlasBW = HeroWidget<UIAtlas>("AtlasBW", prefab);
                    button.notification = HeroWidget<UILabel>("Notification", prefab);
                    button.limitedOfferSticker = HeroChild("LimitedOffer", prefab);
                    button.limited_offer_timer = HeroWidget<UILabel>("LimitedOfferTimer", prefab);
                    button.guaranteed_skin = HeroChild("GuaranteedSkin", prefab);
                    HeroChild("Label_LimitedOffer", button.guaranteed_skin);
                    button.guaranteed_avatar = HeroWidget<UI2DSprite>("GuaranteedAvatar", button.guaranteed_skin);
                    button.Free = HeroWidget<UILabel>("Free", prefab);
                    button.sparks = HeroChild("Sparks", prefab);
                    break;
            }
        }

        static GameObject[] HeroChildren(string name, int count, GameObject parent)
        {
            GameObject[] children = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                children[i] = HeroChild(name + i, parent);
            }
            return children;
        }

        static T HeroWidget<T>(string name, GameObject parent) where T : Component
        {
            return HeroChild(name, parent).AddComponent<T>();
        }

        static GameObject HeroChild(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A GameObject built inactive, so that its components wake once their references are set, as in a scene.
        static GameObject HeroInactive(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }
    }
}
