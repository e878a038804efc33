/*
 * Places up to five friend avatars into six numbered slots of a friend layout through
 * AvatarManager. The inspector slots are gathered into three parallel lists when the object is
 * enabled, and those lists are cleared when it is disabled. showFriendList therefore works only
 * while the object is enabled. After the friends are placed, the first friend's avatar is repeated
 * in the slot after the last one, unless there is just one friend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

public class AnimationFriendsLogic : MonoBehaviour
{
	public GameObject container_1;
	public GameObject container_2;
	public GameObject container_3;
	public GameObject container_4;
	public GameObject container_5;
	public GameObject container_6;
	
	public UISprite spr_container_1;
	public UISprite spr_container_2;
	public UISprite spr_container_3;
	public UISprite spr_container_4;
	public UISprite spr_container_5;
	public UISprite spr_container_6;

	public UITexture text_container_1;
	public UITexture text_container_2;
	public UITexture text_container_3;
	public UITexture text_container_4;
	public UITexture text_container_5;
	public UITexture text_container_6;

	/// <summary>
	/// The three lists stay parallel: index i in each refers to slot i+1.
	/// </summary>
	private List<GameObject> containers = new List<GameObject>(6);	
	private List<UISprite> spr_containers = new List<UISprite>(6);	
	private List<UITexture> text_containers = new List<UITexture>(6);	

	void OnDisable()
	{
		clearList ();

	}

	void clearList() {
		containers.Clear ();
		spr_containers.Clear ();
		text_containers.Clear ();
	}
	
	void OnEnable()
	{
		// Clearing first stops repeated enables from appending a second set of six slots.
		clearList ();
		containers.Add(container_1);
		containers.Add(container_2);
		containers.Add(container_3);
		containers.Add(container_4);
		containers.Add(container_5);
		containers.Add(container_6);

		spr_containers.Add(spr_container_1);
		spr_containers.Add(spr_container_2);
		spr_containers.Add(spr_container_3);
		spr_containers.Add(spr_container_4);
		spr_containers.Add(spr_container_5);
		spr_containers.Add(spr_container_6);

		text_containers.Add(text_container_1);
		text_containers.Add(text_container_2);
		text_containers.Add(text_container_3);
		text_containers.Add(text_container_4);
		text_containers.Add(text_container_5);
		text_containers.Add(text_container_6);
	}
	
	public void showFriendList(List<PublicProfile>friendsList)
	{
		// At most five friends are placed, which leaves the sixth slot free for the repeated first
		// avatar.
		int max = friendsList.Count <= 5 ? friendsList.Count : 5;
		 
		for (int i = 0; i < max; i++)		
			setAvatar (friendsList[i].avatar, i);
		if (friendsList.Count == 1)
			return;
		// Example: three friends fill slots 0–2 and the first one is repeated in slot 3; seven
		// friends fill slots 0–4 and the repeat goes in slot 5.
		setAvatar (friendsList[0].avatar, max);
	}

	private void setAvatar(string avatarName, int pos) {
		AvatarManager.Instance.Show(spr_containers[pos], (UI2DSprite)null, text_containers[pos], avatarName, AvatarManager.Type.sprite);
	}
}
