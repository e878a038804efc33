/*
 * Builds the battle scene in code, fills in the battle prefabs, and then plays a battle by
 * simulated taps. Register gives SceneManager a builder that runs the shared session setup and
 * then Build. It also gives each prefab group a callback that adds the components and child points
 * its views expect. The HUD popup and badge prefabs are loaded by name while the HUD is built, so
 * Register must run before the scene is built. Build lays two lanes along x, puts the leaders at
 * the lane ends, and adds the managers, camera and HUD. HudReveal shows the game HUD on the
 * game-start message; BattlePlayer then taps hero buttons and lanes, and finally the Continue
 * buttons.
 */
using System.Linq;
using CoreGame;
using Messages;
using SWS;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using LevelData = CoreGame.LevelData;

using static Host.SceneObjects;

namespace Host
{
    /// <summary>
    /// The battle scene (Battle_castles): the level's lanes and leader positions, the GameManager, the camera and
    /// the battle HUD, and the placeholders of the unit, tower, bonus and bar prefabs, which hold the views and
    /// what the views and GameManager.ConnectView look up.
    /// </summary>
    public static class BattleScene
    {
        /// <summary>
        /// The key under which Register gives SceneManager this scene's builder.
        /// </summary>
        public const string Name = "Battle_castles";
        /// <summary>
        /// Half the length of each lane along x, so lanes, leaders and camera limits all run from x
        /// = -100 to x = +100.
        /// </summary>
        const float HalfLaneLength = 100f;
        /// <summary>
        /// Distance in z between the two lanes' centres. Each lane's tap area is this deep, so the
        /// two areas meet at z = 0 and together span z = -20 to +20, the camera limits' z range.
        /// </summary>
        const float LaneSpacing = 20f;
        /// <summary>
        /// Sets both the number of chat option buttons and the number of lines in each chat bubble,
        /// so the two counts always agree.
        /// </summary>
        const int QuickChatMessages = 4;

