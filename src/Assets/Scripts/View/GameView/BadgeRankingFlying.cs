/*
 * Flies a badge copy to a target and makes the real badge sparkle when it lands. SetFlightPosition
 * sends every child position tween, in world space, from where it is now to the target's position.
 * Fly plays the flight tweens. SetBadge hooks the first position tween's finish so that the linked
 * BadgeRanking switches to New and runs its sparkle effect.
 */
using UnityEngine;

public class BadgeRankingFlying : MonoBehaviour
{
	public GameObject glowFx;
	public UIPlayTween tweenersOnFlight;

	private BadgeRanking badge;

	private void Awake()
	{
		if (glowFx)
		{
			glowFx.SetActive(false);
		}
	}

	internal void SetFlightPosition(Transform t)
	{
		foreach(var tweener in GetComponentsInChildren<TweenPosition>(true))
		{
			tweener.worldSpace = true;
			tweener.SetStartToCurrentValue();
			tweener.endOffset = false;
			tweener.to = t.position;
		}
	}

	internal void Fly(RankTag upgradeTag = null)
	{
		tweenersOnFlight.Play(true);
	}

	internal void Glow()
	{
		if (glowFx)
		{
			glowFx.SetActive(true);
		}
	}

	private void Sparkle()
	{
		if (badge)
		{
			badge.Type = BadgeRanking.TypeEnum.New;
			badge.Sparkle();
		}
	}

	internal void SetBadge(BadgeRanking badgeRanking)
	{
		badge = badgeRanking;
		// Only the first position tween found, inactive ones included, carries the arrival
		// callback.
		var tweener = GetComponentInChildren<TweenPosition>(true);
		if (tweener)
		{
			EventDelegate.Add(tweener.onFinished, Sparkle);
		}
	}

	internal void SetRankTag(RankTag rankTagController)
	{
	}
}
