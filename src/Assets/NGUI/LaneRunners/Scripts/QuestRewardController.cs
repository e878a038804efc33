/*
 * Shows the first gacha of an unclaimed quest's reward bundle, or hides it once the reward is
 * claimed. Claim leaves a copy in place to play the reward tweens while this object switches
 * straight to its claimed state.
 */
using UnityEngine;
using ServiceMessages;

public class QuestRewardController : MonoBehaviour
{
    public QuestRewardItemController gacha;

    internal void Setup(Bundle reward, bool claimed)
    {
        if (claimed)
        {
            SetupClaimed();
        }
        else
        {
            gacha.gameObject.SetActive(true);
            // Only the first gacha in the bundle is displayed.
            gacha.SetGacha(reward.gachas[0]);
        }
    }

    private void SetupClaimed()
    {
        gacha.gameObject.SetActive(false);
    }

    internal void Claim()
    {
        // instantiate a new controller, move the duplicated game object there, remove this, run the tweens on the duplicated game object, and then destroy it
        GameObject g = NGUITools.AddChild(this.transform.parent.gameObject, this.gameObject);
        MenuButtonController.garbage.Add(g);
        g.transform.localPosition = this.transform.localPosition;
        g.transform.localRotation = this.transform.localRotation;
        g.transform.localScale = this.transform.localScale;
        g.name = "Tweens " + this.name;

        QuestRewardController controller = g.GetComponent<QuestRewardController>();
        // Without its own controller, the copy cannot be set up or claimed again.
        Destroy(controller);
        AutoDestroyOnCount autoDestroy = NGUITools.AddMissingComponent<AutoDestroyOnCount>(g);


        foreach (UITweener tweener in g.GetComponentsInChildren<UITweener>())
        {
            // Adds one count per tweener, and each finished tweener takes one away, so the copy is
            // destroyed when the last tween ends. With no tweeners, Count is never called and this
            // component does not destroy the copy.
            autoDestroy.count++;

            tweener.enabled = true;
            tweener.PlayForward();
            tweener.onFinished.Add(new EventDelegate(() =>
            {
                autoDestroy.Count();
            }));
        }

        SetupClaimed();
    }

}
