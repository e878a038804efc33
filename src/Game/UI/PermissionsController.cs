/*
 * The grant button hides this object, then broadcasts the configured permission name as granted.
 */
using UnityEngine;

public class PermissionsController : MonoBehaviour
{
	public string permissionName;

	public void OnGrantPermissionClick()
	{
		gameObject.SetActive(false);
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_GRANTED_PERMISSION, permissionName);
	}
    
}
