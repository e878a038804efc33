/*
 * Flag button that saves its id as the player's flag and shows its marker.
 */
using UnityEngine;

public class SetFlag : MonoBehaviour
{
    public UserProfileController userProfileController;
    public GameObject flagMarker;
    public string id = string.Empty;

    public void Activate()
    {
        userProfileController.SetFlag(id , flagMarker);
        
    }
    
}
