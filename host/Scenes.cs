using Lanes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class Scenes
    {
        public static void RegisterAll()
        {
            SceneManager.Register("Splash", BuildSplash);
            SceneManager.Register("GameFlow", BuildGameFlow);
            SceneManager.Register("Main_Menu", BuildMainMenu);
            BattleScene.Register(BuildSession);
        }

        static void BuildSplash()
        {
            new GameObject("Splash").AddComponent<Splash>();
        }

        static void BuildGameFlow()
        {
            BuildSession();
            new GameObject("Tutorial").AddComponent<Tutorial>();
            new GameObject("TrackingClient").AddComponent<TrackingClient>();
            new GameObject("GameServicesManager").AddComponent<GameServicesManager>();
            new GameObject("GameFlow").AddComponent<GameFlow>();
        }

        static void BuildMainMenu()
        {
            BuildSession();
            BuildNavigation();
            BuildHeroMenus();
            BuildProgressMenus();
            BuildSocialMenus();
            BuildBattleLobby();
            header.gameObject.SetActive(true);
        }

        static partial void BuildNavigation();
        static partial void BuildHeroMenus();
        static partial void BuildProgressMenus();
        static partial void BuildSocialMenus();
        static partial void BuildBattleLobby();

        /// <summary>
        /// The lobby session and the profile that every scene after Splash holds; the session asks the lobby proxy
        /// that the host names.
        /// </summary>
        static void BuildSession()
        {
            ClientSession session = new GameObject("ClientSession").AddComponent<ClientSession>();
            if (Program.Lobby != null)
            {
                session.useCustomIP = true;
                session.customIP = Program.Lobby;
            }
            else
            {
                session.localhost = true;
            }
            new GameObject("PlayerProfile").AddComponent<PlayerProfile>();
        }
    }
}