        /// <summary>Registers the scene, built after what every scene holds (buildSession), and the prefabs.</summary>
        public static void Register(System.Action buildSession)
        {
            // The builder runs the shared session setup first, then this scene's own objects.
            SceneManager.Register(Name, () =>
            {
                buildSession();
                Build();
            });
            // Each character prefab gets the components a unit view needs, empty effect data, and
            // the anchor, hit and body points that CharacterUI, CharacterEffects and the renderer
            // hang off.
            Resources.RegisterPrefabs("Characters", prefab =>
            {
                prefab.AddComponent<Animator>();
                prefab.AddComponent<CapsuleCollider>();
                prefab.AddComponent<NavMeshAgent>();
                prefab.AddComponent<NavMeshObstacle>();
                MinionView view = prefab.AddComponent<MinionView>();
                view.materials = new Material[0];
                UnitDescription unit;
                // Units that the content parser lists as Invoker get destroyTime -1. A prefab name
                // not found in that table keeps the default destroyTime.
                if (Lanes.CoreContent.ContentParser.units.TryGetValue(prefab.name, out unit) && unit.type == Common.GameObjectType.Invoker) view.destroyTime = -1f;
                prefab.AddComponent<CharacterUI>().anchorPoint = Point("Anchor", prefab, Vector3.zero);
                prefab.AddComponent<HintViewer>();
                prefab.AddComponent<ModelConnection>();
                CharacterEffects effects = prefab.AddComponent<CharacterEffects>();
                effects.regular = new AttackData();
                effects.powerup1 = new AttackData();
                effects.automatic = new AttackData();
                effects.chainPowerup1 = new System.Collections.Generic.List<AttackData>();
                // Point places in world space, so on a prefab at the origin the hit anchor sits 4
                // units up.
                effects.anchorTargetHit = Point("TargetHit", prefab, new Vector3(0f, 4f, 0f));
                // The SkinnedMeshRenderer goes on the Body child rather than on the prefab root.
                Point("Body", prefab, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            });
            // Bar prefabs are told apart by name prefix: HealthBar and ShieldBar names get those
            // bars, and any other name becomes a PowerBar.
            Resources.RegisterPrefabs("Characters_UIs", prefab =>
            {
                prefab.AddComponent<UISprite>();
                if (prefab.name.StartsWith("HealthBar")) BarPrefab<HealthBar>(prefab);
                else if (prefab.name.StartsWith("ShieldBar")) BarPrefab<ShieldBar>(prefab);
                else BarPrefab<PowerBar>(prefab);
            });
            Resources.RegisterPrefabs("Towers", prefab =>
            {
                prefab.AddComponent<Animator>();
                prefab.AddComponent<CapsuleCollider>();
                prefab.AddComponent<NavMeshObstacle>();
                // Towers get a NavMeshObstacle but no NavMeshAgent, plus a pivot point for
                // TowerView to turn.
                prefab.AddComponent<TowerView>().rotatePivot = Point("RotatePivot", prefab, Vector3.zero);
                prefab.AddComponent<CharacterUI>().anchorPoint = Point("Anchor", prefab, Vector3.zero);
                prefab.AddComponent<ModelConnection>();
            });
            Resources.RegisterPrefabs("Bonuses", prefab =>
            {
                // Every bonus prefab gets a ModelConnection, and every one except the two named
                // defaults also gets a PickupView.
                if (prefab.name != "Default Control" && prefab.name != "Default Break") prefab.AddComponent<PickupView>();
                prefab.AddComponent<ModelConnection>();
            });
            // BuildHudPrefab fills HUD prefabs by name and leaves any name it does not match
            // unchanged.
            Resources.RegisterPrefabs("HUD", BuildHudPrefab);
        }

        static void Build()
        {
            GameObject level = new GameObject("LevelData");
            LevelData levelData = level.AddComponent<LevelData>();
            // The blue leader stands at the left end of the lanes (x = -100) and the red leader at
            // the right end (x = +100).
            levelData.blueLeaderPosition = Point("BlueLeaderPosition", level, new Vector3(-HalfLaneLength, 0f, 0f));
            levelData.redLeaderPosition = Point("RedLeaderPosition", level, new Vector3(HalfLaneLength, 0f, 0f));
            levelData.invokerStripWidth = 10f;

            GameObject waypoints = new GameObject("WaypointManager");
            waypoints.tag = "WaypointManager";
            // Lane 0 gets z = (0 - 0.5) * 20 = -10 and lane 1 gets +10, the same centres
            // LaneCenter returns. Each path has two waypoints, one at each lane end.
            for (int lane = 0; lane < 2; lane++)
            {
                GameObject path = Point("Lane" + lane, waypoints, Vector3.zero).gameObject;
                float z = (lane - 0.5f) * LaneSpacing;
                path.AddComponent<PathManager>().waypoints = new[]
                {
                    Point("Waypoint 0", path, new Vector3(-HalfLaneLength, 0f, z)),
                    Point("Waypoint 1", path, new Vector3(HalfLaneLength, 0f, z)),
                };
            }

            GameObject manager = new GameObject("GameManager");
            // TimeOut is found by name at run time in GameManager's assembly and added before
            // GameManager.
            manager.AddComponent(typeof(GameManager).Assembly.GetType("TimeOut"));
            manager.AddComponent<GameManager>();
            // BuildView hangs its camera points, lane markers and tap areas under the level
            // object, so it runs after LevelData exists.
            BuildView(level);
            BuildHud();
            // The Player object is active at once, but BattlePlayer does nothing until the
            // game-start message arrives.
            new GameObject("Player").AddComponent<BattlePlayer>();
        }

        /// <summary>
        /// The camera looking at the field from above one side, at the angle that CameraController turns it through,
        /// which turns a tap on the field into the lane tapped (the lanes' tap areas), and the lane markers that
        /// LaneSelectionController shows.
        /// </summary>
        static void BuildView(GameObject level)
        {
            // The camera is built inactive and activated last, so its components wake with their
            // references and children already set.
            GameObject view = Inactive("Main Camera", null);
            view.tag = "MainCamera";
            // The camera sits at (0, 100, -100) looking at the origin, so lane 0 at z = -10 is the
            // lane nearer the camera.
            view.transform.position = new Vector3(0f, 100f, -100f);
            view.transform.LookAt(Vector3.zero);
            // The main camera draws every layer except Ui menus, which only the HUD's own camera
            // draws.
            view.AddComponent<Camera>().cullingMask = ~(1 << LayerMask.NameToLayer("Ui menus"));
            view.AddComponent<AudioListener>();
            CameraController camera = view.AddComponent<CameraController>();
            view.AddComponent<GameOverSequence>();
            camera.camTarget = Point("CameraTarget", level, Vector3.zero);
            // The camera limits span the lanes' full length and the outer edges of both tap areas:
            // x from -100 to 100 and z from -20 to 20.
            camera.leftLimit = Point("LeftLimit", level, new Vector3(-HalfLaneLength, 0f, -LaneSpacing));
            camera.rightLimit = Point("RightLimit", level, new Vector3(HalfLaneLength, 0f, LaneSpacing));
            VisualManager visual = view.AddComponent<VisualManager>();
            visual.tapHUDLane = Inactive("TapHUDLane", view);
            visual.laneSelectionController = Inactive("LaneSelection", level).AddComponent<LaneSelectionController>();

            // Tap areas sit on the UI scenario layer, and each carries its lane number in
            // HudGenericData.
            int tapLayer = LayerMask.NameToLayer("UI scenario");
            visual.laneSelectionController.lanes = new GameObject[2];
            for (int lane = 0; lane < 2; lane++)
            {
                Vector3 center = LaneCenter(lane);
                visual.laneSelectionController.lanes[lane] = Point("Lane" + lane, visual.laneSelectionController.gameObject, center).gameObject;
                // Lane markers start hidden.
                visual.laneSelectionController.lanes[lane].SetActive(false);
                GameObject tapArea = Point("LaneTap" + lane, level, center).gameObject;
                tapArea.layer = tapLayer;
                // The box is 200 wide along the lane, 1 high and 20 deep, centred on the lane, so
                // lane 0 covers z -20 to 0 and lane 1 covers z 0 to 20.
                tapArea.AddComponent<BoxCollider>().size = new Vector3(2f * HalfLaneLength, 1f, LaneSpacing);
                tapArea.AddComponent<HudGenericData>().laneID = lane;
            }
            // The selection controller wakes only after its lanes array and markers exist.
            visual.laneSelectionController.gameObject.SetActive(true);
            view.SetActive(true);
        }

        /// <summary>The middle of a lane as the player sees it (lane 0 nearest).</summary>
        public static Vector3 LaneCenter(int lane)
        {
            // Lane 0 gives z = -10 and lane 1 gives z = +10, matching the waypoint paths and tap
            // areas.
            return new Vector3(0f, 0f, (lane - 0.5f) * LaneSpacing);
        }

        /// <summary>
        /// The battle HUD: a deploy button per hero (with its health and shield bar), the powerup button, the mana
        /// bars, the leaders' health bars, the time and scores, the surrender button with its popup, the quick chat
        /// (its button, a button per message and the two bubbles), the feedback on taps, the result screen and the
        /// connection error panel (its Restart, and the popups that offer to reconnect or to restart).
        /// </summary>
        static void BuildHud()
        {
            // The HUD root is built inactive and activated at the end. HUD_Game is never activated
            // here, so its buttons and bars stay asleep until HudReveal shows them on the
            // game-start message.
            GameObject hud = Inactive("HUD", null);
            hud.AddComponent<UIRoot>();
            GameObject uiCamera = Inactive("UI Camera", hud);
            // The UI camera draws only the Ui menus layer, the exact complement of the main
            // camera's mask.
            uiCamera.AddComponent<Camera>().cullingMask = 1 << LayerMask.NameToLayer("Ui menus");
            uiCamera.AddComponent<UICamera>();
            uiCamera.SetActive(true);
            Inactive("Label_EnemySurrendered", hud);
            GameObject game = Inactive("HUD_Game", hud);
            hud.AddComponent<HudReveal>().hud = game;

            // One deploy button is built per unit slot, Unit1 to Unit4, and tier takes each enum
            // value's underlying number.
            foreach (Common.UnitType unit in new[] { Common.UnitType.Unit1, Common.UnitType.Unit2, Common.UnitType.Unit3, Common.UnitType.Unit4 })
            {
                GameObject button = Inactive("Button " + unit, game);
                button.AddComponent<Animator>();
                Hud_HeroDeploy deploy = button.AddComponent<Hud_HeroDeploy>();
                deploy.UnitType = unit;
                deploy.tier = (int)unit;
                deploy.icon = Widget<UI2DSprite>("Icon", button);
                deploy.countdown = Widget<UILabel>("Countdown", button);
                deploy.readyTexts = new I2.Loc.Localize[0];
                // The shield bar is nested inside the deploy button's health bar.
                Bar<ShieldBar>("ShieldBar", Bar<HealthBar>("HealthBar", button).gameObject);
                button.SetActive(true);
            }

            GameObject powerup = Inactive("Button Powerup", game);
            powerup.AddComponent<Animator>();
            Widget<UITexture>("Icon", powerup);
            powerup.AddComponent<Hud_Powerup>();
            powerup.SetActive(true);

            // Four mana bars are built with manaID 0 to 3, each with a fill sprite 100 wide.
            for (int i = 0; i < 4; i++)
            {
                GameObject mana = Inactive("Mana" + i, game);
                mana.AddComponent<Animator>();
                Hud_ManaBar bar = mana.AddComponent<Hud_ManaBar>();
                bar.manaID = i;
                bar.manaBar = Widget<UISprite>("Fill", mana);
                bar.manaBar.width = 100;
                mana.SetActive(true);
            }

            // The value true builds the player's leader bars and false builds the enemy's.
            foreach (bool player in new[] { true, false })
            {
                GameObject leader = Inactive(player ? "PlayerHealth" : "EnemyHealth", game);
                Hud_InvokerHealth health = leader.AddComponent<Hud_InvokerHealth>();
                health.isPlayer = player;
                health.healthBar = Bar<HealthBar>("HealthBar", leader);
                health.shieldBar = Bar<ShieldBar>("ShieldBar", leader);
                leader.SetActive(true);
            }

            Widget<UILabel>("GameTime", game).gameObject.AddComponent<Hud_GameTime>();
            // Score objects take their names from the enum, giving ScorePlayer and ScoreOpponent.
            foreach (ScoreController.Side side in new[] { ScoreController.Side.Player, ScoreController.Side.Opponent })
            {
                ScoreController score = Widget<ScoreController>("Score" + side, game);
                score.side = side;
                score.starCount = Widget<UILabel>("Stars", score.gameObject);
            }

            // PopUps is a hidden holder under the HUD root, outside HUD_Game, and the surrender
            // button is given it as its popup panel.
            GameObject popups = Inactive("PopUps", hud);
            GameObject surrender = Inactive("Button Surrender", game);
            SurrenderButton surrenderButton = surrender.AddComponent<SurrenderButton>();
            surrenderButton.panelPopUps = popups;
            surrenderButton.text_header = "TID_SURRENDER_TITLE";
            surrenderButton.text_body = "TID_SURRENDER_TEXT";
            // This loads the PopupSurrender prefab that BuildHudPrefab fills, so the HUD prefab
            // group must already be registered.
            surrenderButton.panelSurrenderPrefab = Resources.Load<GameObject>("HUD/PopupSurrender");
            surrender.SetActive(true);

            GameObject chat = Inactive("Chat", game);
            ChatManager chatManager = chat.AddComponent<ChatManager>();
            chatManager.options = Inactive("Options", chat);
            // Each option button carries its message number and calls Say when clicked.
            for (int i = 0; i < QuickChatMessages; i++)
            {
                UIButton say = Button("Option" + i, chatManager.options, null);
                ChatOption option = say.gameObject.AddComponent<ChatOption>();
                option.chatManager = chatManager;
                option.messageId = i;
                EventDelegate.Add(say.onClick, option.Say);
            }
            Button("Button Chat", chat, chatManager.ToggleOptions);
            chatManager.userMessage = ChatBubble("UserMessage", chat);
            chatManager.oppMessage = ChatBubble("OppMessage", chat);
            chat.SetActive(true);

            GameObject feedback = Inactive("Feedback", game);
            FeedbackMessageHandler handler = feedback.AddComponent<FeedbackMessageHandler>();
            handler.HeroesHint = Inactive("HeroesHint", feedback);
            handler.PowerupHint = Inactive("PowerupHint", feedback);
            // TapScreenToDeployPowerup is found by name in GameManager's assembly, in the same way
            // as TimeOut.
            feedback.AddComponent(typeof(GameManager).Assembly.GetType("TapScreenToDeployPowerup"));
            feedback.SetActive(true);

            BuildResultScreen(hud, game);

            // The reconnect, no-reconnect and permissions panels hang under the HUD root, not
            // under the error panel, and start hidden.
            Hud_ErrorPanel errorPanel = Scenes.BuildErrorPanel(hud);
            errorPanel.restartLabel = Widget<UILabel>("RestartLabel", errorPanel.gameObject);
            errorPanel.panelReconnect = Inactive("PanelReconnect", hud);
            Button("Reconnect", errorPanel.panelReconnect, errorPanel.OnReconnectClick);
            errorPanel.panelNoReconnect = Inactive("PanelNoReconnect", hud);
            Button("Restart", errorPanel.panelNoReconnect, errorPanel.OnRestartClick);
            errorPanel.panelPermissions = Inactive("PanelPermissions", hud);
            hud.SetActive(true);
        }

        /// <summary>
        /// Builds the result screen under the HUD root: the reward panel with its box and token,
        /// the match result container, and the rank container with its badge grids, rank flags and
        /// elite results. It gets three Continue buttons, each calling OnContinueClick;
        /// BattlePlayer clicks whichever of them are active.
        /// </summary>
        static void BuildResultScreen(GameObject hud, GameObject game)
        {
            GameObject panel = Inactive("ResultScreen", hud);
            ResultScreen result = panel.AddComponent<ResultScreen>();
            result.HUD_Game = game;
            result.panel_reward = Inactive("PanelReward", panel);
            RewardController reward = result.panel_reward.AddComponent<RewardController>();
            reward.hud_game = game;
            reward.tap_to_continue = Inactive("TapToContinue", result.panel_reward);
            Button("Continue", reward.tap_to_continue, result.OnContinueClick);
            reward.reward_fill_bar = Widget<UISprite>("FillBar", result.panel_reward);
            reward.reward_fill_bar2 = Widget<UISprite>("FillBar2", result.panel_reward);
            reward.particles_skull = Widget<ParticleBurst>("ParticlesSkull", result.panel_reward).gameObject;
            reward.particles_opening = Inactive("ParticlesOpening", result.panel_reward);
            reward.box = Inactive("Box", result.panel_reward);
            // The box's opening tween starts disabled in tween group 75. When it finishes, it
            // calls the reward controller's boxOpened method by name.
            TweenScale opening = reward.box.AddComponent<TweenScale>();
            opening.tweenGroup = 75;
            opening.enabled = false;
            opening.onFinished.Add(new EventDelegate(reward, "boxOpened"));
            reward.token = Inactive("Token", result.panel_reward);
            reward.token_sprite = Widget<UISprite>("TokenSprite", reward.token);
            reward.gem_sprite = Widget<UISprite>("GemSprite", reward.token);
            reward.reward_quantity = Widget<UILabel>("Quantity", reward.token);
            reward.panelNewTitanLabel = Inactive("NewTitan", result.panel_reward);
            reward.bg_Titan3d = Inactive("Titan3D", result.panel_reward);
            reward.tutorial_hero3d = Inactive("Hero3D", reward.bg_Titan3d);
            Inactive("HeroContainer", reward.tutorial_hero3d);
            result.resultContainer = Inactive("ResultContainer", panel);
            // The victory, draw and defeat holders all start hidden.
            result.matchResult = new ResultScreen.MatchResult
            {
                victory = Inactive("Victory", result.resultContainer),
                draw = Inactive("Draw", result.resultContainer),
                defeat = Inactive("Defeat", result.resultContainer),
            };
            Button("Continue", result.resultContainer, result.OnContinueClick);
            result.addFriend = Inactive("AddFriend", result.resultContainer).AddComponent<AddFriend>();

            result.rankContainer = Inactive("RankContainer", panel);
            result.tap_to_continue = Inactive("TapToContinue", result.rankContainer);
            Button("Continue", result.tap_to_continue, result.OnContinueClick);
            result.messages_parent = Inactive("Messages", result.rankContainer);
            result.messages_parent.AddComponent<TweenScale>();
            result.badgePageMessage = new ResultScreen.BadgePageMessages
            {
                rankUp = Inactive("RankUp", result.messages_parent),
                rankDown = Inactive("RankDown", result.messages_parent),
                winRegular = Inactive("TrophyWon", result.messages_parent),
                winStreak = Inactive("StreakBonus", result.messages_parent),
                lost = Inactive("TrophyLost", result.messages_parent),
                lostNoTrophies = Inactive("CannotLose", result.messages_parent),
                draw = Inactive("Draw", result.messages_parent),
            };
            // The page timing settings keep their default values.
            result.badgePageTimes = new ResultScreen.BadgePageTimes();
            result.elitePageTimes = new ResultScreen.ElitePageTimes();

            result.badgesContainer = Inactive("BadgesContainer", result.rankContainer);
            result.gridBadges = Inactive("GridBadges", result.badgesContainer).AddComponent<UIGrid>();
            result.gridWaitingBadges = Inactive("GridWaitingBadges", result.badgesContainer).AddComponent<UIGrid>();
            result.gridBadges.gameObject.SetActive(true);
            result.gridWaitingBadges.gameObject.SetActive(true);
            // Badge and BadgeFlying are HUD prefabs filled by BuildHudPrefab.
            result.badgePrefab = Resources.Load<GameObject>("HUD/Badge");
            result.badgePrefabFlying = Resources.Load<GameObject>("HUD/BadgeFlying");
            result.rankFlagsCtrl = RankFlags(result.badgesContainer);

            result.eliteContainer = Inactive("EliteContainer", result.rankContainer);
            result.eliteWelcome = Inactive("Welcome", result.eliteContainer);
            result.eliteWin = Inactive("Win", result.eliteContainer);
            result.eliteLose = Inactive("Lose", result.eliteContainer);
            result.eliteDraw = Inactive("Draw", result.eliteContainer);
            // These are one-element arrays holding the current rating label and the rating change
            // label.
            result.eloCurrent = new[] { Widget<UILabel>("EloCurrent", result.eliteContainer) };
            result.eloDifference = new[] { Widget<UILabel>("EloDifference", result.eliteContainer) };
            panel.SetActive(true);
        }

        // The HUD's prefabs: the surrender popup, the rank badge and the badge that flies to it.
        static void BuildHudPrefab(GameObject prefab)
        {
            // Only these three names get components; any other HUD prefab passes through
            // unchanged.
            switch (prefab.name)
            {
                case "PopupSurrender":
                    Popup popup = prefab.AddComponent<Popup>();
                    popup.header = Widget<UILabel>("Header", prefab);
                    popup.body = Widget<UILabel>("Body", prefab);
                    // The popup's Accept and Cancel buttons get no click handler here.
                    popup.accept = Button("Accept", prefab, null);
                    popup.cancel = Button("Cancel", prefab, null);
                    break;
                case "Badge":
                    BadgeRanking badge = prefab.AddComponent<BadgeRanking>();
                    badge.shadow = Inactive("black", prefab);
                    badge.current = Inactive("white", prefab);
                    badge.lost = Inactive("red", prefab);
                    badge.won = Inactive("green", prefab);
                    badge.earned = Inactive("new", prefab);
                    break;
                case "BadgeFlying":
                    prefab.AddComponent<TweenPosition>();
                    BadgeRankingFlying flying = prefab.AddComponent<BadgeRankingFlying>();
                    // The flying badge's play-tween targets the badge itself.
                    flying.tweenersOnFlight = prefab.AddComponent<UIPlayTween>();
                    flying.tweenersOnFlight.tweenTarget = prefab;
                    break;
            }
        }

        // The rank flags, one per rank, centred in a scrolled grid.
        static RankFlagsCtrl RankFlags(GameObject parent)
        {
            GameObject flags = Inactive("RankFlags", parent);
            flags.AddComponent<UIScrollView>();
            RankFlagsCtrl control = flags.AddComponent<RankFlagsCtrl>();
            control.grid = Inactive("Grid", flags);
            control.grid.AddComponent<UICenterOnChild>();
            control.grid.SetActive(true);
            // One flag is built per rank, Rank0 to Rank(MAX_RANK - 1), each with scale, position
            // and alpha tweens.
            control.badges = new Transform[Model.Rank.MAX_RANK];
            for (int rank = 0; rank < control.badges.Length; rank++)
            {
                UISprite flag = Widget<UISprite>("Rank" + rank, control.grid);
                flag.gameObject.AddComponent<TweenScale>();
                flag.gameObject.AddComponent<TweenPosition>();
                flag.gameObject.AddComponent<TweenAlpha>();
                control.badges[rank] = flag.transform;
            }
            flags.SetActive(true);
            return control;
        }

        /// <summary>
        /// The bar is built inactive and woken only once its slider and division widgets are in
        /// place.
        /// </summary>
        static T Bar<T>(string name, GameObject parent) where T : StatBar
        {
            GameObject bar = Inactive(name, parent);
            T stat = BarPrefab<T>(bar);
            bar.SetActive(true);
            return stat;
        }

        // A bar as the bar prefabs hold it: slider, backdrop and the division marks.
        static T BarPrefab<T>(GameObject bar) where T : GenericBar
        {
            UISlider slider = bar.AddComponent<UISlider>();
            slider.backgroundWidget = Widget<UISprite>("Backdrop", bar);
            slider.foregroundWidget = Widget<UISprite>("Foreground", bar);
            T stat = bar.AddComponent<T>();
            // The division sprite is an active child of the bar and serves as its divisionPrefab.
            stat.divisionPrefab = Widget<UISprite>("Division", bar).gameObject;
            return stat;
        }

        /// <summary>
        /// Calls SceneObjects.Button with no target, then adds the callback if one is given. A null
        /// callback leaves the button with no handler.
        /// </summary>
        static UIButton Button(string name, GameObject parent, EventDelegate.Callback onClick)
        {
            UIButton button = SceneObjects.Button(name, parent, null, null);
            if (onClick != null)
            {
                EventDelegate.Add(button.onClick, onClick);
            }
            return button;
        }

        /// <summary>A quick-chat bubble holding one line per quick-chat message.</summary>
        static ChatBubble ChatBubble(string name, GameObject parent)
        {
            ChatBubble bubble = Inactive(name, parent).AddComponent<ChatBubble>();
            bubble.baseObj = Inactive("Base", bubble.gameObject);
            // Builds lines Message0 to Message3 under the hidden base, each of them hidden.
            bubble.messages = Enumerable.Range(0, QuickChatMessages).Select(i => Inactive("Message" + i, bubble.baseObj)).ToArray();
            return bubble;
        }

        /// <summary>
        /// The point is parented without keeping its world position and then given a world
        /// position, so the position passed in is in world space wherever the parent is.
        /// </summary>
        static Transform Point(string name, GameObject parent, Vector3 position)
        {
            Transform point = new GameObject(name).transform;
            point.SetParent(parent.transform, false);
            point.position = position;
            return point;
        }
    }

