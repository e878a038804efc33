/*
 * Drives a quest skip button whose behavior depends on two states set by SetState: whether the
 * quest is already claimable and whether the player can afford the skip. Awake records the
 * button's original colors so the Claimable setter can switch between them and the configured
 * claimable colors. The setter also toggles the claimable and not-claimable objects. Activate
 * sends a click to the not-affordable event or the skip action. Once the quest is claimable, the
 * click instead goes to tweens and a pointer, as behaviorOnClaimable selects.
 */
using System;
using ServiceMessages;
using Assets.Scripts.Menus.PanelControllers;
using UnityEngine;
using UnityEngine.Events;

public class SkipButtonController : MonoBehaviour
{
	public enum BehaviorOnClaimable
	{
		DisableIfClaim,
		PlayTweens,
		ShowPointer,
		PlayTweensAndShowPointer
	}

	/// <summary>
	/// Each use flag decides whether its matching color is swapped; Awake copies the flags into
	/// originalColors.
	/// </summary>
	[Serializable]
	public struct Colors
	{
		public bool useNormal;
		public Color normal;
		public bool useHover;
		public Color hover;
		public bool usePressed;
		public Color pressed;
		public bool useDisabled;
		public Color disabled;
	}

	public UnityEvent action;
	public UnityEvent onNotAffordable;
	public UIButton button;
	[Tooltip("Activates when the quest is claimable")]
	public GameObject onClaimable;
	[Tooltip("Activates when the quest is not claimable")]
	public GameObject onNotClaimable;
	public UIPlayTween tweensToPlayWhenSkipping;
	private bool _claimable;
	private Colors originalColors;
	[Tooltip("Change colors on claimable")]
	public Colors claimableColors;
	public UIPlayTween tweensToPlayWhenClaimable;
	public GameObject pointer;
	public BehaviorOnClaimable behaviorOnClaimable = BehaviorOnClaimable.PlayTweensAndShowPointer;

	public bool Affordable { get; private set; }

	private bool Claimable
	{
		get { return _claimable; }
		set
		{
			_claimable = value;
			// Only colors whose use flag is set are changed; Awake clears every flag when no
			// button is assigned.
			if (button)
			{
				if (claimableColors.useNormal)
				{
					button.defaultColor = !value ? originalColors.normal : claimableColors.normal;
				}
				if (claimableColors.useHover)
				{
					button.hover = !value ? originalColors.hover : claimableColors.hover;
				}
				if (claimableColors.usePressed)
				{
					button.pressed = !value ? originalColors.pressed : claimableColors.pressed;
				}
				if (claimableColors.useDisabled)
				{
					button.disabledColor = !value ? originalColors.disabled : claimableColors.disabled;
				}
			}
			if (onClaimable)
			{
				onClaimable.SetActive(value);
			}
			if (onNotClaimable)
			{
				onNotClaimable.SetActive(!value);
			}
		}
	}

	/// <summary>
	/// Both tween components are disabled here and enabled only for the duration of one Play call
	/// inside PlayTweens.
	/// </summary>
	public void Awake()
	{
		if (tweensToPlayWhenClaimable)
		{
			tweensToPlayWhenClaimable.enabled = false;
		}
		if (tweensToPlayWhenSkipping)
		{
			tweensToPlayWhenSkipping.enabled = false;
		}

		if (button)
		{
			// The colors must be captured before the first SetState so that leaving the claimable
			// state restores the button's own colors.
			originalColors.normal = button.defaultColor;
			originalColors.hover = button.hover;
			originalColors.pressed = button.pressed;
			originalColors.disabled = button.disabledColor;
			originalColors.useNormal = claimableColors.useNormal;
			originalColors.useHover = claimableColors.useHover;
			originalColors.usePressed = claimableColors.usePressed;
			originalColors.useDisabled = claimableColors.useDisabled;
		}
		else
		{
			originalColors.useNormal = claimableColors.useNormal = false;
			originalColors.useHover = claimableColors.useHover = false;
			originalColors.usePressed = claimableColors.usePressed = false;
			originalColors.useDisabled = claimableColors.useDisabled = false;
		}
	}

	public void Activate()
	{
		// A click while unaffordable goes to onNotAffordable only when that event has persistent
		// listeners set in the inspector. Otherwise the click falls through to the normal
		// handling.
		if (!Affordable && onNotAffordable.GetPersistentEventCount() != 0)
		{
			onNotAffordable.Invoke();
			return;
		}

		if (!_claimable)
		{
			action.Invoke();
		}
		else
		{
			// DisableIfClaim has no case here because SetState keeps the button disabled while the
			// quest is claimable.
			switch (behaviorOnClaimable)
			{
				case BehaviorOnClaimable.PlayTweens:
					PlayTweens(tweensToPlayWhenClaimable);
					break;
				case BehaviorOnClaimable.ShowPointer:
					ShowPointer();
					break;
				case BehaviorOnClaimable.PlayTweensAndShowPointer:
					PlayTweens(tweensToPlayWhenClaimable);
					ShowPointer();
					break;
			}
		}
	}

	private void ShowPointer()
	{
		pointer.SetActive(true);
	}

	public void playTweensSkipping()
	{
		PlayTweens(tweensToPlayWhenSkipping);
	}

	private static void PlayTweens(UIPlayTween tweensToPlay)
	{
		if (tweensToPlay)
		{
			tweensToPlay.enabled = true;
			tweensToPlay.Play(true);
			tweensToPlay.enabled = false;
		}
	}

	public void SetState(bool claimable, bool affordable)
	{
		Affordable = affordable;
		Claimable = claimable;
		// An unaffordable button stays clickable only if onNotAffordable has persistent listeners.
		// Example: not affordable with no listeners gives false; not affordable with one listener
		// gives true.
		var enabled = Affordable || onNotAffordable.GetPersistentEventCount() != 0;
		switch (behaviorOnClaimable)
		{
			case BehaviorOnClaimable.DisableIfClaim:
				// Claimable takes priority: the button is disabled regardless of affordability.
				button.isEnabled = claimable ? false : enabled;
				break;
			case BehaviorOnClaimable.PlayTweens:
			case BehaviorOnClaimable.ShowPointer:
			case BehaviorOnClaimable.PlayTweensAndShowPointer:
				button.isEnabled = enabled;
				break;
		}
	}
}
