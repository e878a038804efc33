/*
 * Drives the player's own profile panel. LoadFromProfile copies a PublicProfile into the rank, ID,
 * name, avatar, flag and notification widgets. The Set methods write edits into
 * PlayerProfile.Instance.data.pub, then SaveProfile broadcasts UPDATE_PROFILE and saves. That
 * broadcast returns through OnUpdateProfile, which stores the profile and reloads the panel, so
 * every edit redraws every widget. Instance is the most recently awakened controller, and Awake
 * expects PlayerProfile.Instance to already hold data.
 */
using UnityEngine;
using ServiceMessages;
using System.Collections.Generic;
using Model;
using InGame.Utils;
using Lanes;

public class UserProfileController:MonoBehaviour
{
    public RankVisual rank;
    public UILabel userIDLabel;
    public UILabel editableUserNameLabel;
    public SetSelectedAvatar setSelectedAvatar;
    public PlayerAvatarDisplay avatar;
	public PlayerCountryDisplay country;
    public List<CopyValuesFromObj> copiers;
    public GameObject notification;
    public List<GameObject> activeIfEditable;
    public List<GameObject> inactiveIfEditable;
	public GameObject PanelProfile;
	public GameObject PanelStats;
    /// <summary>
    /// Only one flag marker is visible at a time, through CurrentFlagMarker.
    /// </summary>
    GameObject currentFlagMarker;

    bool isLoaded;

    public static UserProfileController Instance { get; private set; }

    public GameObject CurrentFlagMarker
    {
        get { return currentFlagMarker; }
        set
        {
            // Hides the previous marker before showing the new one; assigning null hides both.
            if (currentFlagMarker != null)
                currentFlagMarker.SetActive(false);
            currentFlagMarker = value;
            if (currentFlagMarker != null)
                currentFlagMarker.SetActive(true);
        }
    }

    /// <summary>
    /// Reads and writes straight through to PlayerProfile.Instance.data.pub, so it needs loaded
    /// profile data.
    /// </summary>
    public string FlagId { 
		get { return PlayerProfile.Instance.data.pub.flag; }
        private set { PlayerProfile.Instance.data.pub.flag = value; }
    }

	void Awake()
    {
        Instance = this;

		var pp = PlayerProfile.Instance;
        if (!isLoaded)
			LoadFromProfile( pp.data.pub );

        var input = editableUserNameLabel.GetComponent<UIInput>();
        if (input != null)
            input.value = pp.data.pub.username;

        Messenger<PublicProfile>.AddListener(MessengerEventsEnum.UPDATE_PROFILE, OnUpdateProfile);
    }

