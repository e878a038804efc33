/*
 * Shows one country flag sprite with an optional localized name below or beside it, plus a
 * selected highlight. Flags select each other through the COUNTRY_FLAG_SELECTED broadcast: a
 * clickable flag sends its id, and every enabled flag shows its highlight only if that id matches
 * its own.
 */
using UnityEngine;
using InGame;
using InGame.Utils;

public class CountryFlag : MonoBehaviour {

	public UISprite flagIcon;
	public UILabel countryName;
	public UILabel countryNameSide;
	public GameObject selected;
	public UILabel countryName_selected;
	public UILabel countryNameSide_selected;
	public bool Clickable;
	public enum textPos{Down, Side, Default}
	/// <summary>
	/// Overrides the pos argument of init: Default forces Down and Side forces Side, so the
	/// argument only applies when this is Down.
	/// </summary>
	public textPos textpos = textPos.Default;

	private string id;

	#region actions
	void OnEnable(){
		Messenger<string>.AddListener (MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
	}

	void OnDisable(){
		Messenger<string>.RemoveListener (MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
	}
	#endregion

	/// <summary>
	/// Init the specified id, showName and pos.
	/// </summary>
	/// <param name="id">Identifier (Look at Lanes.Content.CountryFlags.</param>
	/// <param name="showName">If set to <c>true</c> show name.</param>
	/// <param name="pos">Text position; replaced by Down when textpos is Default and by Side when textpos is Side.</param>
	public void init(string id, bool showName = true, textPos pos = textPos.Down){

		// Stored before the fallback, so selection still matches the requested id even when the
		// NO_FLAG sprite is shown.
		this.id = id;

		if (!Lanes.Content.CountryFlags.ContainsKey (id)) {
			id = "NO_FLAG";
		}

		// Relies on the NO_FLAG key existing in the content table.
		Lanes.CountryFlag flag = Lanes.Content.CountryFlags [id];

		flagIcon.spriteName = flag.id.ToLower();

		string text = showName ? LocUtils.Localize(flag.name) : string.Empty;

		if (textpos == CountryFlag.textPos.Default) {
			pos =  CountryFlag.textPos.Down;
		}
		if (textpos == CountryFlag.textPos.Side) {
			pos =  CountryFlag.textPos.Side;
		}

		// Only the chosen pair of labels gets new text; the other pair keeps its old text but is
		// hidden below.
		if (pos == textPos.Down) {
			countryName.text = text;
			countryName_selected.text = text;
		} else {
			countryNameSide.text = text;
			countryNameSide_selected.text = text;
		}
		countryName.gameObject.SetActive(pos == textPos.Down);
		countryName_selected.gameObject.SetActive(pos == textPos.Down);

		countryNameSide.gameObject.SetActive(pos == textPos.Side);
		countryNameSide_selected.gameObject.SetActive(pos == textPos.Side);
		
		selected.SetActive(false);
	}

	private void flagSelected(string icon){
		selected.SetActive (id == icon);
	}
	private void OnClick(){
		if (Clickable) {
			Messenger<string>.Broadcast (MessengerEventsEnum.COUNTRY_FLAG_SELECTED, id);
		}
	}
}
