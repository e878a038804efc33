/*
 * Each time this is enabled, draws the profile avatar onto playerAvatar as a 2D sprite.
 */
using UnityEngine;

public class AvatarLite : MonoBehaviour {
	public GameObject playerAvatar;
	
	void OnEnable () 
	{
		AvatarManager.Instance.Show(playerAvatar,  PlayerProfile.Instance.data.pub.avatar, AvatarManager.Type.sprite2d);
	}
}
