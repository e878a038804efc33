/*
 * Entry in a profile list: init stores the profile and fills the fields, and a click opens the
 * full profile panel for it.
 */
using UnityEngine;
using ServiceMessages;

public class ShowPublicProfile:MonoBehaviour
{
	public FillProfileFields profileFields;
	
	PublicProfile profile;

	public void init(PublicProfile profile)
	{
		this.profile = profile;
		profileFields.UpdateProfile(profile);
	}
	
    void OnClick()
    {
		DynamicPanelsController.Instance.showPlayerProfile(profile);
    }
}
