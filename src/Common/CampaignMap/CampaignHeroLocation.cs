/*
 * Places a hero model at this map location once the player profile is available. The hero comes
 * from the unlock order when mission is 0, from the PVE mission's content when mission is
 * positive, and from the heroName field when mission is negative. The prefab is loaded
 * asynchronously from Resources, then instantiated through MainMenuCamera under this transform. It
 * is moved into the "Interactive Scenary" layer, the layer whose camera CampaignMissionMarker
 * uses.
 */
using System.Collections;
using System.Collections.Generic;
using Model;
using UnityEngine;
using Lanes;

public class CampaignHeroLocation : MonoBehaviour
{
	[Comment("only valid if mission >= 0")]
	public int mission = 0;
	[Comment("only valid if mission < 0")]
	public string heroName;
	
	GameObject hero;
		
	void OnEnable()
	{
		if (hero == null)
		{
			StartCoroutine(Setup());
		}
	}
	
	IEnumerator Setup()
	{				
		// Polls each frame, because this can be enabled before the profile has loaded.
		while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
		{
			yield return null;
		}
		
		if (mission == 0)
		{
			// Picks the hero from the fifth unlock-order entry, using the player's unlock preset
			// as the index into its tokens.
			string heroName = Content.UnlockOrder[4].tokens[PlayerProfile.Instance.data.unlock_preset];
			
			if (!string.IsNullOrEmpty(heroName))
			{
				yield return StartCoroutine(LoadHero(heroName, Model.Campaign.Status.Claim));			
			}
		}
		else if (mission > 0)
		{
			var campaignProgress = PlayerProfile.Instance.data.campaignBattles;
			
			// Needs a progress entry at index mission and matching PVE content; otherwise nothing
			// is spawned.
			if (hero == null && campaignProgress.Count > mission && Content.CampaignPVE.ContainsKey(mission.ToString()))
			{
				string heroName = Content.CampaignPVE[mission.ToString()].hero;
				
				if (!string.IsNullOrEmpty(heroName))
				{
					yield return StartCoroutine(LoadHero(heroName, campaignProgress[mission].status));
				}
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(this.heroName))
			{
				yield return StartCoroutine(LoadHero(this.heroName, Model.Campaign.Status.Locked));	
			}
		}
	}
	
	IEnumerator LoadHero(string heroName, Model.Campaign.Status status)
	{
		ResourceRequest resource = Resources.LoadAsync("Characters/" + heroName);
		
		while (!resource.isDone)
		{
			yield return null;
		}
		
		var customSetup = string.Empty;
		
		switch (status) {
		case Model.Campaign.Status.Hidden:
			customSetup = string.Empty;
			break;
		case Model.Campaign.Status.Locked:
			customSetup = string.Empty;
			break;
		case Model.Campaign.Status.Fight:
			customSetup = string.Empty;
			break;
		case Model.Campaign.Status.Claim:
		case Model.Campaign.Status.Completed:
			customSetup = string.Empty;
			break;
		}
		
		// Waits for a frame in which MainMenuCamera reports that no other prefab was instantiated.
		while (MainMenuCamera.instantiatedThisFrame)
		{
			yield return null;
		}
		
		hero = MainMenuCamera.SetupPrefab(resource.asset as GameObject, heroName, MainMenuCamera.PrefabLoadContext.Custom, this.transform, true, customSetup);
		
		// Moves the whole hero hierarchy onto the layer rendered by the map's 3D camera.
		InGame.Utils.UnityUtils.SetLayerRecursively(hero, LayerMask.NameToLayer("Interactive Scenary"));		
	}
}
