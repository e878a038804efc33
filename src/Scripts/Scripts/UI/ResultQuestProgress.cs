/*
 * On GAME_ON_FINISHED, compares one quest in the game result's profile against a copy of the
 * stored player profile. If any stage changed from incomplete to complete, it shows the quest's
 * localized name and the check mark. Otherwise it destroys its own object.
 */
using UnityEngine;

using InGame.Utils;

public class ResultQuestProgress : MonoBehaviour
{
	public int quest;
	
	public UILabel title;
	public GameObject check;
	
	void Awake() {
		if (title == null)
		{
			Debug.LogError("ResultQuestProgress: 'title' can't be null");
		}
		if (check == null)
		{
			Debug.LogError("ResultQuestProgress: 'check' can't be null");
		}
		
		// Only quest indices 0 through 2 can be read.
		quest = Mathf.Clamp(quest, 0, 2);
		Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
	}
	
	void OnGameFinished()
	{
		PopulateWithUpdatedProfile(GameManager.Instance.GameResult.profile);	
	}
	
	void PopulateWithUpdatedProfile(ServiceMessages.PlayerProfileData profile)
	{
		ServiceMessages.PlayerProfileData oldProfile = PlayerProfile.Instance.data.Copy();
		
		bool didCompleteAtLeastOneStage = false;
		string name = null;
		// The stage count comes from the new profile, and each old stage at the same index is
		// compared with it. The name is the same for every stage, because it comes from the
		// quest's id.
		for (int i = 0; i < profile.quests[quest].stages.Count; i++) {
			if (oldProfile.quests[quest].stages[i].completed == false &&
				profile.quests[quest].stages[i].completed == true)
			{
				didCompleteAtLeastOneStage = true;
				name = Lanes.Content.Quests[profile.quests[quest].id].name.Localize();
			}
		}
		if (didCompleteAtLeastOneStage)
		{
			title.text = name;
			check.SetActive(didCompleteAtLeastOneStage);
		}
		else {
			NGUITools.Destroy(gameObject);
		}
	}
}
