/*
 * Badge for a ranking entry without stars. It stores its rank position, creates one
 * friends-animation child the first time it is initialized, and forwards friend profiles to that
 * child's AnimationFriendsController. A click broadcasts the rank so the ranking view can center
 * on this badge. reset clears the flag's tweens and returns the flag to its resting position and
 * scale.
 */
using Assets.Scripts.Menus.PanelControllers;
using UnityEngine;
using ServiceMessages;

public class BadgeEliteLogic : MonoBehaviour
{
	public UILabel label;

	private int _rank;
	public GameObject friends_grid;
	public GameObject friends_prefab;
	private GameObject friend;
	public GameObject myRankSelection;
	public GameObject flag;
	private bool _isSelected;
	private bool friendsCreated;

	public bool isSelected
	{
		get { return _isSelected; }
		set { _isSelected = value;} 
	}
	
	void Awake() {
		friendsCreated = false;
	}
	
	public void Initialize(int pos)
	{	

		friends_grid.SetActive (false);
		myRankSelection.SetActive(false);
		_rank = pos;
		
		// The child is created only once, so a reused badge keeps the same friends child.
		// Initialize must run before addFriend or showFriends.
		if (!friendsCreated)
		{
			friend = NGUITools.AddChild(friends_grid, friends_prefab);
			friendsCreated = true;
		}
	}	

	void OnDisable()
	{
	}

	
	public void addFriend(PublicProfile friendprofile)
	{
		friend.GetComponent<AnimationFriendsController>().addFriend(friendprofile);
	}

	public void showFriends()
	{
		// The grid is shown only when at least one friend has been added.
		friends_grid.SetActive(friend.GetComponent<AnimationFriendsController>().hasFriends());
		friend.GetComponent<AnimationFriendsController>().showFriends();
	}

	public int rank()
	{
		return _rank;
	}
	
	public void setAsMyRank()
	{
		myRankSelection.SetActive(true);
	}
	
	public void setSelected()
	{
		isSelected = true;
	}
	
	public void setUnselected()
	{
		isSelected = false;
	}

	public void reset()
	{
		// Both tween groups are reset before the transform is forced back, so no tween leaves the
		// flag offset or scaled.
		PlayTweens.ResetTweens (flag, (int)PlayTweens.ePlayOrder.BADGE_RESET);
		PlayTweens.ResetTweens (flag, (int)PlayTweens.ePlayOrder.FLAG_RESET);
		flag.transform.localPosition = new Vector3(0,0,0);
		flag.transform.localScale = new Vector3(1,1,1);
	}

	void OnClick()
	{
		Messenger<int>.Broadcast(MessengerEventsEnum.CENTER_BADGE_RANKING, rank());
	}
}
