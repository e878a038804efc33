/*
 * Builds the menus that follow the player's progress. BuildProgressMenus first registers
 * BuildProgressPrefab and BuildCampaignPrefab for the ProgressMenus and Campaign folders. Each of
 * those builders switches on the prefab's name, which matches the part after the folder in the
 * Resources.Load paths used here, and fills that prefab with its component and children. The menu
 * builders then create the feed, the XP bar under the header, the missions and achievements
 * panels, the end-season and level-up popups, the battle log and the Ranking tab's objects;
 * BuildCampaign builds the campaign map and panel. They read header, the tab panels through
 * TabPanel and the active DynamicPanelsController, so the navigation objects must exist first.
 */
using Assets.Scripts.Menus.PanelControllers.Ranking;
using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Folder names that serve both to register the prefab builders and as the prefix of every
        /// Load path: ProgressPrefabs + "/Feed" loads the prefab filled by the "Feed" case of
        /// BuildProgressPrefab.
        /// </summary>
        const string ProgressPrefabs = "ProgressMenus";
        const string CampaignPrefabs = "Campaign";

        /// <summary>
        /// Set by BuildLevelUp to the level-up popup, which is built inactive.
        /// </summary>
        static GameObject popupLevelUp;

        /// <summary>
        /// The menus that follow the player's progress: the news feed, the header's XP bar, the missions and achievements panels
        /// that the header opens, the time left in the season, the end-of-season popups with their rewards and the new season's
        /// rank, the level-up popup (XPController's panelLevelUp) and battle log (closed), and in the Ranking tab the season
        /// leaderboard and the ranks with their rewards.
        /// </summary>
        static partial void BuildProgressMenus()
        {
            // Registered before any builder below calls Resources.Load on these folders.
            Resources.RegisterPrefabs(ProgressPrefabs, BuildProgressPrefab);
            Resources.RegisterPrefabs(CampaignPrefabs, BuildCampaignPrefab);
            BuildFeeds();
            // The XP bar is built first so that the missions panel can keep it as barXP.
            BuildMissions(BuildXPBar());
            BuildAchievements();
            BuildEndSeason();
            BuildLevelUp();
            BuildBattleLog();
            BuildTopRanking();
            BuildRanks();

            GameObject time = Inactive("TimeToEndSeason", null);
            // The label is a child widget, and the object is activated only after the label is
            // assigned.
            time.AddComponent<TimeToEndSeason>().label = Widget<UILabel>("Label", time);
            time.SetActive(true);
        }

        static void BuildFeeds()
        {
            GameObject panel = Inactive("PanelFeeds", null);
            FeedsController feeds = panel.AddComponent<FeedsController>();
            feeds.grid = Widget<UIGrid>("Grid", panel);
            // Loads the "Feed" prefab from the ProgressMenus folder, filled by the matching case
            // of BuildProgressPrefab.
            feeds.feedPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Feed");
            panel.SetActive(true);
        }

        static GameObject BuildXPBar()
        {
            // Parented to the header, so BuildHeader must have run first; a null header throws
            // here.
            GameObject bar = Inactive("BarXP", header.gameObject);
            XPcontroller xp = bar.AddComponent<XPcontroller>();
            xp.xp_level = Widget<UILabel>("Level", bar);
            xp.xp_points = Widget<UILabel>("Points", bar);
            xp.xp_points_max = Widget<UILabel>("PointsMax", bar);
            xp.bar_fill = Widget<UISprite>("Fill", bar);
            bar.SetActive(true);
            return bar;
        }

        static void BuildMissions(GameObject barXP)
        {
            // The panel stays inactive under an active Missions root, and its header button opens
            // it.
            GameObject panel = Inactive("PanelMissions", new GameObject("Missions"));
            PanelMissions missions = panel.AddComponent<PanelMissions>();
            missions.grid = Widget<UIGrid>("Grid", panel);
            missions.mission_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/Mission");
            // The skip popup and the new-mission label start inactive, and the popup's confirm
            // button calls ProceedSkip on the missions panel.
            missions.popupSkipMission = Inactive("PopupSkipMission", panel);
            Button("ButtonConfirm", missions.popupSkipMission, missions, "ProceedSkip");
            missions.newMissionLabel = Inactive("NewMissionLabel", panel);
            missions.barXP = barXP;
            // This appends the missions panel to header.buttons after every button added before
            // it.
            HeaderButton("Button Missions", panel);
        }

        static void BuildAchievements()
        {
            GameObject panel = Inactive("PanelAchievements", new GameObject("Achievements"));
            FillAchievements achievements = panel.AddComponent<FillAchievements>();
            achievements.achievementPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Achievement");
            achievements.scrollView = Widget<UIScrollView>("Scroll", panel);
            // The scroll view gets its own UIPanel and holds the grid, while the two notifications
            // sit directly on the panel.
            achievements.scrollView.gameObject.AddComponent<UIPanel>();
            achievements.grid = Widget<UIGrid>("Grid", achievements.scrollView.gameObject);
            achievements.ChallengeNotification = Widget<UILabel>("ChallengeNotification", panel).gameObject;
            achievements.AvatarNotification = Widget<UILabel>("AvatarNotification", panel).gameObject;
            // No game-services-off buttons are built, so the array is empty.
            achievements.ButtonGameServicesOff = new GameObject[0];
            HeaderButton("Button Achievements", panel);
        }

        static void BuildEndSeason()
        {
            GameObject root = Inactive("EndSeason", null);
            EndSeasonController controller = root.AddComponent<EndSeasonController>();
            // All end-season popups live under panel_end_season. The end-season and new-season
            // popups both point at the reward popup, the reward popup points back at both, and the
            // new-season popup also holds the title container and the panel itself.
            controller.panel_end_season = Inactive("PanelEndSeason", root);
            controller.container_title = Inactive("ContainerTitle", controller.panel_end_season);

            controller.popup_end_season = Inactive("PopupEndSeason", controller.panel_end_season);
            EndSeasonPopup end = controller.popup_end_season.AddComponent<EndSeasonPopup>();
            // The end-season and new-season popups get the same three rank children, RankAvatar,
            // RankElite and RankValue, each under its own popup.
            end.rank_avatar = Widget<UISprite>("RankAvatar", controller.popup_end_season);
            end.rank_elite = Widget<UISprite>("RankElite", controller.popup_end_season);
            end.rank_value = Widget<UILabel>("RankValue", controller.popup_end_season);

            controller.popup_new_season = Inactive("PopupNewSeason", controller.panel_end_season);
            NewSeasonPopup next = controller.popup_new_season.AddComponent<NewSeasonPopup>();
            next.container_title = controller.container_title;
            next.panelEndSeason = controller.panel_end_season;
            next.rank_avatar = Widget<UISprite>("RankAvatar", controller.popup_new_season);
            next.rank_elite = Widget<UISprite>("RankElite", controller.popup_new_season);
            next.rank_value = Widget<UILabel>("RankValue", controller.popup_new_season);

            controller.popup_end_season_reward = Inactive("PopupEndSeasonReward", controller.panel_end_season);
            EndSeasonReward reward = controller.popup_end_season_reward.AddComponent<EndSeasonReward>();
            // The reward popup carries two components. EndSeasonReward holds the reward grid, and
            // EndSeasonReceptors holds the box and gem receptors, each with a counter label.
            EndSeasonReceptors receptors = controller.popup_end_season_reward.AddComponent<EndSeasonReceptors>();
            receptors.receptor_box = Child("ReceptorBox", controller.popup_end_season_reward);
            receptors.receptor_gems = Child("ReceptorGems", controller.popup_end_season_reward);
            receptors.boxCounter = Widget<UILabel>("BoxCounter", receptors.receptor_box);
            receptors.gemsCounter = Widget<UILabel>("GemsCounter", receptors.receptor_gems);
            reward.popupEndSeason = controller.popup_end_season;
            reward.popupNewSeason = controller.popup_new_season;
            reward.container_reward = Child("ContainerReward", controller.popup_end_season_reward);
            reward.label_no_reward = Widget<UILabel>("LabelNoReward", controller.popup_end_season_reward).gameObject;
            reward.grid_rewards = Widget<UIGrid>("Grid", reward.container_reward);
            // Exactly three reward items go into the reward grid, each built by
            // ProgressRewardItem.
            reward.item_1 = ProgressRewardItem("Item1", reward.grid_rewards.gameObject);
            reward.item_2 = ProgressRewardItem("Item2", reward.grid_rewards.gameObject);
            reward.item_3 = ProgressRewardItem("Item3", reward.grid_rewards.gameObject);
            end.popupEndSeasonReward = controller.popup_end_season_reward;
            next.popupEndSeasonReward = controller.popup_end_season_reward;
            root.SetActive(true);
        }

        static void BuildLevelUp()
        {
            // The LevelUp root is active. The popup, kept in popupLevelUp, is built inactive and
            // is not activated here.
            GameObject popup = popupLevelUp = Inactive("PopupLevelUp", new GameObject("LevelUp"));
            LevelUpXP levelUp = popup.AddComponent<LevelUpXP>();
            levelUp.panel_level_up = Inactive("PanelLevelUp", popup);
            // The notification panel inside the popup holds a label, a tap-to-continue child and a
            // box HUD.
            GachaNotificationPanelLevelUp notification = levelUp.panel_level_up.AddComponent<GachaNotificationPanelLevelUp>();
            notification.notification = Widget<UILabel>("Notification", levelUp.panel_level_up);
            notification.tap2continue = Child("TapToContinue", levelUp.panel_level_up);
            notification.boxHUD = Child("BoxHUD", levelUp.panel_level_up);
            levelUp.value_old = Widget<UILabel>("ValueOld", popup);
            levelUp.value_new = Widget<UILabel>("ValueNew", popup);
            levelUp.box_icon = Widget<UISprite>("BoxIcon", popup);
            levelUp.xp_points = Widget<UILabel>("XPPoints", popup);
            levelUp.xp_points_max = Widget<UILabel>("XPPointsMax", popup);
            // The new arena and the next arena each get a Texture and a Name child under their own
            // panel; only the next arena has an UnlockAt label.
            levelUp.newArenaPanel = Child("NewArena", popup);
            levelUp.newArenaTexture = Widget<UITexture>("Texture", levelUp.newArenaPanel);
            levelUp.newArenaName = Widget<UILabel>("Name", levelUp.newArenaPanel);
            levelUp.nextArenaPanel = Child("NextArena", popup);
            levelUp.nextArenaTexture = Widget<UITexture>("Texture", levelUp.nextArenaPanel);
            levelUp.nextArenaName = Widget<UILabel>("Name", levelUp.nextArenaPanel);
            levelUp.unlock_at = Widget<UILabel>("UnlockAt", levelUp.nextArenaPanel);
            // The continue button's ButtonController closes the popup it sits in.
            ButtonController close = Button("ButtonContinue", popup, null, null).gameObject.AddComponent<ButtonController>();
            close.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            close.targetPanel = popup;
        }

        // The battle log opens in the stack of DynamicPanelsController, as its panelBattleLog, and a tapped battle over it in
        // panelBattleLogDetail; their close buttons answer the back key.
        static void BuildBattleLog()
        {
            // FindObjectOfType returns only active objects, so BuildDynamicPanels must already
            // have activated its root. Otherwise panels is null and the next line throws.
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = StackedPanel("PanelBattleLog", panels.MasterFolder);
            PanelBattleLog log = panel.AddComponent<PanelBattleLog>();
            log.scrollView = Child("Scroll", panel);
            log.scrollView.AddComponent<UIScrollView>();
            log.grid = Widget<UIGrid>("Grid", log.scrollView).gameObject;
            log.slotbattle_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/SlotBattleLog");
            log.victories = Widget<UILabel>("Victories", panel);
            log.defeats = Widget<UILabel>("Defeats", panel);
            log.draws = Widget<UILabel>("Draws", panel);
            SocialCloseButton(panel);
            panels.panelBattleLog = panel;

            panels.panelBattleLogDetail = StackedPanel("PanelBattleLogDetail", panels.MasterFolder);
            // The detail panel reuses ProgressBattleLogSlot, the same layout as each SlotBattleLog
            // list prefab, and adds an add-friend button on top.
            SlotBattleLog detail = ProgressBattleLogSlot(panels.panelBattleLogDetail);
            detail.addFriend = Button("ButtonAddFriend", panels.panelBattleLogDetail, null, null).gameObject;
            detail.addFriend.AddComponent<AddFriend>();
            SocialCloseButton(panels.panelBattleLogDetail);
        }

        static void BuildTopRanking()
        {
            // TabPanel("Ranking") resolves to the fifth tab panel, so BuildMenuTabs must have run
            // first.
            GameObject panel = Inactive("PanelTopRanking", TabPanel("Ranking"));
            TopRanking ranking = panel.AddComponent<TopRanking>();
            ranking.useOverlayPlayerProfile = false;
            ranking.slotPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/RankingSlot");
            ranking.scroll = Widget<UIScrollView>("Scroll", panel);
            ranking.scroll.gameObject.AddComponent<UIPanel>();
            ranking.grid = Widget<UIGrid>("Grid", ranking.scroll.gameObject);
            // Loading, Loaded, NoEntries and NotRanked are separate children, one for each state
            // of the leaderboard.
            ranking.loading = Child("Loading", panel);
            ranking.loaded = Child("Loaded", panel);
            ranking.noEntries = Child("NoEntries", panel);
            ranking.notRanked = Child("NotRanked", panel);
            ranking.overlayedProfileParent = Child("OverlayedProfile", panel);
            panel.SetActive(true);
        }

        /// <summary>
        /// The ranks of the season in the Ranking tab: a badge per rank with the player's friends on it, centred on the player's
        /// rank, and the rewards of the centred rank (RankingReward), whose instant reward is claimed once it is reached; and the
        /// list of ranks with the player's highlighted.
        /// </summary>
        static void BuildRanks()
        {
            GameObject panel = Inactive("PanelFriendsRanking", TabPanel("Ranking"));
            PanelFriendsRanking ranks = panel.AddComponent<PanelFriendsRanking>();
            // The scroll gets a UIPanel and a UIScrollView, and its grid a UICenterOnChild, so the
            // badges can settle with one of them centred.
            ranks.scrollView = Child("Scroll", panel);
            ranks.scrollView.AddComponent<UIPanel>();
            ranks.scrollView.AddComponent<UIScrollView>();
            ranks.grid = Widget<UIGrid>("Grid", ranks.scrollView).gameObject;
            ranks.grid.AddComponent<UICenterOnChild>();
            // There are two badge prefabs: Badge, and BadgeElite, whose builder adds no star grid.
            ranks.badge_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/Badge");
            ranks.badge_elite_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/BadgeElite");
            ranks.rank_selected = Child("RankSelected", panel);
            ranks.rewards = Child("Rewards", panel);

            // RankingReward sits on the Rewards child, and its grid holds an instant-reward panel
            // and a season-reward panel.
            RankingReward reward = ranks.rewards.AddComponent<RankingReward>();
            reward.grid = Widget<UIGrid>("Grid", ranks.rewards).gameObject;
            reward.instant_reward_panel = Child("InstantReward", reward.grid);
            reward.instant_reward_label = Widget<UILabel>("Label", reward.instant_reward_panel);
            reward.box_icon = Child("Box", reward.instant_reward_panel);
            reward.box_icon_sprite = reward.box_icon.AddComponent<UISprite>();
            reward.claim_button = Button("ButtonClaim", reward.instant_reward_panel, reward, "ClaimOnClick");
            reward.claimed_notification = Child("Claimed", reward.instant_reward_panel);
            reward.collectable_box = Child("CollectableBox", reward.instant_reward_panel);
            // The collectable box is a GachaBoxCollecting whose box_sprite is its Box child, the
            // same pattern ProgressRewardItem uses.
            reward.collectable_box.AddComponent<GachaBoxCollecting>().box_sprite = Widget<UISprite>("Box", reward.collectable_box);
            reward.season_reward_panel = Child("SeasonReward", reward.grid);
            reward.season_reward_label = Widget<UILabel>("Label", reward.season_reward_panel);
            reward.grid_season_reward = Widget<UIGrid>("Grid", reward.season_reward_panel);
            reward.item_1 = ProgressRewardItem("Item1", reward.grid_season_reward.gameObject);
            reward.item_2 = ProgressRewardItem("Item2", reward.grid_season_reward.gameObject);
            reward.item_3 = ProgressRewardItem("Item3", reward.grid_season_reward.gameObject);
            // The notification, the HUD footer and the gems effect hang off Rewards directly, not
            // off the grid.
            reward.globalNotification = Widget<UILabel>("Notification", ranks.rewards);
            reward.containerHUDFooter = Child("HUDFooter", ranks.rewards);
            reward.gemsFX = Child("GemsFX", ranks.rewards);
            panel.SetActive(true);

            // The list of ranks is a second object in the Ranking tab, with its own scroll, panel
            // and centred grid; its rows come from the FriendRankingRow prefab.
            GameObject list = Inactive("FriendsRanking", TabPanel("Ranking"));
            FriendsRanking rows = list.AddComponent<FriendsRanking>();
            GameObject scroll = Child("Scroll", list);
            scroll.AddComponent<UIPanel>();
            scroll.AddComponent<UIScrollView>();
            rows.grid = Widget<UIGrid>("Grid", scroll).gameObject;
            rows.grid.AddComponent<UICenterOnChild>();
            rows.rowPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/FriendRankingRow");
            list.SetActive(true);
        }

        /// <summary>
        /// The campaign map that the war lobby's PLAY opens while missions remain: the map's camera path with a marker per
        /// mission, the panel (at the top, since it hides the war lobby and the menu) holding CampaignContainerPVE and its
        /// close button, and the panel that receives a claimed reward.
        /// </summary>
        static GameObject BuildCampaign(GameObject lobby)
        {
            // Each campaign mission gets one camera path point and one marker. With three missions
            // the points sit at z 0, 10 and 20 at height 10, and the markers sit below them at
            // height 0. With no missions the path and the Missions parent stay empty.
            int missions = Lanes.Content.CampaignPVE.Count;
            GameObject map = Inactive("WaypointManager", null);
            // The tag must exist in the project's tag list, because Unity throws when an undefined
            // tag is assigned.
            map.tag = "WaypointManager";
            map.AddComponent<SWS.WaypointManager>();
            GameObject path = Child("camera_map", map);
            path.AddComponent<SWS.PathManager>();
            GameObject markers = Child("Missions", map);
            for (int i = 0; i < missions; i++)
            {
                Child("P" + i, path).transform.position = new Vector3(0f, 10f, i * 10f);
                Child("Mission" + i, markers).AddComponent<CampaignMissionMarker>().transform.position = new Vector3(0f, 0f, i * 10f);
            }
            map.SetActive(true);

            GameObject panel = Inactive("PanelCampaign", null);
            PanelCampaign campaign = panel.AddComponent<PanelCampaign>();
            campaign.panelWarlobby = lobby;
            // The campaign panel keeps the war lobby passed in and the whole tabbed menu object.
            campaign.panelMenuGlobal = menuTabs.gameObject;
            CampaignContainerPVE container = Widget<CampaignContainerPVE>("CampaignContainerPVE", panel);
            container.widgetsParent = Child("Widgets", container.gameObject).transform;
            // These three prefabs come from the Campaign folder, and their names match the cases
            // of BuildCampaignPrefab.
            container.dot = Resources.Load<GameObject>(CampaignPrefabs + "/CampaignDot");
            container.botInfo = Resources.Load<GameObject>(CampaignPrefabs + "/CampaignTeam");
            container.prefabMapCameraController = Resources.Load<GameObject>(CampaignPrefabs + "/MapCamera");
            container.headerInfo = Child("HeaderInfo", container.gameObject);
            ButtonController close = Button("ButtonClose", panel, null, null).gameObject.AddComponent<ButtonController>();
            close.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            close.targetPanel = panel;

            // The same precondition applies as in BuildBattleLog: the controller must be active to
            // be found. Each call adds another PanelReceptorReward and replaces
            // panelReceptorReward.
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            panels.panelReceptorReward = StackedPanel("PanelReceptorReward", panels.MasterFolder);
            ReceptorRewardController receptor = panels.panelReceptorReward.AddComponent<ReceptorRewardController>();
            receptor.receptor_box = Child("ReceptorBox", panels.panelReceptorReward);
            receptor.receptor_gems = Child("ReceptorGems", panels.panelReceptorReward);
            receptor.boxCounter = Widget<UILabel>("BoxCounter", receptor.receptor_box);
            receptor.gemsCounter = Widget<UILabel>("GemsCounter", receptor.receptor_gems);
            // Only the campaign panel is returned, still inactive; the map was activated above.
            return panel;
        }

        /// <summary>
        /// Fills a Campaign prefab according to its name; a name with no matching case is left as
        /// loaded.
        /// </summary>
        static void BuildCampaignPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "MapCamera":
                    prefab.AddComponent<Camera>();
                    MapCameraSpring spring = prefab.AddComponent<MapCameraSpring>();
                    int missions = Lanes.Content.CampaignPVE.Count;
                    for (int i = 0; i < missions; i++)
                    {
                        // Spreads the missions evenly from 0 to 1: with five missions the amounts
                        // are 0, 0.25, 0.5, 0.75 and 1. With a single mission the check gives 0
                        // instead of 0 / 0f, which would be NaN.
                        spring.scrollAmounts.Add(missions > 1 ? i / (missions - 1f) : 0f);
                    }
                    prefab.AddComponent<MapCameraController>();
                    break;
                case "CampaignDot":
                    CampaignSlotDot dot = prefab.AddComponent<CampaignSlotDot>();
                    dot.buttons = new GameObject[4];
                    for (int i = 0; i < dot.buttons.Length; i++)
                    {
                        // Button i is named after the Model.Campaign.Status value cast from i, so
                        // dot.buttons lines up with that enum's values 0 to 3.
                        dot.buttons[i] = Button(((Model.Campaign.Status)i).ToString(), prefab, dot, "Click").gameObject;
                    }
                    dot.hero = Child("Hero", prefab);
                    dot.avatar = Widget<UISprite>("Avatar", dot.hero);
                    dot.locker = Child("Locker", dot.hero);
                    break;
                case "CampaignTeam":
                    CampaignSlotTeam team = prefab.AddComponent<CampaignSlotTeam>();
                    team.left_arrow = Child("LeftArrow", prefab);
                    team.right_arrow = Child("RightArrow", prefab);
                    team.gridTeam = Widget<UIGrid>("GridTeam", prefab);
                    for (int i = 0; i < 3; i++)
                    {
                        // Three unit sprites go into the team grid; the component does not store
                        // them.
                        Widget<UI2DSprite>("Unit" + i, team.gridTeam.gameObject);
                    }
                    team.gridRewards = Widget<UIGrid>("GridRewards", prefab);
                    team.rewardItems = new GameObject[3];
                    for (int i = 0; i < team.rewardItems.Length; i++)
                    {
                        team.rewardItems[i] = ProgressRewardItem("Reward" + i, team.gridRewards.gameObject);
                        // Each reward item gets an extra hidden token sprite under the "icon"
                        // child that ProgressRewardItem created. Find depends on that exact name:
                        // with any other name it returns null and the .gameObject access fails.
                        Widget<UISprite>("token", team.rewardItems[i].transform.Find("icon").gameObject).gameObject.SetActive(false);
                    }
                    team.status = new GameObject[4];
                    for (int i = 0; i < team.status.Length; i++)
                    {
                        // status[i] is a child named after Status value i, in the same way as the
                        // dot's buttons.
                        team.status[i] = Child(((Model.Campaign.Status)i).ToString(), prefab);
                    }
                    // Status 0 gets no button. Statuses 1 and 3 get a fight button and status 2 a
                    // claim button; status 3 also gets a label and an inactive tutorial child.
                    Button("buttonFight", team.status[1], team, "FightButton");
                    Button("buttonClaim", team.status[2], team, "ClaimButton");
                    Button("buttonFight", team.status[3], team, "FightButton");
                    Widget<UILabel>("Label", team.status[3]);
                    Inactive("tutorial", team.status[3]);
                    team.tooltip = Inactive("Tooltip", prefab);
                    break;
            }
        }

        static GameObject ProgressRewardItem(string name, GameObject parent)
        {
            // A reward entry made of an amount label, an icon sprite and an inactive collectable
            // box. BuildEndSeason, BuildRanks and the CampaignTeam prefab each build three of
            // them.
            GameObject item = Child(name, parent);
            Widget<UILabel>("amount", item);
            Widget<UISprite>("icon", item);
            GameObject box = Inactive("Collectable_box", item);
            box.AddComponent<GachaBoxCollecting>().box_sprite = Widget<UISprite>("Box", box);
            return item;
        }

        static void BuildProgressPrefab(GameObject prefab)
        {
            // Fills a ProgressMenus prefab according to its name. The cases cover every
            // ProgressMenus Load path in this file, and a name with no case is left unchanged.
            switch (prefab.name)
            {
                case "Feed":
                    PopulateFeed feed = prefab.AddComponent<PopulateFeed>();
                    feed.image = Widget<UITexture>("Image", prefab);
                    feed.icon = Widget<UILabel>("Icon", prefab);
                    feed.title = Widget<UILabel>("Title", prefab);
                    feed.body = Widget<UILabel>("Body", prefab);
                    // The whole feed entry has a single button, which calls OpenURL on
                    // PopulateFeed.
                    Button("Button", prefab, feed, "OpenURL");
                    break;
                case "Mission":
                    ContainerMissionController mission = prefab.AddComponent<ContainerMissionController>();
                    mission.new_notification = Child("NewNotification", prefab);
                    mission.buttonClaim = Button("ButtonClaim", prefab, mission, "Claim").gameObject;
                    mission.buttonNextMission = Button("ButtonNextMission", prefab, mission, "ConfirmSkip").gameObject;
                    // PaidToSkip is itself a button that calls PayToSkip, and it holds the
                    // countdown, the cost and the gems icon as children.
                    mission.container_paid_to_skip = Button("PaidToSkip", prefab, mission, "PayToSkip").gameObject;
                    mission.next_mission_countdown = Widget<UILabel>("Countdown", mission.container_paid_to_skip);
                    mission.cost_to_get_next = Widget<UILabel>("Cost", mission.container_paid_to_skip);
                    mission.icon_gems = Child("IconGems", mission.container_paid_to_skip);
                    mission.label_Completed = Child("LabelCompleted", prefab);
                    mission.mission_info = Widget<UILabel>("Info", prefab);
                    mission.header_mission_sprite = Widget<UI2DSprite>("Header", prefab);
                    mission.amount_progress = Widget<UILabel>("Progress", prefab);
                    mission.progress_completed = Child("ProgressCompleted", prefab);
                    mission.mission_reward = Widget<UISprite>("Reward", prefab);
                    mission.collectable_box = Child("CollectableBox", prefab);
                    mission.collectable_box.AddComponent<GachaBoxCollecting>().box_sprite = Widget<UISprite>("Box", mission.collectable_box);
                    mission.xp_value = Child("XP", prefab);
                    break;
                case "SlotBattleLog":
                    // The list slot gets a BoxCollider on top of the shared layout so it can be
                    // tapped. The detail panel built in BuildBattleLog gets the same layout
                    // without one.
                    prefab.AddComponent<BoxCollider>();
                    ProgressBattleLogSlot(prefab);
                    break;
                case "RankingSlot":
                    prefab.AddComponent<UIWidget>();
                    RankingSlot ranked = prefab.AddComponent<RankingSlot>();
                    ranked.hideOnLoading = new GameObject[0];
                    // The slot's profile is a FillProfileFields on the prefab itself and gets only
                    // the name and rank labels, unlike AccountFields, which also sets gems and
                    // timestamp.
                    ranked.profile = prefab.AddComponent<FillProfileFields>();
                    ranked.profile.labelName = Widget<UILabel>("Name", prefab);
                    ranked.profile.labelRank = Widget<UILabel>("Rank", prefab);
                    ranked.position = Widget<UILabel>("Position", prefab);
                    ranked.prevPosition = Widget<UILabel>("PrevPosition", prefab);
                    ranked.highlight = Child("Highlight", prefab);
                    ranked.loading = Child("Loading", prefab);
                    ranked.button = Button("Button", prefab, null, null);
                    break;
                case "Badge":
                    prefab.AddComponent<BoxCollider>();
                    BadgeLogic badge = prefab.AddComponent<BadgeLogic>();
                    badge.label = Widget<UILabel>("Label", prefab);
                    badge.grid = Widget<UIGrid>("Stars", prefab);
                    // A badge loads BadgeStar and RankFriends from the same folder while it is
                    // being built, so this same method also fills those two prefabs.
                    badge.badge_star_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/BadgeStar");
                    badge.friends_grid = Child("Friends", prefab);
                    badge.friends_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/RankFriends");
                    badge.myRankSelection = Child("MyRank", prefab);
                    badge.flag = Widget<UISprite>("Flag", prefab).gameObject;
                    badge.notification = Child("Notification", prefab);
                    break;
                case "BadgeElite":
                    prefab.AddComponent<BoxCollider>();
                    BadgeEliteLogic elite = prefab.AddComponent<BadgeEliteLogic>();
                    elite.label = Widget<UILabel>("Label", prefab);
                    elite.friends_grid = Child("Friends", prefab);
                    elite.friends_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/RankFriends");
                    elite.myRankSelection = Child("MyRank", prefab);
                    elite.flag = Widget<UISprite>("Flag", prefab).gameObject;
                    break;
                case "BadgeStar":
                    // A star is only an inactive "won" child.
                    Inactive("won", prefab);
                    break;
                case "RankFriends":
                    AnimationFriendsController friends = prefab.AddComponent<AnimationFriendsController>();
                    friends.friendname = Widget<UILabel>("Name", prefab);
                    // There are five friend slots, each an AnimationFriendsLogic child stored as
                    // its GameObject.
                    friends.friend1 = Widget<AnimationFriendsLogic>("Friends1", prefab).gameObject;
                    friends.friend2 = Widget<AnimationFriendsLogic>("Friends2", prefab).gameObject;
                    friends.friend3 = Widget<AnimationFriendsLogic>("Friends3", prefab).gameObject;
                    friends.friend4 = Widget<AnimationFriendsLogic>("Friends4", prefab).gameObject;
                    friends.friend5 = Widget<AnimationFriendsLogic>("Friends5", prefab).gameObject;
                    break;
                case "FriendRankingRow":
                    FriendRankingRow row = prefab.AddComponent<FriendRankingRow>();
                    row.rank = Widget<UILabel>("Rank", prefab);
                    row.rankSprite = Widget<UISprite>("RankSprite", prefab);
                    row.highlight = Child("Highlight", prefab);
                    break;
                case "Achievement":
                    prefab.AddComponent<UIWidget>();
                    // UIDragScrollView passes a drag on the entry to the scroll view that holds
                    // it.
                    prefab.AddComponent<UIDragScrollView>();
                    AchievementWidgetController widget = prefab.AddComponent<AchievementWidgetController>();
                    widget.image = Widget<UISprite>("Image", prefab);
                    widget.nameLabel = Widget<UILabel>("Name", prefab);
                    widget.conditionLabel = Widget<UILabel>("Condition", prefab);
                    widget.progressLabel = Widget<UILabel>("Progress", prefab);
                    widget.progressBar = Widget<UISprite>("ProgressBar", prefab);
                    widget.rewardType = Widget<UISprite>("RewardType", prefab);
                    widget.rewardAmount = Widget<UILabel>("RewardAmount", prefab);
                    widget.avatar = Child("Avatar", prefab);
                    widget.inProgress = Child("InProgress", prefab);
                    widget.claimButton = Button("ButtonClaim", prefab, widget, "Claim").gameObject;
                    widget.completed = Child("Completed", prefab);
                    widget.info = Child("Info", prefab);
                    widget.reward = Child("Reward", prefab);
                    widget.claimableUnseen = Child("ClaimableUnseen", prefab);
                    break;
            }
        }

        static SlotBattleLog ProgressBattleLogSlot(GameObject go)
        {
            // Builds the shared battle-result layout: both players' points, totems and surrender
            // markers, the victory, defeat and draw bases, the date and the result label. It
            // returns the SlotBattleLog so the detail panel can add its button.
            SlotBattleLog slot = go.AddComponent<SlotBattleLog>();
            slot.points_left = Widget<UILabel>("PointsLeft", go);
            slot.points_right = Widget<UILabel>("PointsRight", go);
            slot.my_totem = Child("MyTotem", go);
            slot.enemy_totem = Child("EnemyTotem", go);
            slot.player_surrender = Child("PlayerSurrender", go);
            slot.enemy_surrender = Child("EnemySurrender", go);
            slot.container_player_left = ProgressBattleLogPlayer("PlayerLeft", go);
            slot.container_player_right = ProgressBattleLogPlayer("PlayerRight", go);
            slot.base_victory = Child("BaseVictory", go);
            slot.base_defeat = Child("BaseDefeat", go);
            slot.base_draw = Child("BaseDraw", go);
            slot.date = Widget<UILabel>("Date", go);
            slot.label_result = Widget<UILabel>("Result", go);
            return slot;
        }

        static GameObject ProgressBattleLogPlayer(string name, GameObject parent)
        {
            // Builds one side of a battle: a container with BattleLogContainerPlayer and its name,
            // rank, flag and details children. It returns the container rather than the component,
            // because the slot's player fields take GameObjects.
            GameObject container = Child(name, parent);
            BattleLogContainerPlayer player = container.AddComponent<BattleLogContainerPlayer>();
            player.playerName = Widget<UILabel>("Name", container);
            player.rank = Widget<UILabel>("Rank", container);
            player.flag = Widget<UISprite>("Flag", container);
            player.details = Child("Details", container);
            return container;
        }
    }
}
