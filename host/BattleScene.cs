using CoreGame;
using Messages;
using SWS;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using LevelData = CoreGame.LevelData;

namespace Host
{
    /// <summary>
    /// The battle scene (Battle_castles): the level's lanes and leader positions, the GameManager, and the
    /// placeholders of the unit, tower and bonus prefabs, which hold only what GameManager.ConnectView looks up.
    /// </summary>
    public static class BattleScene
    {
        public const string Name = "Battle_castles";
        const float HalfLaneLength = 100f;
        const float LaneSpacing = 20f;

        /// <summary>Registers the scene, built after what every scene holds (buildSession), and the prefabs.</summary>
        public static void Register(System.Action buildSession)
        {
            SceneManager.Register(Name, () =>
            {
                buildSession();
                Build();
            });
            Resources.RegisterPrefabs("Characters", prefab =>
            {
                prefab.AddComponent<ModelConnection>();
                Point("Agent", prefab, Vector3.zero).gameObject.AddComponent<NavMeshAgent>();
            });
            Resources.RegisterPrefabs("Towers", prefab => prefab.AddComponent<ModelConnection>());
            Resources.RegisterPrefabs("Bonuses", prefab => prefab.AddComponent<ModelConnection>());
        }

        static void Build()
        {
            GameObject level = new GameObject("LevelData");
            LevelData levelData = level.AddComponent<LevelData>();
            levelData.blueLeaderPosition = Point("BlueLeaderPosition", level, new Vector3(-HalfLaneLength, 0f, 0f));
            levelData.redLeaderPosition = Point("RedLeaderPosition", level, new Vector3(HalfLaneLength, 0f, 0f));
            levelData.invokerStripWidth = 10f;

            GameObject waypoints = new GameObject("WaypointManager");
            waypoints.tag = "WaypointManager";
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

            new GameObject("GameManager").AddComponent<GameManager>();
            new GameObject("Player").AddComponent<BattlePlayer>();
        }

        static Transform Point(string name, GameObject parent, Vector3 position)
        {
            Transform point = new GameObject(name).transform;
            point.SetParent(parent.transform, false);
            point.position = position;
            return point;
        }
    }

    /// <summary>
    /// Stands in for the player's taps in a battle, as the tutorial asks them: once the battle has started, every
    /// few seconds it deploys a hero whose button is ready, on one lane and then the other, through GameManager.
    /// </summary>
    public class BattlePlayer : MonoBehaviour
    {
        public float interval = 2f;

        bool started;
        float wait;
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
            if (!started || game == null || game.IsFinished || (wait -= Time.deltaTime) > 0f)
            {
                return;
            }
            wait = interval;
            foreach (UnitDescription unit in game.GetPlayerConfig().units)
            {
                if (!game.IsUnitAlive(unit.unitType) && game.GetCooldown(unit.unitType) <= 0f)
                {
                    game.DeployUnit(unit.unitType, lane);
                    lane = 1 - lane;
                    return;
                }
            }
        }
    }
}
