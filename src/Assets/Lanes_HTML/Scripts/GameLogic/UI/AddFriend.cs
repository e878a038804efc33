using Lanes;
using UnityEngine;

/// <summary>
/// The "add as friend" button shown beside another player's profile: sends a friend request to the player it was
/// set to, naming where the request came from.
/// </summary>
public class AddFriend : MonoBehaviour
{
    private string friendId;
    private string source;

    public void SetFriend(string friendId, string source)
    {
        this.friendId = friendId;
        this.source = source;
    }

    void OnClick()
    {
        if (string.IsNullOrEmpty(friendId))
        {
            return;
        }

        ClientSession.instance.Send("FriendsRequest", friendId);
        TrackingClient.trackCustomEvent("request_friend", "search_source", source);
        gameObject.SetActive(false);
    }
}
