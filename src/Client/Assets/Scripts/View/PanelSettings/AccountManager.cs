/*
 * Links the current player account to a Facebook or game-service identity through server messages
 * and drives the three account panels. A link starts either from the game-service id event or from
 * OnButtonFacebookLogin. Both store the service and account id in shared fields, make sure
 * OnMessage is subscribed, and send AccountLinkSocial unforced. OnMessage shows either the
 * choose-account panel with both profiles or the result popup. The button handlers then send the
 * forced link or a social-id update with the same stored id. A successful link answer sets a flag
 * that restarts the client once the result popup is dismissed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using Lanes;

public class AccountManager : MonoBehaviour
{
	public const string FACEBOOK_ID = "fb";
	public const string GAMESERVICE_ID = "gp";
	/// <summary>
	/// Prepended to game-service ids before they are sent; for example, the id abc is sent as
	/// &lt;gp&gt;abc.
	/// </summary>
	public const string GAMESERVICE_PREFIX_ID = "<gp>"; // reserved ids

	public GameObject panelChooseAccount;
	public GameObject panelAccountConfirmation;
	public GameObject panelAccountInformation;
	public FillProfileFields curAccount;
	public FillProfileFields linkAccount;
	public UILabel labelAccountHeader;
	public UILabel labelAccountMessage;

	/// <summary>
	/// Service and id of the link in progress. OnGameServiceIdChanged or OnButtonFacebookLogin sets
	/// them, and the confirmation buttons reuse them, so the buttons need one of those calls to run
	/// first.
	/// </summary>
	string curAccountId;
	string curService;

	bool isInitialized;
	bool isStarted;

	/// <summary>
	/// Set by a successful AccountLinkSocialAnswer and consumed by
	/// OnPopupLinkAccountConfirmationClick.
	/// </summary>
	bool restartClient = false;
	
	/// <summary>
	/// Assigned in Awake; the settings panel reaches the link flow through it.
	/// </summary>
	public static AccountManager Instance { get; private set; }

	void Awake() 
	{
		Instance = this;

		// Deactivating the object here makes Unity defer Start until the object is shown, so the
		// connection wait may not run yet. For that reason the link entry points call OnConnected
		// themselves.
		gameObject.SetActive(false);
		
		if (panelChooseAccount)
			panelChooseAccount.SetActive(false);
		
		if (panelAccountConfirmation)
			panelAccountConfirmation.SetActive(false);

		if (panelAccountInformation)
			panelAccountInformation.SetActive(false);

		// Handles a game service that is already logged in when this object wakes, in addition to
		// later changes reported through the event.
		if (GameServicesManager.instance != null && GameServicesManager.instance.IsLoggedIn)
        {
           CheckGameServiceIdChanged(GameServicesManager.instance.GameServiceId);
        }

		// listen to events
		isInitialized = true;
		Messenger<string>.AddListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, CheckGameServiceIdChanged);
	}

	IEnumerator Start()
	{
		// wait for connection
		while (!ClientSession.IsConnected)
			yield return null;

		OnConnected();
	}

	void OnConnected()
	{
		// The guard keeps the message callback from being added twice, since OnConnected runs from
		// Start and from every link request.
		if (!isStarted)
		{
			isStarted = true;
			
			// register to messasges from server
			ClientSession.instance.OnMessage += new ClientSession.Callback(OnMessage);
		}
	}

	void OnDestroy() 
	{
		if(isInitialized) {
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, CheckGameServiceIdChanged);
		}

		// Removing a freshly created delegate works because delegates for the same method on the
		// same instance compare equal.
		if (isStarted)
			ClientSession.instance.OnMessage -= new ClientSession.Callback(OnMessage);
	}
	
	/// <summary>
	/// Nothing is saved or sent during the tutorial, for a null or empty id, or when the id matches
	/// the one already in the profile. A new id is stored and saved before the link request goes
	/// out.
	/// </summary>
	void CheckGameServiceIdChanged(string gameServiceId)
	{
		bool gameServiceChanged = false;

		//если проходим обучение, не надо показывать попап.
		if(Tutorial.Running)
			return;
		
		if(string.IsNullOrEmpty(gameServiceId))
			return;

		if (PlayerProfile.Instance.data.gameservice_id != gameServiceId)
		{
			PlayerProfile.Instance.data.gameservice_id = gameServiceId;
			PlayerProfile.Instance.Save();
			gameServiceChanged = true;
		}
		
		if (gameServiceChanged)
			OnGameServiceIdChanged(gameServiceId);
	}
	
	/// <summary>
	/// Sends the unforced request; the forced one goes out only after the player confirms in the
	/// choose-account panel.
	/// </summary>
	void OnGameServiceIdChanged(string gameServiceId)
	{
		Debug.Log("AccountManager.OnGameServiceIdChanged = " + gameServiceId);

		curService = GAMESERVICE_ID;
        curAccountId = GAMESERVICE_PREFIX_ID + gameServiceId;

		OnConnected();

		// execute transfer account
		ClientSession.instance.Send("AccountLinkSocial", curAccountId, false);
	}

	// обрабатываем сообщения с сервера для связывания аккаунта
	void OnMessage(Message msg)
	{
		// Messages of any other type are ignored. Each handled type first activates this object,
		// which Awake left inactive, and then the matching panel.
		if(  msg.Type == "AccountUpdateSocialIdAnswer")
		{
			labelAccountHeader.text = InGame.Utils.LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_HEADER");
			labelAccountMessage.text = InGame.Utils.LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_DESC");
			gameObject.SetActive(true);
			panelAccountConfirmation.SetActive(true);
		}
		else if( msg.Type == "AccountLinkSocialProfile")
		{
			// Summary of the other account, parsed from the message and shown beside the current
			// profile so the player can pick one.
			var serverInfo = new AccountSummary();
			serverInfo.ParseFromMessage(msg);
			linkAccount.UpdateProfile(serverInfo.pub);
			linkAccount.UpdateGems(serverInfo.gems);
			linkAccount.UpdateTimestamp(serverInfo.timestamp);
			
			curAccount.UpdateProfile(PlayerProfile.Instance.data.pub);
			curAccount.UpdateGems(PlayerProfile.Instance.data.gems);
			
			gameObject.SetActive(true);
			panelChooseAccount.SetActive(true);
		}
        else if( msg.Type == "AccountLinkSocialAnswer")
        {
			// The first boolean of the answer is the success flag. On success the restart waits
			// until the player dismisses the popup.
			if(msg.GetBoolean(0))
			{
				restartClient = true;
				labelAccountHeader.text = InGame.Utils.LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_HEADER");
				labelAccountMessage.text= InGame.Utils.LocUtils.Localize("TID_LINK_SELECT_ACCOUNT_SUCCESS_PREVIOUS_DESC");
				TrackingClient.trackCustomEvent("link_account", Tracking.Parameters("target_sns", curService));
			}
			else
			{
				labelAccountHeader.text = InGame.Utils.LocUtils.Localize("TID_LINK_FAILURE_HEADER");
				labelAccountMessage.text = InGame.Utils.LocUtils.Localize("TID_LINK_FAILURE_DESC");
			}
			// se muestra mensaje de exito o derrota
			gameObject.SetActive(true);
			panelAccountConfirmation.SetActive(true);
        }
    }


    /// <summary>
    /// Sends AccountLinkRestore with the given force flag; no panel is touched here.
    /// </summary>
    public void LinkRestore(bool force)
    {
        ClientSession.instance.Send("AccountLinkRestore", force);
    }
	
	public void OnButtonFacebookLogin(string facebookId)
	{
		Debug.Log("AccountManager.OnButtonFacebookLogin : facebookId=" + facebookId);
		
		curService = FACEBOOK_ID;
		curAccountId = facebookId;
		
		OnConnected();
					
		// execute transfer account
		ClientSession.instance.Send("AccountLinkSocial", curAccountId, false);
	}
	
	/// <summary>
	/// Repeats the link for the stored id with force set to true and closes the choose panel.
	/// </summary>
	public void OnButtonLinkAccountConfirmationClick()
	{
		ClientSession.instance.Send("AccountLinkSocial", curAccountId, true);
		gameObject.SetActive(false);
		panelChooseAccount.SetActive(false);
	}

	/// <summary>
	/// Keeps the current account by sending AccountUpdateSocialId for the stored id; its answer
	/// opens the success popup.
	/// </summary>
	public void OnButtonLinkAccountCurrentClick()
	{
		ClientSession.instance.Send("AccountUpdateSocialId", curAccountId);
		gameObject.SetActive(false);
		panelChooseAccount.SetActive(false);
	}
	
	public void OnButtonLinkAccountCancelClick()
	{
		gameObject.SetActive(false);
		panelChooseAccount.SetActive(false);
	}
	
	public void OnPopupLinkAccountConfirmationClick()
	{
		gameObject.SetActive(false);
		panelAccountConfirmation.SetActive(false);

		// The flag is cleared before restarting, so a second click cannot restart again.
		if(restartClient)
		{
			restartClient = false;
			// se reinicia el controlador
			ClientSession.instance.RestartClient();
		}
	}
	
	public void OnButtonLinkAccountInformationClick()
	{
		gameObject.SetActive(false);
		panelAccountInformation.SetActive(false);
	}
}
