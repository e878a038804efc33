/*
 * Builds the Battle tab's war lobby: the rank display, the ranked, casual and challenge buttons,
 * the panel that waits for an opponent, the level-up controller, and the friend challenge panels.
 * Each root is made inactive, its component fields are wired to child objects made under it, and
 * only then is it activated. This way the components wake with their references already set.
 * `BuildChallenges` returns the challenge panel's manager so that the lobby's challenge button can
 * also activate it. `MenuPlayer`, added only with `--play`, clicks the casual button once the
 * profile has loaded.
 */
using UnityEngine;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The war lobby in the Battle tab: the rank, the PLAY (ranked), casual and challenge-your-friends buttons (the
        /// last challenges the friends online and opens the challenge panel), the panel that waits for an opponent
        /// (FightLauncher, whose MatchMakingClient reads the panel's TimeOut, with its bot buttons and error box), the
        /// level-up panel, and the friend challenges (ChallengeClient with the challenge panel and the notification
        /// that asks to accept a friend's challenge).
        /// </summary>
        static partial void BuildBattleLobby()
        {
            // The lobby stays inactive until every child and its references are built; it is
            // activated last.
            GameObject lobby = Inactive("PanelWarLobby", TabPanel("Battle"));
            PanelWarLobbyManager manager = lobby.AddComponent<PanelWarLobbyManager>();
            manager.rank = Child("Rank", lobby).AddComponent<RankVisual>();
            manager.rank.rank_sprite = Widget<UISprite>("Sprite", manager.rank.gameObject);
            manager.rank.rank_value = Widget<UILabel>("Value", manager.rank.gameObject);
            manager.rank.elo_value = Widget<UILabel>("Elo", manager.rank.gameObject);
            manager.panelCampaign = BuildCampaign(lobby);
            manager.friendsController = Inactive("PanelFriends", lobby);
            Button("Button Ranked", lobby, manager, "OnButtonRankedPressed");
            // The casual button has no click target. `OnClickLaunchBattle` on the same object
            // handles it, and `MenuPlayer` finds the button by this exact name.
            Button("Button Casual", lobby, null, null).gameObject.AddComponent<OnClickLaunchBattle>();
            UIButton challenge = Button("Button Challenge", lobby, manager, "OnButtonFriendsChallengePressed");

            manager.waitingOpponentPanel = Inactive("WaitingOpponentPanel", lobby);
            // `TimeOut` is looked up by name, without a namespace, in the assembly that defines
            // `GameManager`, and added as a component.
            manager.waitingOpponentPanel.AddComponent(typeof(GameManager).Assembly.GetType("TimeOut"));
            FightLauncher launcher = manager.waitingOpponentPanel.AddComponent<FightLauncher>();
            launcher.buttonsContainer = Child("Buttons", manager.waitingOpponentPanel);
            Button("Button Bot", launcher.buttonsContainer, launcher, "PlayWithBot");
            Button("Button Cancel", launcher.buttonsContainer, launcher, "Cancel");
            launcher.errorContainer = Child("Error", manager.waitingOpponentPanel);
            Button("Button Close", launcher.errorContainer, launcher, "OnButtonCloseError");

            // Only with the `--play` argument.
            if (Program.Play)
            {
                new GameObject("MenuPlayer").AddComponent<MenuPlayer>();
            }

            // Made at the root of the scene, with no parent. It is activated as soon as
            // `popupLevelUp` is assigned.
            GameObject levelUp = Inactive("XPController", null);
            levelUp.AddComponent<XPController>().panelLevelUp = popupLevelUp;
            levelUp.SetActive(true);

            // The challenge button ends up with two click handlers: the manager's
            // `OnButtonFriendsChallengePressed`, added first, and then the panel's `Activate`.
            FriendsChallengeManager challengePanel = BuildChallenges(lobby, manager.friendsController);
            challenge.onClick.Add(new EventDelegate(challengePanel, "Activate"));
            BuildCoop(lobby);
            lobby.SetActive(true);
        }

        static FriendsChallengeManager BuildChallenges(GameObject lobby, GameObject friends)
        {
            // A scene root of its own rather than a child of the lobby; it is activated only after
            // all the panels below are wired.
            GameObject root = Inactive("ChallengeClient", null);
            ChallengeClient challenges = root.AddComponent<ChallengeClient>();
            challenges.PanelWarLobby = lobby;
            challenges.PanelFriendsController = friends;
            challenges.PanelChallengeNoFriends = Inactive("PanelChallengeNoFriends", root);
            SocialCloseButton(challenges.PanelChallengeNoFriends);

            challenges.PanelFriendsChallenge = Inactive("PanelFriendsChallenge", root);
            GameObject panel = challenges.PanelFriendsChallenge;
            FriendsChallengeManager challenge = panel.AddComponent<FriendsChallengeManager>();
            challenge.LabelWaiting = Widget<UILabel>("LabelWaiting", panel);
            challenge.LabelWaitingFriend = Widget<UILabel>("LabelWaitingFriend", panel);
            challenge.ButtonCancel = Button("ButtonCancel", panel, challenge, "OnButtonCancelClick").gameObject;
            challenge.TextFriendsOnline = Child("TextFriendsOnline", panel);
            challenge.LabelFriendsOnline = Widget<UILabel>("LabelFriendsOnline", panel);
            challenge.LabelFriendJoined = Child("LabelFriendJoined", panel);
            challenge.LabelFriendRejected = Child("LabelFriendRejected", panel);
            challenge.ButtonReady = Button("ButtonReady", panel, challenge, "OnButtonReadyClick").gameObject;
            challenge.LabelFriendName = Widget<UILabel>("LabelFriendName", panel);
            challenge.LabelFriendNotReady = Child("LabelFriendNotReady", panel);
            challenge.LabelFriendReady = Child("LabelFriendReady", panel);
            // The previous-team button sets its direction to -1, and the next-team button keeps
            // the component's default.
            challenge.buttonPrevTeam = Button("ButtonPrevTeam", panel, null, null);
            challenge.buttonPrevTeam.gameObject.AddComponent<ChangeTeamButton>().direction = -1;
            challenge.buttonNextTeam = Button("ButtonNextTeam", panel, null, null);
            challenge.buttonNextTeam.gameObject.AddComponent<ChangeTeamButton>();
            challenge.yourName = Widget<UILabel>("LabelYourName", panel);

            challenges.PanelNotification = Inactive("PanelNotification", root);
            GameObject note = challenges.PanelNotification;
            NotificationController notification = note.AddComponent<NotificationController>();
            notification.PanelFriendRequest = Inactive("PanelFriendRequest", note);
            notification.LabelRequestUser = Widget<UILabel>("LabelUser", notification.PanelFriendRequest);
            notification.PanelFriendChallenge = Inactive("PanelFriendChallenge", note);
            notification.LabelChallengeUser = Widget<UILabel>("LabelUser", notification.PanelFriendChallenge);
            // Only the friend challenge and offline challenge panels get accept and decline
            // buttons. The friend request and coop panels get none here.
            Button("ButtonAccept", notification.PanelFriendChallenge, notification, "OnButtonAcceptChallengeClick");
            Button("ButtonDecline", notification.PanelFriendChallenge, notification, "OnButtonCancelChallengeClick");
            notification.PanelCoopChallenge = Inactive("PanelCoopChallenge", note);
            notification.PanelOfflineChallenge = Inactive("PanelOfflineChallenge", note);
            notification.LabelOfflineChallengeUser = Widget<UILabel>("LabelUser", notification.PanelOfflineChallenge);
            Button("ButtonAccept", notification.PanelOfflineChallenge, notification, "OnButtonAcceptChallengeOfflineClick");
            Button("ButtonDecline", notification.PanelOfflineChallenge, notification, "OnButtonCancelChallengeOfflineClick");
            root.SetActive(true);
            return challenge;
        }
    }

    /// <summary>The player's tap on the war lobby's casual PLAY button, once the main menu has loaded the profile.</summary>
    public class MenuPlayer : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait after the profile has loaded.
        /// </summary>
        public float delay = 2f;

        void Update()
        {
            // `||` short-circuits, so `delay` only counts down once `PlayerProfile.IsLoaded`
            // holds. At 60 frames per second, the default of 2 lasts about 120 frames after
            // loading.
            if (!PlayerProfile.IsLoaded || (delay -= Time.deltaTime) > 0f)
            {
                return;
            }
            // Found by name, so it must match the button built in `BuildBattleLobby`. Destroying
            // the object afterwards makes the click happen only once.
            UICamera.Click(GameObject.Find("Button Casual"));
            Destroy(gameObject);
        }
    }
}
