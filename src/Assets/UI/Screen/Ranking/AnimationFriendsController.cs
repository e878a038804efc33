/*
 * Collects friend profiles, then shows one of five prepared layouts chosen by the friend count and
 * passes the list to that layout's AnimationFriendsLogic. rotatePics moves the first friend to the
 * end and renders again, so the name label shows whichever friend is now first. The list is
 * emptied whenever the object is disabled, so friends must be added again after it is re-enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

	public class AnimationFriendsController : MonoBehaviour
	{
		public UILabel friendname;
		public GameObject friend1;
		public GameObject friend2;
		public GameObject friend3;
		public GameObject friend4;
		public GameObject friend5;
		private GameObject container;
		private List<PublicProfile> friendsList = new List<PublicProfile>();

		public void addFriend(PublicProfile Friend) {
			friendsList.Add (Friend);
		}
		public bool hasFriends() {
			return friendsList.Count == 0 ? false : true;
		}
		public void showFriends()
		{	
			friend1.SetActive(false);	
			friend2.SetActive(false);	
			friend3.SetActive(false);	
			friend4.SetActive(false);	
			friend5.SetActive(false);	

			// Example: three friends activate friend3, and seven friends activate friend5.
			switch (friendsList.Count)
			{
				case 0: container = null;
					break;
				case 1: container = friend1;
					break;
				case 2: container = friend2;
					break;
				case 3: container = friend3;
					break;
				case 4: container = friend4;
					break;
				default: container = friend5;
					break;
			}
			// With no friends every layout stays hidden and nothing is rendered.
			if (container == null)
				return;
			container.SetActive (true);
			renderFriendsInfo (friendsList);

		}

		private void renderFriendsInfo(List<PublicProfile> friendsList) {
			friendname.text = friendsList[0].username;
			container.GetComponent<AnimationFriendsLogic>().showFriendList (friendsList);
		}

		void OnClick()
		{
			// Plays the tweens of the layout chosen by the last showFriends in reverse order.
			PlayTweens.ResetAndPlay (container, (int)PlayTweens.ePlayOrder.REVERSE);
		}

		public void rotatePics() {
			// The tweens are reset before rotating so the next cycle starts from the beginning.
			PlayTweens.ResetTweens (container, (int)PlayTweens.ePlayOrder.REVERSE);
			PublicProfile first = friendsList [0];
			friendsList.RemoveAt (0);
			friendsList.Add (first);
			renderFriendsInfo ( friendsList);
		}

		void OnDisable() {
			friendsList.Clear ();
		}


	}
