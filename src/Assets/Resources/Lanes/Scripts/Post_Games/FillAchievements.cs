/*
 * Builds the achievement list in a scroll view, showing either gem-reward or avatar-reward
 * achievements. Two badges show how many achievements in each category can be claimed. Start sets
 * the badges, fills the grid and refreshes the game-services achievements. It also subscribes to
 * game-service id changes so it can toggle the sign-in buttons. Reload asks the server for a fresh
 * profile and rebuilds the badges and the grid when PROFILE_LOADED arrives. showChallenges and
 * showAvatars switch the filter and rebuild the grid without losing the scroll position.
 */
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;

public class FillAchievements : MonoBehaviour
{
    public GameObject achievementPrefab;
    public UIScrollView scrollView;
    public UIGrid grid;
    public int childDepth;
    public GameObject ChallengeNotification;
    public GameObject AvatarNotification;
    public GameObject[] ButtonGameServicesOff;

    PlayerProfileData profile;

    float prevDragX;
    float prevDragY;

    /// <summary>
    /// When false, the grid lists achievements with a gem reward; when true, those with avatar
    /// rewards. An achievement with both kinds of reward appears under each filter.
    /// </summary>
    bool isAvatar = false;

    /// <summary>
    /// Lets OnDestroy remove the listener only if Start has added it.
    /// </summary>
    bool isStarted;

    GameServicesManager gps_manager;

    void Awake()
    {
        profile = PlayerProfile.Instance.data;
        gps_manager = FindObjectOfType<GameServicesManager>();
    }

    void Start()
    {
        prevDragX = 0;
        prevDragY = 0;
        isAvatar = false;

        notificationLogic();
        PopulateGrid();
        isStarted = true;

        if (gps_manager)
        {
            gps_manager.UpdateAchievements();
            // Applies the current login state at once instead of waiting for the next id change.
            OnGameServicesLogin(gps_manager.GameServiceId);
        }

        Messenger<string>.AddListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, OnGameServicesLogin);
    }

    void OnDestroy()
    {
        if (isStarted)
        {
            Messenger<string>.RemoveListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, OnGameServicesLogin);
        }
    }

    void OnGameServicesLogin(string gameServiceId)
    {
        if (ButtonGameServicesOff != null)
        {
            foreach (var button in ButtonGameServicesOff)
            {
                // Buttons show only while the player is neither logged in nor logging in. The id
                // argument is not used.
                button.SetActive(!gps_manager.IsLoggedIn && !gps_manager.IsLoggingIn);
            }
        }
    }

    void PopulateGrid()
    {
        // Saves the scroll position before the rebuild so it can be restored after repositioning.
        InGame.Utils.UnityUtils.GetDragAmount(scrollView, out prevDragX, out prevDragY);

        NGUITools.DestroyChildren(grid.transform);
        for (int i = 0; i < profile.achievements.Count; i++)
        {
            ServiceMessages.Achievement achievement = profile.achievements[i];
            Model.Achievement model = Content.Achievements[achievement.id];

            if (isAvatar && model.reward.avatars.Count == 0)  continue;
            if (!isAvatar && model.reward.gems == 0) continue;

            GameObject achievementGO = NGUITools.AddChild(grid.gameObject, achievementPrefab);
            UIDragScrollView dragScrollView = achievementGO.GetComponent<UIDragScrollView>();
            dragScrollView.scrollView = scrollView;

            achievementGO.GetComponent<UIWidget>().depth = childDepth;
            // Receives the index into the profile's list, not the entry's position in the filtered
            // grid.
            achievementGO.GetComponent<AchievementWidgetController>().Setup(this, profile, i, model);
            // Zero padding makes alphabetic sorting follow numeric order: order 7 becomes
            // Achievement_007 and sorts before Achievement_012.
            achievementGO.name = "Achievement_" + model.order.ToString("000");
        }

        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.Reposition();
        scrollView.RestrictWithinBounds(true);
        scrollView.SetDragAmount(prevDragX, prevDragY, true);
    }

    public void Reload()
    {
        // This listener fires once, because MsgReceiveProfileLoaded removes it as soon as it runs.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
        ClientSession.instance.Send("ProfileRequest");
        Messenger<PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, profile.pub);
    }

    void MsgReceiveProfileLoaded()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
        notificationLogic();
        PopulateGrid();
    }

    public void showChallenges ()
    {
        isAvatar = false;
        PopulateGrid();
    }

    public void showAvatars()
    {
        isAvatar = true;
        PopulateGrid();
    }

    public void showAchievementsUI()
    {
        if (gps_manager)
        {
            if (gps_manager.IsLoggedIn)
            {
                gps_manager.ShowAchievementsUI();
            }
            else
            {
                gps_manager.SignIn();
            }
        }
    }

    void notificationLogic ()
    {
        int challengeNotif = 0;
        int avatarNotif = 0;
        for (int i = 0; i < profile.achievements.Count; i++)
        {
            ServiceMessages.Achievement achievement = profile.achievements[i];
            Model.Achievement model = Content.Achievements[achievement.id];

            // An achievement that can be claimed and rewards both gems and avatars is counted on
            // both badges.
            if (Model.Achievements.CanClaim(achievement) && model.reward.gems != 0)
            {
                challengeNotif++;
            }
            if (Model.Achievements.CanClaim(achievement) && model.reward.avatars.Count >0)
            {
                avatarNotif++;
            }
        }
        // A count of zero hides its badge.
        ChallengeNotification.SetActive(challengeNotif != 0);
        ChallengeNotification.GetComponent<UILabel>().text = challengeNotif.ToString();

        AvatarNotification.SetActive(avatarNotif != 0);
        AvatarNotification.GetComponent<UILabel>().text = avatarNotif.ToString();
    }
}
