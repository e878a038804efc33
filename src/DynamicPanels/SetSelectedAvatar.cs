/*
 * Holds the avatar picked in the profile editor before it is saved. Setting AvatarName previews it
 * on the attached display, Activate saves it, and ResetSprite restores the name last seen on
 * UPDATE_PROFILE.
 */
using UnityEngine;
using ServiceMessages;

public class SetSelectedAvatar : MonoBehaviour
{
    public PlayerAvatarDisplay avatar;

    /// <summary>Get or set the avatar selection. Set always switches to the attached avatar.</summary>
    public string AvatarName
    {
        get { return avatar.AvatarName; }
        set
        {
            // Does nothing when no UserProfileController exists. The bare Facebook prefix is
            // expanded to the prefix plus the player's Facebook ID.
            var userProfileController = UserProfileController.Instance;
            if (userProfileController)
                avatar.SetAvatarName(userProfileController.GetSelectedAvatarName(value));
        }
    }
    
    public string PreviousAvatarName { get; set; }

    void Awake()
    {
        Messenger<PublicProfile>.AddListener(MessengerEventsEnum.UPDATE_PROFILE, UpdateProfile);
    }

    void UpdateProfile(PublicProfile profile)
    {
            PreviousAvatarName = profile.avatar;
    }

    public void Activate()
    {
		var userProfileController = UserProfileController.Instance;
        // Saves the name the display now holds, which is already expanded.
        userProfileController.SetAvatar(AvatarName);
    }

    public void ResetSprite()
    {
        avatar.SetAvatarName(PreviousAvatarName);
    }
}
