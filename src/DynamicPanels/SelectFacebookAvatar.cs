/*
 * Button for the Facebook avatar that greys out its UIButton while the player is not logged in to
 * Facebook. Activating it selects the sibling SelectAvatar, or starts a Facebook login when not
 * logged in. Any Facebook status change while the button is enabled runs Activate again, so a
 * completed login selects the avatar.
 */
using InGame.Utils;
using Lanes;
using UnityEngine;
using ServiceMessages;

public class SelectFacebookAvatar : MonoBehaviour
{

    void OnEnable()
    {
        UIButton btn = GetComponent<UIButton>();

        bool isFacebookLoggedIn = SocialManager.Instance.IsFacebookLoggedIn;

        btn.SetState(isFacebookLoggedIn ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);

        Messenger.AddListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, Activate);

    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.FACEBOOK_STATUS_CHANGED, Activate);

    }

    public void Activate()
    {
        if (SocialManager.Instance.IsFacebookLoggedIn)
            GetComponent<SelectAvatar>().Activate();
        else
            SocialManager.Instance.FacebookLogin();
    }



}
