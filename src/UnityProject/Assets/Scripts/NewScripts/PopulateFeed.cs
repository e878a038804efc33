/*
 * Fills one feed entry and, when opened, follows its link, falls back to an alternate link, marks
 * one-time entries read and grants any attached reward.
 */
using System.Collections;
using ServiceMessages;
using InGame;
using Lanes;
using Model;
using UnityEngine;

public class PopulateFeed : MonoBehaviour
{
	public UITexture image;

	public UILabel icon;

	public UILabel title;
	
	public UILabel body;

	private Feed feed;

	public void Setup(Feed feed)
	{
		// A copy is kept for OpenURLRoutine, so later changes to the passed feed do not change the
		// link or reward used.
		this.feed = feed.Copy();
		// Coroutines cannot start on an inactive object, so an entry set up while inactive gets no
		// image from this call.
		if (isActiveAndEnabled)
		{
			StartCoroutine(LoadTextureFromURL(image, feed.image_url));
		}
		title.text = feed.title;
		body.text = feed.body;
		icon.text = feed.icon;
	}
	
	private IEnumerator LoadTextureFromURL(UITexture image, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		
		image.mainTexture = www.texture;
	}

	public void OpenURL()
	{
		StartCoroutine(OpenURLRoutine());
	}
	
	private IEnumerator OpenURLRoutine()
	{
		
		// leftApp is reset here and set by OnApplicationPause if opening the link sends the app to
		// the background within a second; if it stays false, link_alt is opened when present.
		leftApp = false;
		Application.OpenURL(feed.link);

		yield return new WaitForSeconds (1);

		if (leftApp) {
			leftApp = false;
		} else if (!string.IsNullOrEmpty (feed.link_alt)) {
			Application.OpenURL (feed.link_alt);
		}

		if (feed.once)
		{
			ClientSession.instance.Send("MarkAsRead", feed.id);
		}

		// The reward is applied to the local profile, the header is refreshed, feeds are requested
		// again and the gems popup is shown.
		if (feed.reward != null)
		{
			TrackingClient.trackReward(feed.reward, "read_feed", feed.id);
			Model.Profile.Reward (feed.reward, PlayerProfile.Instance.data, Content.Parser);
			LabelsManager.instance.UpdateHeader ();
			ClientSession.instance.Send("FeedsRequest");
			Messenger<int>.Broadcast (MessengerEventsEnum.SHOW_GEMS_REWARD, feed.reward.gems);
		}
	}

	private bool leftApp = false;	
	void OnApplicationPause()
	{
		leftApp = true;
	}
}
