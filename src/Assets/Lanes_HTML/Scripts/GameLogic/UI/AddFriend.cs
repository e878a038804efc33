using Lanes;
using UnityEngine;

/// <summary>
/// The "add as friend" button shown beside another player's profile: sends a friend request to the player it was
/// set to, naming where the request came from. Its owner shows or hides it; once a player is asked, the button is
/// disabled until it is set to another one.
/// </summary>
public class AddFriend : MonoBehaviour
{
    private string friendId;
    private string source;
    private string requested;

    public void SetFriend(string friendId, string source)
    {
        this.friendId = friendId;
        this.source = source;
        RefreshButton();
    }

    void OnClick()
    {
        if (string.IsNullOrEmpty(friendId) || friendId == requested)
        {
            return;
        }

        requested = friendId;
        ClientSession.instance.Send("FriendsRequest", friendId);
        TrackingClient.trackCustomEvent("request_friend", "search_source", source);
        RefreshButton();
    }

    void RefreshButton()
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null)
        {
            button.isEnabled = friendId != requested;
        }
    }
}