    /// <summary>
    /// Stands in for the scene's animation that brings in the battle HUD once the battle has started (its buttons and
    /// bars read the battle's players and simulation from then on).
    /// </summary>
    public class HudReveal : MonoBehaviour
    {
        /// <summary>
        /// The HUD_Game object to show on game start.
        /// </summary>
        public GameObject hud;

        /// <summary>
        /// Awake runs when the HUD root is activated and starts listening; OnDestroy removes the
        /// same listener.
        /// </summary>
        void Awake()
        {
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        }

        void OnDestroy()
        {
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        }

        void OnGameStart()
        {
            hud.SetActive(true);
        }
    }

    /// <summary>
    /// Stands in for the player's taps in a battle, as the tutorial asks them: once the battle has started, every
    /// few seconds it taps the button of a hero that is ready and then a lane, one lane and then the other; or, when
    /// a hero on the field has the mana for its powerup, taps that hero's button and then its lane. Once the battle
    /// is over it taps the result screen's continue button.
    /// </summary>
    public class BattlePlayer : MonoBehaviour
    {
        /// <summary>
        /// Seconds between actions.
        /// </summary>
        public float interval = 2f;

        /// <summary>
        /// Set by the game-start message; until then Update returns at once.
        /// </summary>
        bool started;
        /// <summary>
        /// Seconds left until the next action. It starts at 0, so the first frame after start acts
        /// immediately.
        /// </summary>
        float wait;
        /// <summary>
        /// The lane for the next new hero, alternating 0, 1, 0 and so on.
        /// </summary>
        int lane;