    void OnDestroy()
    {
        Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.UPDATE_PROFILE, OnUpdateProfile);
    }
    
    /// <summary>
    /// Reloading the stored profile discards unsaved widget state, e.g. a previewed avatar reverts
    /// when the panel closes.
    /// </summary>
    void OnDisable()
    {
        if (PlayerProfile.IsLoaded)
            LoadFromProfile(PlayerProfile.Instance.data.pub);
    }

	void OnUpdateProfile(PublicProfile pub)
	{
        // Replaces the stored public profile with the broadcast one, which is the same object when
        // the broadcast came from SaveProfile.
        PlayerProfile.Instance.data.pub = pub;
		LoadFromProfile(pub);
	}
	
    /// <summary>
    /// Passing isEditable as false, for a read-only view, turns off the name input and its collider
    /// and swaps the two object lists. The pending avatar selection is only reset when the view is
    /// editable.
    /// </summary>
    public void LoadFromProfile(PublicProfile pub, bool isEditable = true)
    {
        isLoaded = true;
        
        rank.init(pub.rank, true, Profile.getPlayerScore(pub), false);
        if (userIDLabel != null)
            userIDLabel.text = LocUtils.Localize( "TID_ID_NUMBER", pub.usercode );
        
        if (editableUserNameLabel != null)
        {
            editableUserNameLabel.GetComponent<UIInput>().enabled = isEditable;
            editableUserNameLabel.GetComponent<BoxCollider>().enabled = isEditable;
        }

        foreach (var element in activeIfEditable)
            element.SetActive(isEditable);
        foreach (var element in inactiveIfEditable)
            element.SetActive(!isEditable);

        if (avatar != null)
        {
            avatar.SetAvatar(pub);
        }

        if (setSelectedAvatar != null)
        {
            if (isEditable)
            {
                setSelectedAvatar.PreviousAvatarName = pub.avatar;
                setSelectedAvatar.AvatarName = pub.avatar;
            }
        }

        if (country != null)
        {
            country.SetFlag(pub.flag);
        }
        if (notification != null)
        {
            // Shown only when the avatar is still "empty" and some claimed achievement rewards at
            // least one avatar.
            notification.SetActive(checkAvailableAvatars() && pub.avatar == "empty");
        }
        
        // Copiers run last, after every widget above has been set.
        foreach (var copier in copiers)
            copier.Copy();
    }
    public void OnShowProfile()
    {
        this.gameObject.SetActive(true);
        PanelProfile.SetActive(true);
        PanelStats.SetActive(false);
    }
    public void OnShowStats()
    {
        this.gameObject.SetActive(true);
        PanelProfile.SetActive(false);
        PanelStats.SetActive(true);
    }

    /// <summary>
    /// For example, the bare prefix becomes prefix plus the Facebook ID, while "knight" stays
    /// "knight".
    /// </summary>
    public string GetSelectedAvatarName(string name)
    {
        switch (name)
        {
        case PlayerAvatarDisplay.FACEBOOK_AVATAR_ID:
            return PlayerAvatarDisplay.FACEBOOK_AVATAR_ID + PlayerProfile.Instance.data.facebook_id;
        default:
            return name;
        }
    }

    /// <summary>
    /// Uses the same mapping as GetSelectedAvatarName, but stores the result in the profile and
    /// saves.
    /// </summary>
    public void SetAvatar(string name)
    {
        var pp = PlayerProfile.Instance;
        switch (name)
        {
        case PlayerAvatarDisplay.FACEBOOK_AVATAR_ID:
            pp.data.pub.avatar = PlayerAvatarDisplay.FACEBOOK_AVATAR_ID + pp.data.facebook_id;
            break;
        default:
            pp.data.pub.avatar = name;
            break;
        }
        SaveProfile();
    }

    public void SetPlayerName()
    {
        var input = editableUserNameLabel.GetComponent<UIInput>();
        // A name shorter than three characters, such as "ab", is rejected by restoring the saved
        // name, and nothing is saved.
        if (input.value.Length < 3)
        {
            input.value = PlayerProfile.Instance.data.pub.username;
            return;
        }
        PlayerProfile.Instance.data.pub.username = input.value;
        SaveProfile();
    }

    public void SetFlag(string id, GameObject flagMarker)
    {
        CurrentFlagMarker = flagMarker;
        PlayerProfile.Instance.data.pub.flag = id;
        SaveProfile();
    }

    /// <summary>
    /// The broadcast comes first, so listeners, this controller included, reload from pub before
    /// Save writes it.
    /// </summary>
    void SaveProfile()
    {
		Messenger<PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, PlayerProfile.Instance.data.pub);
        PlayerProfile.Instance.Save();
    }

    /// <summary>
    /// Returns true at the first claimed achievement whose reward lists any avatar; an empty
    /// achievement list gives false.
    /// </summary>
    bool checkAvailableAvatars()
    {
        foreach (var ach in PlayerProfile.Instance.data.achievements)
        {
            if (ach.claimed)
            {
                if (Content.Achievements[ach.id.ToString()].reward.avatars.Count > 0)
                    return true;
            }
        }
        return false;
    }
}
