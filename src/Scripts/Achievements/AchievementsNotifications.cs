/*
 * Shows this object's label and first child when the profile-loaded message fires and the profile
 * has an achievement that can be claimed, and hides them otherwise.
 */
using UnityEngine;
using ServiceMessages;
using Achievement = ServiceMessages.Achievement;
using Model;
using System;

public class AchievementsNotifications : MonoBehaviour

{
    private UILabel label;
    private GameObject child;
    
  

    // Use this for initialization
 
    void  Awake()

    {
        this.label = GetComponent<UILabel>();
        this.child = transform.GetChild(0).gameObject;

        // Nothing is shown or hidden until the first profile-loaded message arrives.
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, new Action(Refresh));
     }
    void OnDestroy() {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, new Action(Refresh));
    }


    void Refresh()
     {
    


        // The loop stops at the first claimable achievement, and an empty list falls through to
        // hiding.
        foreach (Achievement achievement in PlayerProfile.Instance.data.achievements)
        {
           bool canclaim= Achievements.CanClaim(achievement);
            if (canclaim)
            {
                this.label.enabled = true;
                this.child.SetActive(true);
                return;

            }
        }

        this.label.enabled = false;
        this.child.SetActive(false);
    }
}
