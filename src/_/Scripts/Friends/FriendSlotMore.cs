/*
 * Shows the previous and next page buttons of the friends list according to PanelFriendsManager's
 * page flags. Update reads the flags once that manager's Instance exists, and the two click
 * handlers forward to its PrevPage and NextPage.
 */
using UnityEngine;

public class FriendSlotMore : MonoBehaviour {

    public UIButton ButtonPrevPage;
    public UIButton ButtonNextPage;

    private bool isInitialized;

    void Update()
    {
        if (!isInitialized && PanelFriendsManager.Instance != null)
        {
            isInitialized = true;
            enabled = false;

            if (ButtonPrevPage)
                ButtonPrevPage.gameObject.SetActive(PanelFriendsManager.Instance.PrevPageEnabled);

            if (ButtonNextPage)
                ButtonNextPage.gameObject.SetActive(PanelFriendsManager.Instance.NextPageEnabled);
        }
    }

    void OnDisable()
    {
        // Clearing the flag lets Update read the page flags again the next time it runs.
        isInitialized = false;
        enabled = true;
    }

    public void OnButtonPrevClick()
    {
        PanelFriendsManager.Instance.PrevPage();
    }

    public void OnButtonNextClick()
    {
        PanelFriendsManager.Instance.NextPage();
    }
}
