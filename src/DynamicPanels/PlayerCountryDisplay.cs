/*
 * Shows the player's country flag sprite and localized country name, looked up by flag ID in
 * Content.CountryFlags. With listen on, it follows profile-load, profile-update and
 * language-change messages from Awake until OnDestroy, so it keeps updating while disabled.
 * Updates read the flag from PlayerProfile.Instance, not from the broadcast profile. An empty or
 * unknown ID shows the "no_flag" sprite with an empty name.
 */
using System.Linq;
using UnityEngine;
using ServiceMessages;
using Lanes;
using InGame.Utils;

public class PlayerCountryDisplay : MonoBehaviour
{
    public UISprite flag;
    public UILabel countryName;
    public bool listen = true;
    public bool lookup = true;
    
    void Awake() 
    {
        if (lookup && !flag)
            flag = GetComponentsInChildren<UISprite>(true).FirstOrDefault();
        if (lookup && !countryName)
            countryName = GetComponentsInChildren<UILabel>(true).FirstOrDefault();
        
        if (listen)
        {
            Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
            Messenger<PublicProfile>.AddListener(MessengerEventsEnum.UPDATE_PROFILE, ProfileUpdated);
            
            Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
        }
    }

    void OnDestroy() 
    {
        if (listen) 
        {
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
            Messenger<PublicProfile>.RemoveListener(MessengerEventsEnum.UPDATE_PROFILE, ProfileUpdated);
            
            Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
        }
    }
    
	void ProfileUpdated(PublicProfile profile) 
	{
		ProfileLoaded();
	}
	
	/// <summary>
	/// Only the name is localized again; the flag sprite does not depend on the language.
	/// </summary>
	void LanguageChanged(string lang)
	{
		var profile = PlayerProfile.Instance;
		if (profile == null || profile.data == null || profile.data.pub == null)
			return;
		this.SetCountryName(profile.data.pub.flag);
	}
	
	void ProfileLoaded() 
	{
		var pp = PlayerProfile.Instance;
		// Unlike SetFlag, this check has no upper-case retry, so an ID that only matches after
		// ToUpper clears the display.
		if((!string.IsNullOrEmpty(pp.data.pub.flag)) && Content.CountryFlags.Keys.Contains(pp.data.pub.flag)) 
		{
			this.SetFlag (pp.data.pub.flag);
			SetCountryName(pp.data.pub.flag);
		} 
		else 
		{
			Clear();
		}
	}

    /// <summary>
    /// Tries the ID as given, then upper-cased, e.g. "fr" becomes "FR" when only that key exists.
    /// The sprite name is the entry's id in lower case, and an unknown ID leaves the display
    /// unchanged.
    /// </summary>
    public void SetFlag(string FlagId) 
	{
        if (string.IsNullOrEmpty(FlagId)) 
            return;
		if(!Content.CountryFlags.Keys.Contains(FlagId)) 
		{
			FlagId = FlagId.ToUpper();
		}
        if (Content.CountryFlags.Keys.Contains(FlagId))
		{
			var flagItem = Content.CountryFlags[FlagId];
            if (flag != null)
			{
				flag.spriteName = flagItem.id.ToLower();
			}
			
			SetCountryName(FlagId);
		}
	}
	
	/// <summary>
	/// Does nothing for an empty or unknown ID, keeping the previous name.
	/// </summary>
	void SetCountryName(string FlagId) 
	{
		if(!string.IsNullOrEmpty(FlagId) && Content.CountryFlags.Keys.Contains(FlagId))
		{
			var flagItem = Content.CountryFlags[FlagId];
			if(countryName != null) 
			{
				countryName.text = LocUtils.Localize(flagItem.name);
			}
		}
	}

	internal void Clear()
	{
		if (flag != null)
			flag.spriteName = "no_flag";
		if (countryName != null)
			countryName.text = string.Empty;
	}
}
