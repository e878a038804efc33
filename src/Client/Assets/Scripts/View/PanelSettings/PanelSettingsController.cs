/*
 * Fills and runs the settings panel: version, company, user code, music and sound toggles,
 * quality, language list, Facebook state and link buttons. OnEnable refreshes everything from
 * current state and subscribes three handlers that OnDisable removes, so these listeners exist
 * only while the panel is shown. The music and sound handlers write levels, broadcast
 * SETTINGS_CHANGED and log tracking events. A completed Facebook login with a new id is handed to
 * AccountManager to start account linking.
 */
using UnityEngine;
using InGame;
using System.Collections.Generic;
using InGame.Utils;

using ServiceMessages;
using Lanes;

public class PanelSettingsController : MonoBehaviour
{
	const string DEFAULT_URL = "http://dorrinia.net";


	[System.Serializable]
	public class ButtonData
	{
		/// <summary>
		/// Copied to the button's isEnabled in OnEnable.
		/// </summary>
		public bool enable;
		public UIButton button;
	}
	[System.Serializable]
	public class LinkButtonData : ButtonData
	{
		/// <summary>
		/// The click handlers also fall back to DEFAULT_URL when this is cleared to empty.
		/// </summary>
		public string url = DEFAULT_URL;
	}


	public UILabel LabelVersion;
	public UILabel LabelUserId;
	public UILabel LabelCompany;
	public UILabel LabelLanguage;

	public UILabel LabelFacebook;
	public GameObject FacebookLogin;

	public UIToggle MusicButton;
	public UIToggle SoundButton;
	public GameObject languagesParent;
	public UILabel qualityLevel;
	/// <summary>
	/// Index 0 is toggled for High and index 1 for Good, so the array needs at least two entries.
	/// </summary>
	public GameObject[] qualityLevelSelection;

	ServiceMessages.PublicProfile profile;

	// networks
	public ButtonData facebook;
	public ButtonData youtube;
	public ButtonData twitter;
	// information
	public LinkButtonData faq;
	public LinkButtonData credits;
	public LinkButtonData support;
	public LinkButtonData privacy;


	HelpShiftManager helpShiftManager;

	bool musicEnabled;
	bool soundEnabled;

	/// <summary>
	/// Last Facebook id handed to AccountManager, kept so the same id does not start a second link.
	/// </summary>
	string facebookId = string.Empty;

	
	void Awake()
	{
		helpShiftManager = FindObjectOfType<HelpShiftManager>();

		updateQualityButton();

		// The FAQ button is visible only when the global HELPSHIFT_ON equals 1; any other value
		// hides it.
		int isOn = Content.Globals.GetInt("HELPSHIFT_ON");
		faq.button.gameObject.SetActive(isOn == 1);
	}
	
