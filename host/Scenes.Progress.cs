using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        const string ProgressPrefabs = "ProgressMenus";

        /// <summary>
        /// The menus that follow the player's progress: the news feed, the missions and achievements panels (closed), the time left
        /// in the season, the end-of-season popups with their rewards and the new season's rank, and the level-up popup,
        /// battle log and season leaderboard (closed).
        /// </summary>
        static partial void BuildProgressMenus()
        {
            Resources.RegisterPrefabs(ProgressPrefabs, BuildProgressPrefab);
            BuildFeeds();
            BuildMissions();
            BuildAchievements();
            BuildEndSeason();
            BuildLevelUp();
            BuildBattleLog();
            BuildTopRanking();

            GameObject time = Inactive("TimeToEndSeason", null);
            time.AddComponent<TimeToEndSeason>().label = Widget<UILabel>("Label", time);
            time.SetActive(true);
        }

        static void BuildFeeds()
        {
            GameObject panel = Inactive("PanelFeeds", null);
            FeedsController feeds = panel.AddComponent<FeedsController>();
            feeds.grid = Widget<UIGrid>("Grid", panel);
            feeds.feedPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Feed");
            panel.SetActive(true);
        }

        static void BuildMissions()
        {
            GameObject panel = Inactive("PanelMissions", new GameObject("Missions"));
            PanelMissions missions = panel.AddComponent<PanelMissions>();
            missions.grid = Widget<UIGrid>("Grid", panel);
            missions.mission_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/Mission");
            missions.popupSkipMission = Inactive("PopupSkipMission", panel);
            missions.newMissionLabel = Inactive("NewMissionLabel", panel);
            missions.barXP = Inactive("BarXP", panel);
        }

        static void BuildAchievements()
        {
            GameObject panel = Inactive("PanelAchievements", new GameObject("Achievements"));
            FillAchievements achievements = panel.AddComponent<FillAchievements>();
            achievements.achievementPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Achievement");
            achievements.scrollView = Widget<UIScrollView>("Scroll", panel);
            achievements.scrollView.gameObject.AddComponent<UIPanel>();
            achievements.grid = Widget<UIGrid>("Grid", achievements.scrollView.gameObject);
            achievements.ChallengeNotification = Widget<UILabel>("ChallengeNotification", panel).gameObject;
            achievements.AvatarNotification = Widget<UILabel>("AvatarNotification", panel).gameObject;
            achievements.ButtonGameServicesOff = new GameObject[0];
        }

        static void BuildEndSeason()
        {
            GameObject root = Inactive("EndSeason", null);
            EndSeasonController controller = root.AddComponent<EndSeasonController>();
            controller.panel_end_season = Inactive("PanelEndSeason", root);
            controller.container_title = Inactive("ContainerTitle", controller.panel_end_season);

            controller.popup_end_season = Inactive("PopupEndSeason", controller.panel_end_season);
            EndSeasonPopup end = controller.popup_end_season.AddComponent<EndSeasonPopup>();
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
            reward.item_1 = ProgressRewardItem("Item1", reward.grid_rewards.gameObject);
            reward.item_2 = ProgressRewardItem("Item2", reward.grid_rewards.gameObject);
            reward.item_3 = ProgressRewardItem("Item3", reward.grid_rewards.gameObject);
            end.popupEndSeasonReward = controller.popup_end_season_reward;
            next.popupEndSeasonReward = controller.popup_end_season_reward;
            root.SetActive(true);
        }

        static void BuildLevelUp()
        {
            GameObject popup = Inactive("PopupLevelUp", new GameObject("LevelUp"));
            LevelUpXP levelUp = popup.AddComponent<LevelUpXP>();
            levelUp.panel_level_up = Inactive("PanelLevelUp", popup);
            GachaNotificationPanelLevelUp notification = levelUp.panel_level_up.AddComponent<GachaNotificationPanelLevelUp>();
            notification.notification = Widget<UILabel>("Notification", levelUp.panel_level_up);
            notification.tap2continue = Child("TapToContinue", levelUp.panel_level_up);
            notification.boxHUD = Child("BoxHUD", levelUp.panel_level_up);
            levelUp.value_old = Widget<UILabel>("ValueOld", popup);
            levelUp.value_new = Widget<UILabel>("ValueNew", popup);
            levelUp.box_icon = Widget<UISprite>("BoxIcon", popup);
            levelUp.xp_points = Widget<UILabel>("XPPoints", popup);
            levelUp.xp_points_max = Widget<UILabel>("XPPointsMax", popup);
            levelUp.newArenaPanel = Child("NewArena", popup);
            levelUp.newArenaTexture = Widget<UITexture>("Texture", levelUp.newArenaPanel);
            levelUp.newArenaName = Widget<UILabel>("Name", levelUp.newArenaPanel);
            levelUp.nextArenaPanel = Child("NextArena", popup);
            levelUp.nextArenaTexture = Widget<UITexture>("Texture", levelUp.nextArenaPanel);
            levelUp.nextArenaName = Widget<UILabel>("Name", levelUp.nextArenaPanel);
            levelUp.unlock_at = Widget<UILabel>("UnlockAt", levelUp.nextArenaPanel);
        }

        // The battle log opens in the stack of DynamicPanelsController, as its panelBattleLog.
        static void BuildBattleLog()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = Inactive("PanelBattleLog", panels.MasterFolder);
            panel.AddComponent<UIPanel>();
            panel.AddComponent<PanelChangeDepth>();
            PanelBattleLog log = panel.AddComponent<PanelBattleLog>();
            log.scrollView = Child("Scroll", panel);
            log.scrollView.AddComponent<UIScrollView>();
            log.grid = Widget<UIGrid>("Grid", log.scrollView).gameObject;
            log.slotbattle_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/SlotBattleLog");
            log.victories = Widget<UILabel>("Victories", panel);
            log.defeats = Widget<UILabel>("Defeats", panel);
            log.draws = Widget<UILabel>("Draws", panel);
            panels.panelBattleLog = panel;
        }

        static void BuildTopRanking()
        {
            GameObject panel = Inactive("PanelTopRanking", new GameObject("Ranking"));
            TopRanking ranking = panel.AddComponent<TopRanking>();
            ranking.useOverlayPlayerProfile = false;
            ranking.slotPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/RankingSlot");
            ranking.scroll = Widget<UIScrollView>("Scroll", panel);
            ranking.scroll.gameObject.AddComponent<UIPanel>();
            ranking.grid = Widget<UIGrid>("Grid", ranking.scroll.gameObject);
            ranking.loading = Child("Loading", panel);
            ranking.loaded = Child("Loaded", panel);
            ranking.noEntries = Child("NoEntries", panel);
            ranking.notRanked = Child("NotRanked", panel);
            ranking.overlayedProfileParent = Child("OverlayedProfile", panel);
        }

        static GameObject ProgressRewardItem(string name, GameObject parent)
        {
            GameObject item = Child(name, parent);
            Widget<UILabel>("amount", item);
            Widget<UISprite>("icon", item);
            GameObject box = Inactive("Collectable_box", item);
            box.AddComponent<GachaBoxCollecting>().box_sprite = Widget<UISprite>("Box", box);
            return item;
        }

        static void BuildProgressPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "Feed":
                    PopulateFeed feed = prefab.AddComponent<PopulateFeed>();
                    feed.image = Widget<UITexture>("Image", prefab);
                    feed.icon = Widget<UILabel>("Icon", prefab);
                    feed.title = Widget<UILabel>("Title", prefab);
                    feed.body = Widget<UILabel>("Body", prefab);
                    break;
                case "Mission":
                    ContainerMissionController mission = prefab.AddComponent<ContainerMissionController>();
                    mission.new_notification = Child("NewNotification", prefab);
                    mission.buttonClaim = Widget<BoxCollider>("ButtonClaim", prefab).gameObject;
                    mission.buttonClaim.AddComponent<UIButton>();
                    mission.buttonNextMission = Child("ButtonNextMission", prefab);
                    mission.container_paid_to_skip = Child("PaidToSkip", prefab);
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
                    SlotBattleLog slot = prefab.AddComponent<SlotBattleLog>();
                    slot.points_left = Widget<UILabel>("PointsLeft", prefab);
                    slot.points_right = Widget<UILabel>("PointsRight", prefab);
                    slot.my_totem = Child("MyTotem", prefab);
                    slot.enemy_totem = Child("EnemyTotem", prefab);
                    slot.player_surrender = Child("PlayerSurrender", prefab);
                    slot.enemy_surrender = Child("EnemySurrender", prefab);
                    slot.container_player_left = ProgressBattleLogPlayer("PlayerLeft", prefab);
                    slot.container_player_right = ProgressBattleLogPlayer("PlayerRight", prefab);
                    slot.base_victory = Child("BaseVictory", prefab);
                    slot.base_defeat = Child("BaseDefeat", prefab);
                    slot.base_draw = Child("BaseDraw", prefab);
                    slot.date = Widget<UILabel>("Date", prefab);
                    slot.label_result = Widget<UILabel>("Result", prefab);
                    break;
                case "RankingSlot":
                    prefab.AddComponent<UIWidget>();
                    RankingSlot ranked = prefab.AddComponent<RankingSlot>();
                    ranked.hideOnLoading = new GameObject[0];
                    ranked.profile = prefab.AddComponent<FillProfileFields>();
                    ranked.profile.labelName = Widget<UILabel>("Name", prefab);
                    ranked.profile.labelRank = Widget<UILabel>("Rank", prefab);
                    ranked.position = Widget<UILabel>("Position", prefab);
                    ranked.prevPosition = Widget<UILabel>("PrevPosition", prefab);
                    ranked.highlight = Child("Highlight", prefab);
                    ranked.loading = Child("Loading", prefab);
                    ranked.button = Widget<UIButton>("Button", prefab);
                    break;
                case "Achievement":
                    prefab.AddComponent<UIWidget>();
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
                    widget.claimButton = Child("ButtonClaim", prefab);
                    widget.completed = Child("Completed", prefab);
                    widget.info = Child("Info", prefab);
                    widget.reward = Child("Reward", prefab);
                    widget.claimableUnseen = Child("ClaimableUnseen", prefab);
                    break;
            }
        }

        static GameObject ProgressBattleLogPlayer(string name, GameObject parent)
        {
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
