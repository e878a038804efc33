/*
 * The labels and sprite of a gacha reward tooltip; DisableTooltip hides the object this sits on.
 */
using UnityEngine;

public class GachaRewardInfo : MonoBehaviour
{
    public GameObject rewardObject;
    public GameObject newNotification;
    public UILabel amount;
    public UILabel rewardType;
    public UILabel rewardName;
    public UILabel description;
    public UILabel totalAmount;
    public UI2DSprite sprite;

    public void DisableTooltip()
    {
        gameObject.SetActive(false);
    }
}
