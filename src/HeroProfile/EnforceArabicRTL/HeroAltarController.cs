/*
 * Shows the altar only when the loaded hero profile is of category Invoker. It listens for
 * HERO_PROFILE_LOADED from Awake until destruction, so it reacts even while inactive.
 */
using UnityEngine;
using Lanes;
using Common ;
using GameObject = UnityEngine.GameObject;

public class HeroAltarController : MonoBehaviour {

		public GameObject altar;

		void Awake() {
			Messenger<string>.AddListener(MessengerEventsEnum.HERO_PROFILE_LOADED,OnHeroProfileLoaded);
		}
		
		void OnDestroy() {
			Messenger<string>.RemoveListener(MessengerEventsEnum.HERO_PROFILE_LOADED,OnHeroProfileLoaded);
		}

		private void OnHeroProfileLoaded (string prefabName) {
			UnitData unitData = Content.UnitsData[prefabName];
			altar.SetActive(unitData.category == Category.Invoker);
		}

		
}
