/*
 * While enabled, sets the main menu camera's "Upgrade" trigger whenever PLAY_ANIM_HERO_LEVEL_UP is
 * broadcast.
 */
using UnityEngine;

public class PlayAnimHeroLevelUp : MonoBehaviour
{
	void OnEnable() {
		Messenger.AddListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	void OnDisable() {
		Messenger.RemoveListener(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP, playAnimHeroLevelUp);
	}
	
	/// <summary>
	/// Relies on MainMenuCamera.instance being set when the event arrives.
	/// </summary>
	private void playAnimHeroLevelUp()
	{
		MainMenuCamera.instance.SetTrigger ("Upgrade");
	}
}
