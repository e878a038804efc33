using UnityEngine;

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

            GameObject time = ProgressInactive("TimeToEndSeason", null);
            time.AddComponent<TimeToEndSeason>().label = ProgressWidget<UILabel>("Label", time);
            time.SetActive(true);
        }

        static void BuildFeeds()
        {
            GameObject panel = ProgressInactive("PanelFeeds", null);
            FeedsController feeds = panel.AddComponent<FeedsController>();
            feeds.grid = ProgressWidget<UIGrid>("Grid", panel);
            feeds.feedPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Feed");
            panel.SetActive(true);
        }

        static void BuildMissions()
        {
            GameObject panel = ProgressInactive("PanelMissions", new GameObject("Missions"));
            PanelMissions missions = panel.AddComponent<PanelMissions>();
            missions.grid = ProgressWidget<UIGrid>("Grid", panel);
            missions.mission_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/Mission");
            missions.popupSkipMission = ProgressInactive("PopupSkipMission", panel);
            missions.newMissionLabel = ProgressInactive("NewMissionLabel", panel);
            missions.barXP = ProgressInactive("BarXP", panel);
        }

        static void BuildAchievements()
        {
            GameObject panel = ProgressInactive("PanelAchievements", new GameObject("Achievements"));
            FillAchievements achievements = panel.AddComponent<FillAchievements>();
            achievements.achievementPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/Achievement");
            achievements.scrollView = ProgressWidget<UIScrollView>("Scroll", panel);
            achievements.scrollView.gameObject.AddComponent<UIPanel>();
            achievements.grid = ProgressWidget<UIGrid>("Grid", achievements.scrollView.gameObject);
            achievements.ChallengeNotification = ProgressWidget<UILabel>("ChallengeNotification", panel).gameObject;
            achievements.AvatarNotification = ProgressWidget<UILabel>("AvatarNotification", panel).gameObject;
            achievements.ButtonGameServicesOff = new GameObject[0];
        }

        static void BuildEndSeason()
        {
            GameObject root = ProgressInactive("EndSeason", null);
            EndSeasonController controller = root.AddComponent<EndSeasonController>();
            controller.panel_end_season = ProgressInactive("PanelEndSeason", root);
            controller.container_title = ProgressInactive("ContainerTitle", controller.panel_end_season);

            controller.popup_end_season = ProgressInactive("PopupEndSeason", controller.panel_end_season);
            EndSeasonPopup end = controller.popup_end_season.AddComponent<EndSeasonPopup>();
            end.rank_avatar = ProgressWidget<UISprite>("RankAvatar", controller.popup_end_season);
            end.rank_elite = ProgressWidget<UISprite>("RankElite", controller.popup_end_season);
            end.rank_value = ProgressWidget<UILabel>("RankValue", controller.popup_end_season);

            controller.popup_new_season = ProgressInactive("PopupNewSeason", controller.panel_end_season);
            NewSeasonPopup next = controller.popup_new_season.AddComponent<NewSeasonPopup>();
            next.container_title = controller.container_title;
            next.panelEndSeason = controller.panel_end_season;
            next.rank_avatar = ProgressWidget<UISprite>("RankAvatar", controller.popup_new_season);
            next.rank_elite = ProgressWidget<UISprite>("RankElite", controller.popup_new_season);
            next.rank_value = ProgressWidget<UILabel>("RankValue", controller.popup_new_season);

            controller.popup_end_season_reward = ProgressInactive("PopupEndSeasonReward", controller.panel_end_season);
            EndSeasonReward reward = controller.popup_end_season_reward.AddComponent<EndSeasonReward>();
            EndSeasonReceptors receptors = controller.popup_end_season_reward.AddComponent<EndSeasonReceptors>();
            receptors.receptor_box = ProgressChild("ReceptorBox", controller.popup_end_season_reward);
            receptors.receptor_gems = ProgressChild("ReceptorGems", controller.popup_end_season_reward);
            receptors.boxCounter = ProgressWidget<UILabel>("BoxCounter", receptors.receptor_box);
            receptors.gemsCounter = ProgressWidget<UILabel>("GemsCounter", receptors.receptor_gems);
            reward.popupEndSeason = controller.popup_end_season;
            reward.popupNewSeason = controller.popup_new_season;
            reward.container_reward = ProgressChild("ContainerReward", controller.popup_end_season_reward);
            reward.label_no_reward = ProgressWidget<UILabel>("LabelNoReward", controller.popup_end_season_reward).gameObject;
            reward.grid_rewards = ProgressWidget<UIGrid>("Grid", reward.container_reward);
            reward.item_1 = ProgressRewardItem("Item1", reward.grid_rewards.gameObject);
            reward.item_2 = ProgressRewardItem("Item2", reward.grid_rewards.gameObject);
            reward.item_3 = ProgressRewardItem("Item3", reward.grid_rewards.gameObject);
            end.popupEndSeasonReward = controller.popup_end_season_reward;
            next.popupEndSeasonReward = controller.popup_end_season_reward;
            root.SetActive(true);
        }

        static void BuildLevelUp()
        {
            GameObject popup = ProgressInactive("PopupLevelUp", new GameObject("LevelUp"));
            LevelUpXP levelUp = popup.AddComponent<LevelUpXP>();
            levelUp.panel_level_up = ProgressInactive("PanelLevelUp", popup);
            GachaNotificationPanelLevelUp notification = levelUp.panel_level_up.AddComponent<GachaNotificationPanelLevelUp>();
            notification.notification = ProgressWidget<UILabel>("Notification", levelUp.panel_level_up);
            notification.tap2continue = ProgressChild("TapToContinue", levelUp.panel_level_up);
            notification.boxHUD = ProgressChild("BoxHUD", levelUp.panel_level_up);
            levelUp.value_old = ProgressWidget<UILabel>("ValueOld", popup);
            levelUp.value_new = ProgressWidget<UILabel>("ValueNew", popup);
            levelUp.box_icon = ProgressWidget<UISprite>("BoxIcon", popup);
            levelUp.xp_points = ProgressWidget<UILabel>("XPPoints", popup);
            levelUp.xp_points_max = ProgressWidget<UILabel>("XPPointsMax", popup);
            levelUp.newArenaPanel = ProgressChild("NewArena", popup);
            levelUp.newArenaTexture = ProgressWidget<UITexture>("Texture", levelUp.newArenaPanel);
            levelUp.newArenaName = ProgressWidget<UILabel>("Name", levelUp.newArenaPanel);
            levelUp.nextArenaPanel = ProgressChild("NextArena", popup);
            levelUp.nextArenaTexture = ProgressWidget<UITexture>("Texture", levelUp.nextArenaPanel);
            levelUp.nextArenaName = ProgressWidget<UILabel>("Name", levelUp.nextArenaPanel);
            levelUp.unlock_at = ProgressWidget<UILabel>("UnlockAt", levelUp.nextArenaPanel);
        }

        // The battle log opens in the stack of DynamicPanelsController, as its panelBattleLog.
        static void BuildBattleLog()
        {
            DynamicPanelsController panels = Object.FindObjectOfType<DynamicPanelsController>();
            GameObject panel = ProgressInactive("PanelBattleLog", panels.MasterFolder);
            panel.AddComponent<UIPanel>();
            panel.AddComponent<PanelChangeDepth>();
            PanelBattleLog log = panel.AddComponent<PanelBattleLog>();
            log.scrollView = ProgressChild("Scroll", panel);
            log.scrollView.AddComponent<UIScrollView>();
            log.grid = ProgressWidget<UIGrid>("Grid", log.scrollView).gameObject;
            log.slotbattle_prefab = Resources.Load<GameObject>(ProgressPrefabs + "/SlotBattleLog");
            log.victories = ProgressWidget<UILabel>("Victories", panel);
            log.defeats = ProgressWidget<UILabel>("Defeats", panel);
            log.draws = ProgressWidget<UILabel>("Draws", panel);
            panels.panelBattleLog = panel;
        }

        static void BuildTopRanking()
        {
            GameObject panel = ProgressInactive("PanelTopRanking", new GameObject("Ranking"));
            TopRanking ranking = panel.AddComponent<TopRanking>();
            ranking.useOverlayPlayerProfile = false;
            ranking.slotPrefab = Resources.Load<GameObject>(ProgressPrefabs + "/RankingSlot");
            ranking.scroll = ProgressWidget<UIScrollView>("Scroll", panel);
            ranking.scroll.gameObject.AddComponent<UIPanel>();
            ranking.grid = ProgressWidget<UIGrid>("Grid", ranking.scroll.gameObject);
            ranking.loading = ProgressChild("Loading", panel);
            ranking.loaded = ProgressChild("Loaded", panel);
            ranking.noEntries = ProgressChild("NoEntries", panel);
            ranking.notRanked = ProgressChild("NotRanked", panel);
            ranking.overlayedProfileParent = ProgressChild("OverlayedProfile", panel);
        }

        static GameObject ProgressRewardItem(string name, GameObject parent)
        {
            GameObject item = ProgressChild(name, parent);
            ProgressWidget<UILabel>("amount", item);
            ProgressWidget<UISprite>("icon", item);
            GameObject box = ProgressInactive("Collectable_box", item);
            box.AddComponent<GachaBoxCollecting>().box_sprite = ProgressWidget<UISprite>("Box", box);
            return item;
        }

        static void BuildProgressPrefab(GameObject prefab)
        {
            switch (prefab.name)
            {
                case "Feed":
                    PopulateFeed feed = prefab.AddComponent<PopulateFeed>();
                    feed.image = ProgressWidget<UITexture>("Image", prefab);
                    feed.icon = ProgressWidget<UILabel>("Icon", prefab);
                    feed.title = ProgressWidget<UILabel>("Title", prefab);
                    feed.body = ProgressWidget<UILabel>("Body", prefab);
                    break;
                case "Mission":
                    ContainerMissionController mission = prefab.AddComponent<ContainerMissionController>();
                    mission.new_notification = ProgressChild("NewNotification", prefab);
                    mission.buttonClaim = ProgressWidget<BoxCollider>("ButtonClaim", prefab).gameObject;
                    mission.buttonClaim.AddComponent<UIButton>();
                    mission.buttonNextMission = ProgressChild("ButtonNextMission", prefab);
                    mission.container_paid_to_skip = ProgressChild("PaidToSkip", prefab);
                    mission.next_mission_countdown = ProgressWidget<UILabel>("Countdown", mission.container_paid_to_skip);
                    mission.cost_to_get_next = ProgressWidget<UILabel>("Cost", mission.container_paid_to_skip);
                    mission.icon_gems = ProgressChild("IconGems", mission.container_paid_to_skip);
                    mission.label_Completed = ProgressChild("LabelCompleted", prefab);
                    mission.mission_info = ProgressWidget<UILabel>("Info", prefab);
                    mission.header_mission_sprite = ProgressWidget<UI2DSprite>("Header", prefab);
                    mission.amount_progress = ProgressWidget<UILabel>("Progress", prefab);
                    mission.progress_completed = ProgressChild("ProgressCompleted", prefab);
                    mission.mission_reward = ProgressWidget<UISprite>("Reward", prefab);
                    mission.collectable_box = ProgressChild("CollectableBox", prefab);
                    mission.collectable_box.AddComponent<GachaBoxCollecting>().box_sprite = ProgressWidget<UISprite>("Box", mission.collectable_box);
                    mission.xp_value = ProgressChild("XP", prefab);
                    break;
                case "SlotBattleLog":
                    SlotBattleLog slot = prefab.AddComponent<SlotBattleLog>();
                    slot.points_left = ProgressWidget<UILabel>("PointsLeft", prefab);
                    slot.points_right = ProgressWidget<UILabel>("PointsRight", prefab);
                    slot.my_totem = ProgressChild("MyTotem", prefab);
                    slot.enemy_totem = ProgressChild("EnemyTotem", prefab);
                    slot.player_surrender = ProgressChild("PlayerSurrender", prefab);
                    slot.enemy_surrender = ProgressChild("EnemySurrender", prefab);
                    slot.container_player_left = ProgressBattleLogPlayer("PlayerLeft", prefab);
                    slot.container_player_right = ProgressBattleLogPlayer("PlayerRight", prefab);
                    slot.base_victory = ProgressChild("BaseVictory", prefab);
                    slot.base_defeat = ProgressChild("BaseDefeat", prefab);
                    slot.base_draw = ProgressChild("BaseDraw", prefab);
                    slot.date = ProgressWidget<UILabel>("Date", prefab);
                    slot.label_result = ProgressWidget<UILabel>("Result", prefab);
                    break;
                case "RankingSlot":
                    prefab.AddComponent<UIWidget>();
                    RankingSlot ranked = prefab.AddComponent<RankingSlot>();
                    ranked.hideOnLoading = new GameObject[0];
                    ranked.profile = prefab.AddComponent<FillProfileFields>();
                    ranked.profile.labelName = ProgressWidget<UILabel>("Name", prefab);
                    ranked.profile.labelRank = ProgressWidget<UILabel>("Rank", prefab);
                    ranked.position = ProgressWidget<UILabel>("Position", prefab);
                    ranked.prevPosition = ProgressWidget<UILabel>("PrevPosition", prefab);
                    ranked.highlight = ProgressChild("Highlight", prefab);
                    ranked.loading = ProgressChild("Loading", prefab);
                    ranked.button = ProgressWidget<UIButton>("Button", prefab);
                    break;
                case "Achievement":
                    prefab.AddComponent<UIWidget>();
                    prefab.AddComponent<UIDragScrollView>();
                    AchievementWidgetController widget = prefab.AddComponent<AchievementWidgetController>();
                    widget.image = ProgressWidget<UISprite>("Image", prefab);
                    widget.nameLabel = ProgressWidget<UILabel>("Name", prefab);
                    widget.conditionLabel = ProgressWidget<UILabel>("Condition", prefab);
                    widget.progressLabel = ProgressWidget<UILabel>("Progress", prefab);
                    widget.progressBar = ProgressWidget<UISprite>("ProgressBar", prefab);
                    widget.rewardType = ProgressWidget<UISprite>("RewardType", prefab);
                    widget.rewardAmount = ProgressWidget<UILabel>("RewardAmount", prefab);
                    widget.avatar = ProgressChild("Avatar", prefab);
                    widget.inProgress = ProgressChild("InProgress", prefab);
                    widget.claimButton = ProgressChild("ButtonClaim", prefab);
                    widget.completed = ProgressChild("Completed", prefab);
                    widget.info = ProgressChild("Info", prefab);
                    widget.reward = ProgressChild("Reward", prefab);
                    widget.claimableUnseen = ProgressChild("ClaimableUnseen", prefab);
                    break;
            }
        }

        static GameObject ProgressBattleLogPlayer(string name, GameObject parent)
        {
            GameObject container = ProgressChild(name, parent);
            BattleLogContainerPlayer player = container.AddComponent<BattleLogContainerPlayer>();
            player.playerName = ProgressWidget<UILabel>("Name", container);
            player.rank = ProgressWidget<UILabel>("Rank", container);
            player.flag = ProgressWidget<UISprite>("Flag", container);
            player.details = ProgressChild("Details", container);
            return container;
        }

        static T ProgressWidget<T>(string name, GameObject parent) where T : Component
        {
            return ProgressChild(name, parent).AddComponent<T>();
        }

        static GameObject ProgressChild(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // Built inactive, so that its components wake once their references are set, as in a scene.
        static GameObject ProgressInactive(string name, GameObject parent)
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
