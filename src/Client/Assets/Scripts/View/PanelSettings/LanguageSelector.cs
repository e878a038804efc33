/*
 * Switches the game language to this selector's code on click and logs the change. It then
 * broadcasts this object's label text, which the settings panel shows as the current language.
 */
using UnityEngine;
using System.Collections.Generic;
using InGame.Utils;

public class LanguageSelector : MonoBehaviour
{

	public string languageCode;

	public void OnClick()
	{
		LocUtils.SetLanguage(languageCode);

		TrackingClient.trackCustomEvent("change_settings", new Dictionary<string, string>() { {"changed_value", "language"}, {"new_values", languageCode} });  

		Messenger<string>.Broadcast(MessengerEventsEnum.LANGUAGE_CHANGED, GetComponent<UILabel>().text);
	}
}
