/*
 * Shows one of five badge state objects at a time for a ranking badge, and can switch on burn or
 * sparkle effects. The Type setter runs Awake itself if Unity has not yet done so, which hides
 * every state object and both effects. It then turns on only the object for the new state and
 * turns the rest off. Reset fills the state fields from child objects named black, white, red,
 * green and new.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BadgeRanking : MonoBehaviour
{
	public enum TypeEnum
	{
		Shadow,
		Current,
		Lost,
		Won,
		New,
		/// <summary>
		/// NotPlayed and Star share their values with Shadow and Won, so the setter's switch shows
		/// the shadow and won objects for them.
		/// </summary>
		NotPlayed = Shadow,
		Star = Won
	}
	
	public GameObject shadow;
	public GameObject current;
	public GameObject lost;
	public GameObject won;
	public GameObject earned;
	public GameObject burnFx;
	public UIPlayTween playTweenBurn;
	public GameObject sparkleFx;
	public UIPlayTween playTweenSparkle;

	private TypeEnum type = TypeEnum.Shadow;
	private bool awoken;

	public void Reset()
	{
		Transform t;
		t = transform.FindChild("black");
		if (t)
		{
			shadow = t.gameObject;
		}
		
		t = transform.FindChild("white");
		if (t)
		{
			current = t.gameObject;
		}
		
		t = transform.FindChild("red");
		if (t)
		{
			lost = t.gameObject;
		}
		
		t = transform.FindChild("green");
		if (t)
		{
			won = t.gameObject;
		}
		
		t = transform.FindChild("new");
		if (t)
		{
			earned = t.gameObject;
		}
	}

	public IEnumerable<GameObject> All
	{
		get
		{
			yield return shadow;
			yield return current;
			yield return lost;
			yield return won;
			yield return earned;
		}
	}

	public TypeEnum Type
	{
		get
		{
			return type;
		}
		set
		{
			if (!awoken)
			{
				this.Awake();
			}

			type = value;

			// A value outside the switch cases leaves this null, so every state object gets
			// hidden.
			GameObject setActive = null;
			switch (type)
			{
			case TypeEnum.Shadow: setActive = this.shadow; break;
			case TypeEnum.Current: setActive = this.current; break;
			case TypeEnum.Lost: setActive = this.lost; break;
			case TypeEnum.Won: setActive = this.won; break;
			case TypeEnum.New: setActive = this.earned; break;
			}
			// Unity's bool conversion drops unassigned or destroyed fields, so missing children
			// are skipped rather than throwing.
			foreach (var go in All.Where(o => o))
			{
				go.SetActive(go == setActive);
			}
		}
	}

	private void Awake()
	{
		if (!awoken)
		{
			if (burnFx)
			{
				burnFx.SetActive(false);
			}
			if (sparkleFx)
			{
				sparkleFx.SetActive(false);
			}
			foreach (var go in All.Where(o => o))
			{
				go.SetActive(false);
			}
			// Once this is set, a later Unity Awake cannot hide a state that the Type setter has
			// already shown.
			awoken = true;
		}
	}

	internal void Burn()
	{
		if (burnFx)
		{
			burnFx.SetActive(true);
		}
		if (playTweenBurn)
		{
			playTweenBurn.Play(true);
		}
	}

	internal void Sparkle()
	{
		if (sparkleFx)
		{
			sparkleFx.SetActive(true);
		}
		if (playTweenSparkle)
		{
			playTweenSparkle.Play(true);
		}
	}
}
