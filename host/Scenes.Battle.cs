using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The war lobby in the Battle tab: the rank, the PLAY (ranked), casual and challenge-your-friends buttons,
        /// the panel that waits for an opponent (FightLauncher, whose MatchMakingClient reads the panel's TimeOut,
        /// with its bot buttons and error box), the level-up panel, and the friend challenges (ChallengeClient with
        /// the challenge panel and the notification that asks to accept a friend's challenge).
        /// </summary>
        static partial void BuildBattleLobby()
        {
            GameObject lobby = BattleInactive("PanelWarLobby", GameObject.Find("PanelBattle"));
            PanelWarLobbyManager manager = lobby.AddComponent<PanelWarLobbyManager>();
            manager.rank = BattleChild("Rank", lobby).AddComponent<RankVisual>();
            manager.rank.rank_sprite = BattleWidget<UISprite>("Sprite", manager.rank.gameObject);
            manager.rank.rank_value = BattleWidget<UILabel>("Value", manager.rank.gameObject);
            manager.rank.elo_value = BattleWidget<UILabel>("Elo", manager.rank.gameObject);
            manager.panelCampaign = BattleInactive("PanelCampaign", lobby);
            manager.friendsController = BattleInactive("PanelFriends", lobby);
            BattleButton("Button Ranked", lobby, manager, "OnButtonRankedPressed");
            BattleButton("Button Casual", lobby, null, null).gameObject.AddComponent<OnClickLaunchBattle>();
            BattleButton("Button Challenge", lobby, manager, "OnButtonFriendsChallengePressed");

            manager.waitingOpponentPanel = BattleInactive("WaitingOpponentPanel", lobby);
            manager.waitingOpponentPanel.AddComponent(typeof(GameManager).Assembly.GetType("TimeOut"));
            FightLauncher launcher = manager.waitingOpponentPanel.AddComponent<FightLauncher>();
            launcher.buttonsContainer = BattleChild("Buttons", manager.waitingOpponentPanel);
            BattleButton("Button Bot", launcher.buttonsContainer, launcher, "PlayWithBot");
            BattleButton("Button Cancel", launcher.buttonsContainer, launcher, "Cancel");
            launcher.errorContainer = BattleChild("Error", manager.waitingOpponentPanel);
            BattleButton("Button Close", launcher.errorContainer, launcher, "OnButtonCloseError");

            GameObject levelUp = BattleInactive("XPController", null);
            levelUp.AddComponent<XPController>().panelLevelUp = BattleInactive("PanelLevelUp", levelUp);
            levelUp.SetActive(true);

            BuildChallenges(lobby, manager.friendsController);
            lobby.SetActive(true);
        }

        static void BuildChallenges(GameObject lobby, GameObject friends)
        {
            GameObject root = BattleInactive("ChallengeClient", null);
            ChallengeClient challenges = root.AddComponent<ChallengeClient>();
            challenges.PanelWarLobby = lobby;
            challenges.PanelFriendsController = friends;
            challenges.PanelChallengeNoFriends = BattleInactive("PanelChallengeNoFriends", root);

            challenges.PanelFriendsChallenge = BattleInactive("PanelFriendsChallenge", root);
            GameObject panel = challenges.PanelFriendsChallenge;
            FriendsChallengeManager challenge = panel.AddComponent<FriendsChallengeManager>();
            challenge.LabelWaiting = BattleWidget<UILabel>("LabelWaiting", panel);
            challenge.LabelWaitingFriend = BattleWidget<UILabel>("LabelWaitingFriend", panel);
            challenge.ButtonCancel = BattleButton("ButtonCancel", panel, challenge, "OnButtonCancelClick").gameObject;
            challenge.TextFriendsOnline = BattleChild("TextFriendsOnline", panel);
            challenge.LabelFriendsOnline = BattleWidget<UILabel>("LabelFriendsOnline", panel);
            challenge.LabelFriendJoined = BattleChild("LabelFriendJoined", panel);
            challenge.LabelFriendRejected = BattleChild("LabelFriendRejected", panel);
            challenge.ButtonReady = BattleButton("ButtonReady", panel, challenge, "OnButtonReadyClick").gameObject;
            challenge.LabelFriendName = BattleWidget<UILabel>("LabelFriendName", panel);
            challenge.LabelFriendNotReady = BattleChild("LabelFriendNotReady", panel);
            challenge.LabelFriendReady = BattleChild("LabelFriendReady", panel);
            challenge.buttonPrevTeam = BattleButton("ButtonPrevTeam", panel, null, null);
            challenge.buttonPrevTeam.gameObject.AddComponent<ChangeTeamButton>().direction = -1;
            challenge.buttonNextTeam = BattleButton("ButtonNextTeam", panel, null, null);
            challenge.buttonNextTeam.gameObject.AddComponent<ChangeTeamButton>();
            challenge.yourName = BattleWidget<UILabel>("LabelYourName", panel);

            challenges.PanelNotification = BattleInactive("PanelNotification", root);
            GameObject note = challenges.PanelNotification;
            NotificationController notification = note.AddComponent<NotificationController>();
            notification.PanelFriendRequest = BattleInactive("PanelFriendRequest", note);
            notification.LabelRequestUser = BattleWidget<UILabel>("LabelUser", notification.PanelFriendRequest);
            notification.PanelFriendChallenge = BattleInactive("PanelFriendChallenge", note);
            notification.LabelChallengeUser = BattleWidget<UILabel>("LabelUser", notification.PanelFriendChallenge);
            BattleButton("ButtonAccept", notification.PanelFriendChallenge, notification, "OnButtonAcceptChallengeClick");
            BattleButton("ButtonDecline", notification.PanelFriendChallenge, notification, "OnButtonCancelChallengeClick");
            notification.PanelCoopChallenge = BattleInactive("PanelCoopChallenge", note);
            notification.PanelOfflineChallenge = BattleInactive("PanelOfflineChallenge", note);
            notification.LabelOfflineChallengeUser = BattleWidget<UILabel>("LabelUser", notification.PanelOfflineChallenge);
            BattleButton("ButtonAccept", notification.PanelOfflineChallenge, notification, "OnButtonAcceptChallengeOfflineClick");
            BattleButton("ButtonDecline", notification.PanelOfflineChallenge, notification, "OnButtonCancelChallengeOfflineClick");
            root.SetActive(true);
        }

        static UIButton BattleButton(string name, GameObject parent, MonoBehaviour target, string method)
        {
            GameObject go = BattleChild(name, parent);
            go.AddComponent<BoxCollider>();
            UIButton button = go.AddComponent<UIButton>();
            if (target != null)
            {
                button.onClick.Add(new EventDelegate(target, method));
            }
            return button;
        }

        static T BattleWidget<T>(string name, GameObject parent) where T : Component
        {
            return BattleChild(name, parent).AddComponent<T>();
        }

        static GameObject BattleChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // A GameObject built inactive, so that its components wake once their references are set, as in a scene.
        static GameObject BattleInactive(string name, GameObject parent)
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