        void Awake()
        {
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        }

        void OnDestroy()
        {
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, OnGameStart);
        }

        void OnGameStart()
        {
            started = true;
        }

        void Update()
        {
            GameManager game = GameManager.Instance;
            // The countdown only runs once the game has started and a GameManager exists. With
            // interval 2, one action is followed by about 2 seconds of frames before the next.
            if (!started || game == null || (wait -= Time.deltaTime) > 0f)
            {
                return;
            }
            wait = interval;
            if (game.IsFinished)
            {
                // FindObjectsOfType returns only active buttons, so only the Continue buttons on
                // screen are clicked, all in the same tick.
                foreach (UIButton button in FindObjectsOfType<UIButton>())
                {
                    if (button.name == "Continue") UICamera.Click(button.gameObject);
                }
                return;
            }
            // Goes through the player's units in config order and acts on the first one that
            // qualifies, at most once per interval.
            foreach (UnitDescription unit in game.GetPlayerConfig().units)
            {
                Hud_HeroDeploy button = HeroButton(unit.unitType);
                // A disabled collider means the deploy button cannot be tapped right now, so that
                // unit is skipped.
                if (button == null || !button.GetComponent<BoxCollider>().enabled) continue;
                Common.GameObject hero = game.GetPlayerUnit(unit.unitType);
                // When no hero of this type is on the field, it is deployed to the next lane in
                // turn.
                if (hero == null)
                {
                    TapHero(unit.unitType);
                    TapLane(lane);
                    lane = 1 - lane;
                    return;
                }
                // A hero already on the field gets its powerup when mana covers the cost and the
                // cooldown has run out.
                if (game.GetPlayerMana() >= GameManager.GetPowerupCost(hero) && GameManager.GetPowerupCooldown(hero) <= 0f)
                {
                    TapHero(unit.unitType);
                    // The hero's simulation lane is converted to the lane the player sees before
                    // the tap.
                    TapLane(ViewLane(hero.lane));
                    return;
                }
            }
        }

