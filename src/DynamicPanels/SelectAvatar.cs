/*
 * One choice in an avatar picker. Activate broadcasts PROFILE_AVATAR_CHANGED, which turns off the
 * frame on every listening instance including this one. It then previews its name through
 * SetSelectedAvatar and turns its own frame back on. Calling frameOn before the broadcast would
 * leave this frame hidden.
 */
using UnityEngine;
using ServiceMessages;

public class SelectAvatar : MonoBehaviour
{
    public SetSelectedAvatar setSelected;
    public UISprite frame;
    public string avatarName = string.Empty;
    /// <summary>
    /// Lets frameOff skip frames that are already off.
    /// </summary>
    bool isFrameActivated;
    public GameObject bgUnlocked;

    void Awake()
    {
        isFrameActivated = false;
        Messenger.AddListener(MessengerEventsEnum.PROFILE_AVATAR_CHANGED,frameOff);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_AVATAR_CHANGED,frameOff);
    }

    public void Activate()
    {
        Messenger.Broadcast(MessengerEventsEnum.PROFILE_AVATAR_CHANGED);
        setSelected.AvatarName = avatarName;
        frameOn();
    }

    public void frameOn()
    {
        isFrameActivated = true;
        if (frame)
            frame.gameObject.SetActive(isFrameActivated);
    }

    void frameOff()
    {
        if (isFrameActivated)
        {
            isFrameActivated = false;
            if (frame)
                frame.gameObject.SetActive(isFrameActivated);
        }
    }
}
