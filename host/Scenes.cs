using Lanes;
using UnityEngine;
using UnityEngine.SceneManagement;

using static Host.SceneObjects;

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
            BuildErrorPanel();
        }

        static void BuildMainMenu()
        {
            BuildSession();
            BuildErrorPanel();
            BuildNavigation();
            BuildHeroMenus();
            BuildProgressMenus();
            BuildSocialMenus();
            BuildBattleLobby();
            BuildMenuBanner();
            header.gameObject.SetActive(true);
        }

        static partial void BuildNavigation();
        static partial void BuildHeroMenus();
        static partial void BuildProgressMenus();
        static partial void BuildSocialMenus();
        static partial void BuildBattleLobby();

        /// <summary>
        /// The popup that shows the session's errors and notices (Hud_ErrorPanel), closed until one comes; its
        /// Restart button restarts the session, or opens the store's page when the game is too old.
        /// </summary>
        internal static Hud_ErrorPanel BuildErrorPanel(GameObject parent = null)
        {
            GameObject errors = Inactive("ErrorPanel", parent);
            Hud_ErrorPanel panel = errors.AddComponent<Hud_ErrorPanel>();
            panel.errorTitle = Widget<UILabel>("Title", errors);
            panel.errorLabel = Widget<UILabel>("Text", errors);
            panel.restartButton = Button("Restart", errors, panel, "OnRestartClick");
            panel.labelButton = Widget<UILabel>("Label", panel.restartButton.gameObject);
            errors.SetActive(true);
            return panel;
        }

        /// <summary>
        /// The main menu's banner: a placeholder that the content bundle the globals name in DLC_MENU_BANNER replaces
        /// (DLCReplacePrefab), once downloaded.
        /// </summary>
        static void BuildMenuBanner()
        {
            GameObject root = new GameObject("MenuBanner");
            GameObject dlc = Inactive("DLC", root);
            Assets.Scripts.Menus.DLCReplacePrefab replace = dlc.AddComponent<Assets.Scripts.Menus.DLCReplacePrefab>();
            replace.replace = Child("Banner", root);
            replace.rowName = "DLC_MENU_BANNER";
            dlc.SetActive(true);
        }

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
