/*
 * On HERO_IS_NEW, marks the current hero as no longer new on the server and in the local profile
 * at once. It shows the unlocked popup after three seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using Common;
using Model;
using Lanes;
using GameObject = UnityEngine.GameObject;

public class HeroIsNew : MonoBehaviour {

	public GameObject popup_hero_unlocked;

	void OnEnable(){
		popup_hero_unlocked.SetActive (false);
		Messenger.AddListener (MessengerEventsEnum.HERO_IS_NEW, action);
	}

	void OnDisable(){
		Messenger.RemoveListener (MessengerEventsEnum.HERO_IS_NEW, action);
	}
	void action(){

		StartCoroutine (showPopup (popup_hero_unlocked, 3));

		Lanes.ClientSession.instance.Send("UnitIsNotNew",CurrentHero.id);
		Model.Unit.UnitIsNotNew(CurrentHero.id, PlayerProfile.Instance.data);
	}
	IEnumerator showPopup(GameObject popup, float wait){
		
		yield return new WaitForSeconds(wait);
		ShowPanelAndTweens (popup);
	}
	void ShowPanelAndTweens(GameObject go){
		
		go.SetActive(true);
		
		// Includes inactive children and rewinds each tween, so the popup replays its animation
		// every time it opens.
		UITweener[] tws = go.GetComponentsInChildren<UITweener>(true);

		foreach(UITweener tw in tws )
		{
			tw.ResetToBeginning();
			tw.PlayForward();
		}
	}
}