        /// <summary>The lane as the player sees it of a lane of the simulation (the blue side sees them swapped).</summary>
        public static int ViewLane(int simulationLane)
        {
            // Red sees the simulation's lanes as they are, while blue sees lane 0 as 1 and lane 1
            // as 0.
            return GameManager.Instance.GetPlayerTeam() == Common.PlayerTeam.Red ? simulationLane : 1 - simulationLane;
        }

        public static Hud_HeroDeploy HeroButton(Common.UnitType unit)
        {
            // Returns the first active deploy button with that unit type, or null if there is
            // none.
            return FindObjectsOfType<Hud_HeroDeploy>().FirstOrDefault(h => h.UnitType == unit);
        }

        public static void TapHero(Common.UnitType unit)
        {
            // Expects a button to exist for the unit, which Update checks before calling.
            UICamera.Click(HeroButton(unit).gameObject);
        }

        /// <summary>A tap on the field where the camera shows the middle of the lane.</summary>
        public static void TapLane(int viewLane)
        {
            // Projects the lane centre through the main camera and clicks that screen point with
            // no object, so the click lands on the field and its tap areas.
            Vector3 screen = Camera.main.WorldToScreenPoint(BattleScene.LaneCenter(viewLane));
            UICamera.Click(null, new Vector2(screen.x, screen.y));
        }
    }
}
