/*
 * Places a gacha box in the UI and drives the UITweener components under it by their tween group
 * number. initialize must run first, since it caches the child tweeners that every group method
 * loops over, then rewinds group 6. PlayTweens plays group 6 forward and clears the ready flag,
 * which only setReady or initialize set again.
 */
using UnityEngine;

public class GachaBoxPrefab : MonoBehaviour
{
	public UISprite box_icon;

	public GameObject sparks;

	public UISprite box_icon_guaranteed_token;

	public UISprite box_icon_guaranteed_token_frame;

	private bool boxReady;

	private UITweener[] mTweens;

	public void initialize(Vector3 position)
	{
		base.transform.localPosition = position;
		this.box_icon_guaranteed_token.gameObject.SetActive(false);
		this.sparks.SetActive(false);
		this.boxReady = true;
		// Cached once here, so tweeners added as children later are not reached by the group
		// methods.
		this.mTweens = base.transform.GetComponentsInChildren<UITweener>();
		this.resetTweens(6);
	}

	public void setReady()
	{
		this.boxReady = true;
	}

	public bool isReady()
	{
		return this.boxReady;
	}

	public void resetTweens(int i)
	{
		foreach (UITweener uitweener in this.mTweens)
		{
			// Tweeners in other groups are left untouched; a group number no tweener has does
			// nothing.
			if (uitweener.tweenGroup == i)
			{
				uitweener.ResetToBeginning();
			}
		}
	}

	public void PlayTweens()
	{
		this.boxReady = false;
		this.playingTweens(6);
	}

	public void playingTweens(int i)
	{
		foreach (UITweener uitweener in this.mTweens)
		{
			if (uitweener.tweenGroup == i)
			{
				uitweener.PlayForward();
			}
		}
	}

	public void changeTweensDelay(int i, float delay)
	{
		foreach (UITweener uitweener in this.mTweens)
		{
			if (uitweener.tweenGroup == i)
			{
				uitweener.delay = delay;
			}
		}
	}
}