	void OnEnable()
	{
		profile = PlayerProfile.Instance.data.pub;

		if (LabelVersion)
			LabelVersion.text = string.Format("{0} {1}", Application.productName, Application.version);
		
		if (LabelCompany)
			LabelCompany.text = string.Format("{0} {1}", Application.companyName, System.DateTime.Now.Year);
		
		if (LabelUserId)
			LabelUserId.text = profile.usercode;

		// fill toggles
		musicEnabled = SoundSettings.GetMusicLevel() > 0.01f;
		soundEnabled = SoundSettings.GetSoundLevel() > 0.01f;

		// The toggles are set to the inverse, so a checked toggle means muted.
		if (MusicButton)
			MusicButton.Set(!musicEnabled);
		
		if (SoundButton)
			SoundButton.Set(!soundEnabled);

		// Called once before subscribing so the Facebook state is correct even if no status event
		// arrives.
		OnFacebookStatusChanged();
		
		// listen to events
		Messenger.AddListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, OnFacebookStatusChanged);
		Messenger.AddListener(MessengerEventsEnum.QUALITY_CHANGED, updateQualityButton);
		Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, updateLanguageButton);

		// at start select language
		string currentLang = InGame.Utils.LocUtils.GetLanguage();
		int cnt = 0;
		
		// The first scroll view above the language list, if any, is reset to the top before the
		// selected row is located.
		UIScrollView[] ScrollViews = languagesParent.GetComponentsInParent<UIScrollView>(true);
		
		UIScrollView sv = ScrollViews.GetLength(0) <= 0 ? null : ScrollViews[0];
		if(sv != null)
			sv.SetDragAmount(0,0,true);

		var languageSelectors = languagesParent.GetComponentsInChildren<LanguageSelector>(true);
		foreach(var selector in languageSelectors)
		{
			var isSelected = selector.languageCode == currentLang;

			string language = I2.Loc.LocalizationManager.GetLanguageFromCode(selector.languageCode);
			// A language counts as unavailable when the localization manager does not have it, and
			// its button is disabled.
			var isDisabled = !I2.Loc.LocalizationManager.HasLanguage(language, true, true);

			if(isDisabled) {
				var button = selector.GetComponent<UIButton>();
				button.isEnabled = false;
			}

			// An unavailable language never shows as selected, even if it is the current one.
			selector.GetComponent<UIToggle>().Set(isSelected && !isDisabled);
			if(isSelected)
			{
				UIGrid grid = languagesParent.GetComponent<UIGrid>();
				// Here cnt is the number of rows before the selected one. For example, cnt 3 with
				// cellHeight 80 moves the list by 80 × 2.5 = 200. The first row needs no move.
				if(grid != null && sv != null && cnt > 0)
				{
					sv.SetDragAmount(0,0,true);
					sv.MoveRelative(new Vector3(0, grid.cellHeight * (cnt - 0.5f), 0));
				}

				updateLanguageButton(selector.GetComponent<UILabel>().text);
			}
			cnt++;
		}

		// faq is left out because Awake sets its visibility from HELPSHIFT_ON.
		foreach(ButtonData button in new ButtonData[] { facebook, youtube, twitter, credits, support, privacy} )
		{
			if(button.button != null)
			   button.button.isEnabled = button.enable;
		}
	}

	void OnDisable()
	{
		// Broadcast before the listeners are removed.
		Messenger.Broadcast(MessengerEventsEnum.PANEL_SETTINGS_CLOSED);
		
		Messenger.RemoveListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, OnFacebookStatusChanged);
		Messenger.RemoveListener(MessengerEventsEnum.QUALITY_CHANGED, updateQualityButton);
		Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, updateLanguageButton);
	}

	void updateQualityButton()
	{
		if(QualityManager.GetQualityLevel() == QualityManager.QualityLevel.High)
		{
			if (qualityLevel)
				qualityLevel.text = LocUtils.Localize("TID_HIGH");
			
			qualityLevelSelection[0].GetComponent<UIToggle>().value = true;
		}
		
		if(QualityManager.GetQualityLevel() == QualityManager.QualityLevel.Good)
		{
			if (qualityLevel)
				qualityLevel.text = LocUtils.Localize("TID_MEDIUM"); 
			
			qualityLevelSelection[1].GetComponent<UIToggle>().value = true;
		}
	}

	void updateLanguageButton(string lang)
	{
		if (LabelLanguage)
			LabelLanguage.text = lang;
		// Refreshes the quality label too, so its localized text follows the new language.
		updateQualityButton();
	}

	void SetMusicEnabled(bool value) 
	{
		musicEnabled = value;
		// Music is set to either 0 or 1; tracking records the value as True or False.
		SoundSettings.SetMusicLevel(!value ? 0.0f : 1.0f);
		
		Messenger.Broadcast(MessengerEventsEnum.SETTINGS_CHANGED);

		TrackingClient.trackCustomEvent("change_settings", new Dictionary<string, string>() {{"changed_value", "music_level"}, {"new_values", !value ? bool.FalseString : bool.TrueString  }});  
	}
	
	void SetSoundEnabled(bool value) 
	{
		soundEnabled = value;
		SoundSettings.SetSoundLevel(!value ? 0.0f : 1.0f);
		
		Messenger.Broadcast(MessengerEventsEnum.SETTINGS_CHANGED);
		TrackingClient.trackCustomEvent("change_settings", new Dictionary<string, string>() {{"changed_value", "sound_level"}, {"new_values", !value ? bool.FalseString : bool.TrueString }});  
	}

	
	/// <summary>
	/// переключение по состоянию соц.сети
	/// </summary>
	void OnFacebookStatusChanged() 
	{
		Debug.Log("PanelSettings.OnFacebookStatusChanged");

		bool isFacebookLoggedIn = SocialManager.Instance.IsFacebookLoggedIn;

		// The login button is hidden while logged in.
		FacebookLogin.SetActive(!isFacebookLoggedIn);

		if (isFacebookLoggedIn) 
		{
			if(SocialManager.Instance.IsUserLoginComplete) 
			{
				// Only a new id triggers linking, so repeated status events for the same user do
				// nothing.
				if (facebookId != SocialManager.Instance.FacebookId)
				{
					facebookId = SocialManager.Instance.FacebookId;
					LabelFacebook.text = LocUtils.Localize("TID_CONNECTED_FACEBOOK_AS", SocialManager.Instance.FacebookName);

					AccountManager.Instance.OnButtonFacebookLogin(facebookId);
				}
			}
			else 
			{
				// Until the user login completes, only the generic connected text is shown.
				LabelFacebook.text = LocUtils.Localize("TID_CONNECTED");
			}
		} 
		else 
		{
			// Clearing the id lets a later login, even with the same account, start linking again.
			facebookId = string.Empty;
		}
	}
	
	public void OnButtonFacebookClick() 
	{
		SocialManager.Instance.FacebookLogin();
	}

	public void OnButtonMusicClick()
	{
		SetMusicEnabled(!musicEnabled);
	}

	public void OnButtonSoundClick()
	{
		SetSoundEnabled(!soundEnabled);
	}

	public void OnButtonFAQClick()
	{
		// Mobile players get the in-app FAQ from helpShiftManager; other platforms open the faq
		// url, or DEFAULT_URL when it is empty.
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) { // iOS or Android

			helpShiftManager.ShowFAQ();
		} else 
		    Application.OpenURL(!string.IsNullOrEmpty(faq.url) ? faq.url : DEFAULT_URL);
	}

	public void OnButtonCreditsClick()
	{
		Application.OpenURL(!string.IsNullOrEmpty(credits.url) ? credits.url : DEFAULT_URL);
	}

	public void OnButtonSupportClick()
	{
		Application.OpenURL(!string.IsNullOrEmpty(support.url) ? support.url : DEFAULT_URL);
	}

	public void OnButtonPrivacyClick()
	{
		Application.OpenURL(!string.IsNullOrEmpty(privacy.url) ? privacy.url : DEFAULT_URL);
	}
}
