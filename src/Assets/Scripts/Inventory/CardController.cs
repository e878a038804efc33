/*
 * Builds one unit card in the inventory: avatar, lock state, level, element colour frame and
 * upgrade progress bar. InitWithUnit sets everything from the unit and the player profile. It
 * takes the bar fill from FillBarRequeriments and uses a full bar or any available upgrade to
 * light the notification badges. The stored unit name is later sent when the card is clicked, and
 * the token name is read by drag-to-wishlist code through GetTokenName.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;

namespace Inventory {
	public class CardController : MonoBehaviour {
		public UISprite avatar;
		public GameObject locked;
		public GameObject notification;
		public GameObject new_notification;
		public GameObject readyEffect;
		/// <summary>
		/// Element frames by index: 0 water, 1 nature, 2 fire, 3 locked; SetElementColor shows at
		/// most one of them.
		/// </summary>
		public GameObject[] colors;
		public UILabel	labelMaxLevel;
		public UILabel	levelValue;
		public UISprite bar_fill;

		[HideInInspector]
		public string tokenName;

		private string unit_name;

		public UIAtlas atlasBW;
		public UIAtlas atlasColor;

		public void InitWithUnit(Unit unit, ServiceMessages.PlayerProfileData playerProfile) {	
			tokenName = Content.UnitsData[unit.name].token_name;
			unit_name = unit.name;
			new_notification.SetActive (unit.isNew);

			avatar.spriteName = unit_name + "_avatar";
			// Level 0 means the unit is not unlocked yet: it gets the black-and-white atlas, the
			// locked frame, and no level or bar.
			locked.SetActive(unit.level == 0);
			if (unit.level == 0) {
				avatar.atlas = atlasBW;
				SetElementColor("locked");
				levelValue.gameObject.SetActive (false);
				bar_fill.gameObject.SetActive (false);
			} else {
				avatar.atlas = atlasColor;
				levelValue.text = InGame.Utils.LocUtils.Localize("TID_LEVEL_CHAR") + unit.level.ToString();
				SetElementColor(unit_name);
				levelValue.gameObject.SetActive (true);
				bar_fill.gameObject.SetActive (true);
			}
			bar_fill.fillAmount = FillBarRequeriments.fillBar (unit.name, FillBarRequeriments.Type.Unit);
			// Units still flagged as new never show the upgrade badge or the ready effect, even
			// with a full bar.
			notification.SetActive (( bar_fill.fillAmount == 1 || Model.Unit.AnyUpgradeAvailable(unit.name, playerProfile, Content.Parser)) && !unit.isNew );
			readyEffect.SetActive (bar_fill.fillAmount == 1 && !unit.isNew);
			// At the max level this overrides the branch above, swapping the level label and bar
			// for the max-level label.
			if(labelMaxLevel != null && unit != null && unit.level == Content.Globals.GetInt("MAX_UNIT_LEVEL") ) {
				levelValue.gameObject.SetActive(false);
				labelMaxLevel.gameObject.SetActive(true);
				labelMaxLevel.text = InGame.Utils.LocUtils.Localize("TID_MAX_LEVEL");
				labelMaxLevel.color = Color.white;
				bar_fill.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Hides every frame first, so an element other than water, nature or fire leaves the card
		/// with no frame.
		/// </summary>
		private void SetElementColor( string hero_name ) {
			foreach ( GameObject o in colors)
				o.SetActive(false);
			if (hero_name == "locked")
				colors[3].SetActive(true);
			else {
				string element = GetElement ( hero_name );
				if (element == "water"){ colors[0].SetActive(true);}
				else if (element == "nature"){ colors[1].SetActive(true);}
				else if (element == "fire"){ colors[2].SetActive(true);}
			}
		}

		public string GetTokenName() {
			return tokenName;
		}

		/// <summary>
		/// Unknown unit names are logged and fall back to "nature", so callers always get an
		/// element string.
		/// </summary>
		public static string GetElement(string unit_name) {
			if (!Content.UnitsData.ContainsKey(unit_name)) {
				Debug.Log("ERROR: La unit: '"+unit_name+"' no se encuentra en CoreContent.Units");
				return "nature";
			}
			return Content.UnitsData[unit_name].element.ToString().ToLowerInvariant();
		}

		public void OnClick() {
			PanelHeaderManager.instance.HeroButtonClicked (unit_name, true, false);
		}
	}
}
