/*
 * When enabled, hides all end-of-season popups and polls each frame until content is downloaded
 * and the profile is loaded. Then, for a player flagged with a new season and more than three
 * battles, it waits two seconds and shows the end-season panel. It clears the flag both locally
 * and on the server, so the panel appears only once.
 */
using UnityEngine;
using Model;
using Lanes;
using System.Collections;

public class EndSeasonController : MonoBehaviour
{
    public GameObject panel_end_season;
    public GameObject popup_end_season;
	public GameObject popup_end_season_reward;
	public GameObject popup_new_season;
	public GameObject container_title;

    private void OnEnable()
    {
        panel_end_season.SetActive(false);
        popup_end_season.SetActive(false);
		popup_end_season_reward.SetActive(false);
		popup_new_season.SetActive(false);
		StartCoroutine(CheckNewSeason());
    }

	private IEnumerator CheckNewSeason(){
		while (!Content.Downloaded || PlayerProfile.Instance == null || PlayerProfile.Instance.data == null) {
			yield return null;
		}

		if (PlayerProfile.Instance.data.new_season && PlayerProfile.Instance.data.numBattles > 3)
			StartCoroutine (ShowPanel ());
	}

	private IEnumerator ShowPanel(){
		yield return new WaitForSeconds (2.0f);
		panel_end_season.SetActive (true);
		popup_end_season.SetActive (true);
		container_title.SetActive (true);
		PlayTweens.Play(panel_end_season, 25);
		PlayerProfile.Instance.data.new_season = false;
		ClientSession.instance.Send("SeasonResetNewSeasonFlag");
	}
}
