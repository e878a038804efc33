/*
 * Decides whether to open a rate-the-app popup and stores the player's answer in PlayerPrefs.
 * Start waits until all downloads finish and seeds the two preference keys. On iOS or Android it
 * then subscribes CheckShowRating to the profile and content load events. CheckShowRating opens
 * the popup only after a win, once the reminder interval has passed, and only if the player has
 * neither rated nor declined. The three button handlers then either stop the popup for good or
 * restart the interval.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Lanes.Content;
using I2.Loc;

public class RateTheApp : MonoBehaviour
{
	public GameObject popupRateMe;

	/// <summary>
	/// Set only when the listeners were added, so OnDestroy removes exactly what Start registered.
	/// </summary>
	bool isInitialized;

	IEnumerator Start()
	{
        while (!Downloader.AllDownloaded)
        {
            yield return null;
        }

		if (!PlayerPrefs.HasKey("rating_done"))
		{
			// first time
			PlayerPrefs.SetInt("rating_done", 0);
		}

		if (!PlayerPrefs.HasKey("last_remainder_date"))
		{
			// Backdating by the full interval makes the first check pass almost at once. With
			// RATE_THE_APP_TIME 86400 the stored date is one day ago, and
			// TimeExpiredFromLastRemainder returns true once the whole elapsed seconds exceed
			// 86400, about a second later.
			PlayerPrefs.SetString("last_remainder_date", System.DateTime.Now.AddSeconds(- Globals.GetInt("RATE_THE_APP_TIME")).ToString());
		}

		// On other platforms no listener is added, so the popup never opens there.
		if ((Application.platform == RuntimePlatform.IPhonePlayer) || (Application.platform == RuntimePlatform.Android)) 		
		{
			// listen to events
			isInitialized = true;
			Messenger.AddListener (MessengerEventsEnum.PROFILE_LOADED, CheckShowRating);
			Messenger.AddListener (MessengerEventsEnum.CONTENT_LOADED, CheckShowRating);
		}
	}

	void OnDestroy() {
		if(isInitialized) {
			Messenger.RemoveListener (MessengerEventsEnum.PROFILE_LOADED, CheckShowRating);
			Messenger.RemoveListener (MessengerEventsEnum.CONTENT_LOADED, CheckShowRating);
		}
	}

	void CheckShowRating()
	{
		//если проходим обучение, не надо показывать попап.
		if(Tutorial.Running)
			return;

		if(PlayerProfile.Instance.data == null || PlayerProfile.Instance.data.pub == null)
			return;
		
		if (!Downloader.AllDownloaded)
			return;
        
	    List<bool> lastWins = PlayerProfile.Instance.data.pub.last_wins;

		if (lastWins == null)
			return;
		if(PlayerPrefs.GetInt("rating_done") > 0)
			return;
		// check if latest win
		bool isLatestWin = lastWins.Count > 0 && lastWins[lastWins.Count -1];
		// check if popup exists
		if(popupRateMe) {
			// All three must hold together: the last game was won, the interval has passed, and
			// the profile rank is at most 23.
			if (isLatestWin && TimeExpiredFromLastRemainder() && PlayerProfile.Instance.data.pub.rank <= 23) {
				// showup
				popupRateMe.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Truncates the seconds since the stored date to an int and requires them to be strictly
	/// greater than the global interval. The date is written with DateTime.ToString and read back
	/// with Convert.ToDateTime.
	/// </summary>
	bool TimeExpiredFromLastRemainder()
	{
		int timeToShowPopup = Globals.GetInt("RATE_THE_APP_TIME");

		string dateLastPopup = PlayerPrefs.GetString("last_remainder_date");
		System.DateTime parsedDateLastPopup = System.Convert.ToDateTime(dateLastPopup);
		
		return (int)System.DateTime.Now.Subtract(parsedDateLastPopup).TotalSeconds > timeToShowPopup;
	}

	public void OnButtonRatePressed()
	{
		// iOS asks for the native review prompt and every other platform opens the store page; the
		// rated flag is set either way.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			UnityEngine.iOS.Device.RequestStoreReview();
		else
			Application.OpenURL("market://details?id=com.dorrinia.lanes");
		// never show

		PlayerPrefs.SetInt("rating_done", 1);
		popupRateMe.SetActive (false);
	}

	public void OnButtonAskLaterPressed()
	{
		// Restarting the interval from now delays the next popup by the full RATE_THE_APP_TIME
		// seconds.
		PlayerPrefs.SetString("last_remainder_date", System.DateTime.Now.ToString());
		popupRateMe.SetActive (false);
	}

	/// <summary>
	/// Sets the same flag as rating, so CheckShowRating returns early from then on.
	/// </summary>
	public void OnButtonNeverPressed()
	{
		// never show
		PlayerPrefs.SetInt("rating_done", 1);
		popupRateMe.SetActive (false);
	}
}
