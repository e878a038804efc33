/*
 * Shows a hero's localized name and description, looked up by unit key. Closing the panel sends a
 * "show" navigation request, which NavigationController turns into LOAD_HERO so the hero profile
 * is rebuilt.
 */
using UnityEngine;
using Model;
using Lanes;

public class PanelInfo : MonoBehaviour
{

    public UILabel unit_name;
    public UILabel unit_desc;
	
	public void createPopup(string hero_name){
		unit_name.text = InGame.Utils.LocUtils.Localize(Content.UnitsData[hero_name].name);
		unit_desc.text = InGame.Utils.LocUtils.Localize(Content.UnitsData[hero_name].hero_desc);
	}

    /// <summary>
    /// Runs whenever the panel is hidden, so any way of closing the info view returns to the
    /// profile.
    /// </summary>
    void OnDisable()
    {
        Common.Parameters parameters = new Common.Parameters();
        parameters.Add("action", "show");
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
    }
}
