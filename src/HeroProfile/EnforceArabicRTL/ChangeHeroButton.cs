/*
 * Drives one hero-profile button. NEXT and PREV move CurrentHero.id through the player's unit
 * list, wrapping at either end. They then load that hero's model, request the profile's "show"
 * view and broadcast UNIT_CHANGED. INFO only broadcasts an "info" navigation request.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using ServiceMessages;
using Common;

public class ChangeHeroButton : MonoBehaviour {

	public enum button_types{NEXT, PREV, INFO};
	public button_types button_type;

	private string hero_to_load;

	private void OnClick(){

		if (button_type == button_types.NEXT){
			LoadHero(1);
			Messenger.Broadcast(MessengerEventsEnum.UNIT_CHANGED);
		}
		else if (button_type == button_types.PREV){
			LoadHero(-1);
			Messenger.Broadcast(MessengerEventsEnum.UNIT_CHANGED);

		}
		else if (button_type == button_types.INFO){
			Common.Parameters param = new Common.Parameters ();
			param.Add ("action", "info");
			Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.HERO_PROFILE_NAVIGATION, param);
		}
	}
	private void LoadHero(int offset){

		hero_to_load = GetName(offset);
		CurrentHero.id = hero_to_load;
		MainMenuCamera.instance.LoadProfileHeroObj (hero_to_load);

		Common.Parameters param = new Common.Parameters ();
		param.Add ("action", "show");
		Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.HERO_PROFILE_NAVIGATION, param);

	}

	/// <summary>
	/// Uses the edit-team card pool when it exists and is non-empty, and otherwise every unit in
	/// the player profile. With units A, B, C and current C, offset 1 wraps to A. With current A,
	/// offset -1 wraps to C. If the current id is absent, FindIndex gives -1, so NEXT picks the
	/// first unit.
	/// </summary>
	private string GetName(int offset){
		
		List<string> units;

		if ( PanelEditTeam.Instance == null || PanelEditTeam.Instance.cardsPool.Count == 0 )
			units = new List<string>(PlayerProfile.Instance.data.units.Select(u => u.name));
		else
			units = new List<string>(PanelEditTeam.Instance.cardsPool.Select(u => u.name));

		int index = units.FindIndex (u => u.Equals(CurrentHero.id));
		
		string id;
		
		if (index == units.Count-1 && offset > 0)
			id = units.First();
		else if (index == 0 && offset < 0)
			id = units.Last();
		else
			id = units[index + offset];
		
		return id;
	}
}
