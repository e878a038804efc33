/*
 * Shows a player's avatar either as a built-in sprite or as a texture downloaded from the Facebook
 * Graph picture URL, chosen by the avatar name. Every change of name, whether from the property,
 * SetAvatarName, an UPDATE_PROFILE message or a Facebook ID change, ends in UpdateAvatarRoutine.
 * That routine turns on exactly one of the sprite or texture children. Facebook pictures are
 * cached per component in picFB, and for the player also in the static playerPicFB that all player
 * displays share. A failed download clears the cache and falls back to defaultPicture. Message
 * listeners are added in OnEnable and removed in OnDisable, so the two must stay paired.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using Lanes;
using ServiceMessages;
using Avatar = Lanes.Avatar;

public class PlayerAvatarDisplay : MonoBehaviour
{
    /// <summary>
    /// Prefix that marks a Facebook avatar; the rest of the name is the Facebook ID, so
    /// FACEBOOK_AVATAR_ID + "42" means ID "42".
    /// </summary>
    public const string FACEBOOK_AVATAR_ID = "<fb>";
    /// <summary>
    /// Width and height of the empty texture created before the download fills it.
    /// </summary>
    const int FACEBOOK_TEXTURE_SIZE = 128;
    
    public UI2DSprite sprite;
    public UITexture texture;
    /// <summary>
    /// When true, OnEnable subscribes to UPDATE_PROFILE and OnDisable unsubscribes.
    /// </summary>
    public bool listen;
    /// <summary>
    /// When true, Awake fills a missing sprite or texture from the first matching child, including
    /// inactive children.
    /// </summary>
    public bool lookup;
    public Avatar avatarType = Avatar.Circle;
    public string defaultPicture = "Avatars/empty";
	
	[Comment("Remember to set as false for enemies!")]
	public bool isThePlayer;
    
	/// <summary>
	/// Shared by every display with isThePlayer set, so the player's picture is downloaded once and
	/// reused. It is cleared when the Facebook ID changes or a download fails.
	/// </summary>
	static Texture2D playerPicFB;
    [SerializeField]
    private string avatarName;
    
    /// <summary>
    /// Per-instance picture cache; null makes the next Facebook update start a new download.
    /// </summary>
    Texture2D picFB;
    
    /// <summary>Get and set the avatar name. Setting the avatarName automatically updates the avatar display.</summary>
    public string AvatarName
    {
        get { return avatarName; }
        // Unlike SetAvatarName, the setter refreshes at once without waiting for content to
        // download.
        set
        {
            avatarName = value;
            UpdateAvatar();
        }
    }

    /// <summary>
    /// Editor-time default wiring that picks the first UI2DSprite and UITexture among the children,
    /// inactive ones included.
    /// </summary>
    void Reset()
    {
        if (!sprite)
            sprite = GetComponentsInChildren<UI2DSprite>(true).FirstOrDefault();
        if (!texture)
            texture = GetComponentsInChildren<UITexture>(true).FirstOrDefault();
    }
    
    void Awake()
    {
        if (lookup && !sprite)
            sprite = GetComponentsInChildren<UI2DSprite>(true).FirstOrDefault();
        if (lookup && !texture)
            texture = GetComponentsInChildren<UITexture>(true).FirstOrDefault();
    }
    
    /// <summary>
    /// Polls once per frame until Content is downloaded and UnitsData is set, so the avatar lookup
    /// only runs once content is available.
    /// </summary>
    IEnumerator UpdateAvatarWhenContentReady()
    {
        while (!Content.Downloaded || (Content.UnitsData == null))
            yield return null;
        UpdateAvatar();
    }

    void OnEnable()
    {
        StartCoroutine(UpdateAvatarWhenContentReady());

        if (listen)
        {
            Messenger<PublicProfile>.AddListener(MessengerEventsEnum.UPDATE_PROFILE, OnUpdateProfile);
        }
		// Only the player's display follows FACEBOOK_ID_CHANGED, and it applies the loaded profile
		// even when listen is false.
		if(isThePlayer)
		{
			var pp = PlayerProfile.Instance;

            Messenger<string>.AddListener(MessengerEventsEnum.FACEBOOK_ID_CHANGED, SetFaceBookID);
			if((pp != null) && (pp.data != null)) //if player data is already set, it must send this update in order to show the correct information.
			{
				OnUpdateProfile(pp.data.pub);
			}
		}
    }

    /// <summary>
    /// listen and isThePlayer must not change while the component is enabled, or a listener stays
    /// registered after disable.
    /// </summary>
    void OnDisable()
    {
        if (listen)
        {
            Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.UPDATE_PROFILE, OnUpdateProfile);
        }
		if(isThePlayer)
		{
            Messenger<string>.RemoveListener(MessengerEventsEnum.FACEBOOK_ID_CHANGED, SetFaceBookID);
		}
    }

    /// <summary>
    /// Drops both cached pictures so the new ID is downloaded. The name is rewritten only if the
    /// avatar is already a Facebook one, e.g. prefix+"1" with id "2" becomes prefix+"2"; other
    /// avatars are left as they are.
    /// </summary>
    public void SetFaceBookID(string id)
    {
		if(isThePlayer)
		{
			playerPicFB = null;
		}
        
        picFB = null;
        
        if (IsFBAvatar())
        {
             avatarName = FACEBOOK_AVATAR_ID + id;
             StartCoroutine(UpdateAvatarWhenContentReady());
        }
    }

    /// <summary>
    /// If the avatarName starts with FACEBOOK_AVATAR_ID, it is a Facebook avatar with the remainder of the name as the Facebook ID.
    /// </summary>
    /// <param name="name">The avatar name.</param>
    public void SetAvatarName(string name, bool invalidate = false)
    {
        // invalidate clears only this instance's cache, not the shared player picture.
        if (invalidate) picFB = null;
        avatarName = name;
        // Unity refuses to start a coroutine on an inactive object, so an inactive display only
        // stores the name and refreshes in OnEnable.
        if (isActiveAndEnabled)
            StartCoroutine(UpdateAvatarWhenContentReady());
    }

    void UpdateAvatar()
    {
        StartCoroutine(UpdateAvatarRoutine());
    }

    /// <summary>
    /// Waits for the end of the frame and then takes one of three cases. A Facebook name shows the
    /// texture. An empty or null name shows the default picture. Any other name shows the native
    /// sprite, or the default when the lookup returns null.
    /// </summary>
    IEnumerator UpdateAvatarRoutine()
    {
        yield return new WaitForEndOfFrame();

        if (IsFBAvatar())
        {
            if (sprite)
                sprite.gameObject.SetActive(false);
            if (texture)
            {
                string facebookID = GetFacebookID();
                
                texture.gameObject.SetActive(true);
                // The returned texture is shown at once and filled in later by FetchFBPic. A name
                // equal to the bare prefix has an empty ID and loads defaultPicture instead.
                Texture2D pic = !string.IsNullOrEmpty(facebookID) ? GetFBPic(facebookID) : Resources.Load<Texture2D>(defaultPicture);
                // A null result, such as a missing resource, leaves the current texture in place.
                if (pic)
                    texture.mainTexture = pic;
            }
        }
        else if (string.IsNullOrEmpty(avatarName))
        {
            SetDefaultAvatar();
        }
        else
        {
            Sprite avatar = GetNativeAvatar(avatarName, avatarType);
			if (avatar == null) SetDefaultAvatar();
            else
            {
                if (texture)
                    texture.gameObject.SetActive(false);
                if (sprite)
    			{
    			    sprite.sprite2D = avatar;
    			    sprite.gameObject.SetActive(true);
    			}
            }
        }
    }

    void SetDefaultAvatar()
    {
		if (sprite)
            sprite.gameObject.SetActive(false);
		if (texture)
        {
            texture.gameObject.SetActive(true);
            texture.mainTexture = Resources.Load<Texture2D>(defaultPicture);
        }
    }

    string GetFacebookID()
    {
        // For example, FACEBOOK_AVATAR_ID + "42" gives "42", and a non-Facebook name gives an
        // empty string.
        return IsFBAvatar() ? avatarName.Substring(FACEBOOK_AVATAR_ID.Length) : string.Empty;
    }

    bool IsFBAvatar()
    {
        // A name exactly equal to the prefix counts as a Facebook avatar with an empty ID.
        return avatarName != null && avatarName.Length >= FACEBOOK_AVATAR_ID.Length && avatarName.Substring(0, FACEBOOK_AVATAR_ID.Length) == FACEBOOK_AVATAR_ID;
    }

    /// <summary>
    /// Builds a throwaway Unit that carries only the name and asks it for the sprite of the given
    /// shape.
    /// </summary>
    private static Sprite GetNativeAvatar(string avatarName, Avatar avatarType)
    {
        var unit = new Unit { name = avatarName };
        return unit.GetAvatarS(avatarType);
    }

    public void OnUpdateProfile(PublicProfile profile)
    {
		SetAvatar(profile, true);
    }

    /// <summary>
    /// invalidate defaults to false, so LoadFromProfile keeps the cached picture, while
    /// OnUpdateProfile passes true to force a new download.
    /// </summary>
    public void SetAvatar(PublicProfile profile, bool invalidate = false)
    {
        SetAvatarName(profile.avatar, invalidate);
    }

    Texture2D GetFBPic(string facebookID)
    {
        // The player uses the shared static cache and other users use the per-instance cache.
        return !isThePlayer ? GetThisUserFBPic(facebookID) : GetPlayerFBPic(facebookID);
    }

    Texture2D GetPlayerFBPic(string facebookID)
    {
        if (playerPicFB)
            return playerPicFB;
        playerPicFB = new Texture2D(FACEBOOK_TEXTURE_SIZE, FACEBOOK_TEXTURE_SIZE);
        StartCoroutine(FetchFBPic(playerPicFB, facebookID, AbortPlayerFBDownload));
		picFB = playerPicFB;
        return playerPicFB;
    }

    Texture2D GetThisUserFBPic(string facebookID)
    {
        if (picFB)
            return picFB;
        picFB = new Texture2D(FACEBOOK_TEXTURE_SIZE, FACEBOOK_TEXTURE_SIZE);
        StartCoroutine(FetchFBPic(picFB, facebookID, AbortThisFBDownload));
        return picFB;
    }
    
    /// <summary>
    /// Makes up to three attempts, two seconds apart. On success the image is loaded into the given
    /// texture object, so a UITexture already showing it updates. If the third attempt fails, the
    /// error is logged and abortCallback runs. For example, errors on attempts 1 and 2 followed by
    /// success on 3 end without an abort.
    /// </summary>
    static IEnumerator FetchFBPic(Texture2D texture, string facebookId, System.Action abortCallback)
    {
        string url = string.Format("http://graph.facebook.com/{0}/picture?type=large", facebookId);
        int counter = 0;
        bool isDone = false;
        while (!isDone)
        {
            counter++;
            WWW connection = new WWW(url);
            yield return connection;
            if (connection.error == null)
            {
                try
                {
                    connection.LoadImageIntoTexture(texture);
                    isDone = true;
                }
                catch (System.Exception e)
                {
                    if (counter >= 3)
                    {
                        Debug.LogError("FetchFBPic exception: " + e);
                        abortCallback();
                        isDone = true;
                    }
                }
            }
            else if (counter >= 3)
            {
                Debug.LogError("FetchFBPic connection error: " + connection.error);
                abortCallback();
                isDone = true;
            }
            if (!isDone)
                yield return new WaitForSeconds(2);
        }
    }

    void AbortThisFBDownload()
    {
        picFB = null;
        if (texture)
            texture.mainTexture = Resources.Load<Texture2D>(defaultPicture);
    }
    
    /// <summary>
    /// Also clears the static cache, so every player display downloads again on its next update.
    /// </summary>
    void AbortPlayerFBDownload()
    {
        picFB = null;
        playerPicFB = null;
        if (texture)
            texture.mainTexture = Resources.Load<Texture2D>(defaultPicture);
    }

    /// <summary>
    /// Hides both children, but still loads defaultPicture into the hidden texture.
    /// </summary>
    internal void Clear()
    {
        if (sprite)
            sprite.gameObject.SetActive(false);
        if (texture)
        {
            texture.gameObject.SetActive(false);
            texture.mainTexture = Resources.Load<Texture2D>(defaultPicture);
        }
    }
}
