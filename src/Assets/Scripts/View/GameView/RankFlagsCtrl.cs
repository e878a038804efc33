/*
 * Scrolls a strip of rank badges so that the player's rank sits in the centre, with scale,
 * position and alpha tweens marking the centred badge and its neighbours. Initialize stores the
 * index and waits for the end of the frame so the layout exists. It then snaps the grid to that
 * badge with a stiff spring, puts that badge at its tweened scale and position, and fades badges
 * further out. Upgrade and Downgrade move the index one step through ChangeRank, which hands the
 * tweens from the old centre to the new one.
 */
using UnityEngine;
using System.Collections;

public class RankFlagsCtrl : MonoBehaviour
{
	private const int MIN = 0;
	private const int MAX = 24;

	public Transform[] badges;
	public GameObject grid;
	
	private int current;
	private UICenterOnChild centerOnchild;

	void Awake()
	{
		centerOnchild = this.grid.GetComponent<UICenterOnChild> ();
	}

	public void Initialize(int current)
	{
		// Ranks arrive one-based, so rank 1 maps to badges[0]. The loops reach index MAX, so
		// badges needs at least 25 entries.
		this.current = current-1;
		centerOnchild.springStrength = 1000f;
		this.StartCoroutine (SetInitialPosition());
	}

	System.Collections.IEnumerator SetInitialPosition()
	{
		yield return new WaitForEndOfFrame ();
		centerOnchild.CenterOn (badges[current]);
		badges[current].transform.localScale = badges[current].GetComponent<TweenScale> ().to;
		badges [current].transform.localPosition = badges [current].GetComponent<TweenPosition> ().to;
		SetAlphaValues ();
	}

	void SetAlphaValues ()
	{
		// Only badges more than one step from current take their faded alpha; with current 5,
		// badges 4, 5 and 6 keep theirs.
		for (int i = 0; i <= MAX; i++) 
		{
			if(i > current + 1 || i < current - 1)
			{
				Color color = badges[i].GetComponent<UISprite>().color;
				color.a = badges[i].GetComponent<TweenAlpha>().to;
				badges[i].GetComponent<UISprite>().color = color;
			}
		}
	}

	public IEnumerator Upgrade()
	{
		yield return new WaitForSeconds(1f);
		// Upgrade lowers the index toward rank 1 after a one-second delay; Downgrade raises it at
		// once.
		if(this.current > 0 )	
		{
			ChangeRank(-1);
		}
	}

	public void Downgrade()
	{		
		if(this.current < MAX)
		{
			ChangeRank (1);
		}
	}

	void ChangeRank(int value)
	{
		PlayTweenScale (this.current, false);
		PlayTweenPosition (this.current, false);

		if(this.current + value >= MIN && this.current + value <= MAX)
		{
			PlayTweenScale (this.current + value, true);
			PlayTweenPosition (this.current + value, true);
		}
		// Example: from 5 with value -1, badge 5 shrinks back, 4 grows and moves in, 6 leaves the
		// neighbourhood and fades, and 3 joins it and plays its alpha backward. The range checks
		// skip indexes outside 0 to 24.
		if(this.current - value >= MIN && this.current - value <= MAX)
		{
			PlayTweenAlpha (this.current - value, true);
		}
		if(this.current + value * 2 >= MIN && this.current + value * 2 <= MAX)
		{
			PlayTweenAlpha (this.current + value * 2, false);
		}
		this.current += value;
		// The weaker spring makes the recentring animate instead of snapping as it does in
		// Initialize.
		centerOnchild.springStrength = 8f;
		centerOnchild.CenterOn (badges[this.current]);
	}

	void PlayTweenScale (int i, bool forward)
	{
		// The end the tween starts from is set to the current value, so an unfinished tween
		// continues without a jump.
		TweenScale tweener = badges [i].GetComponent<TweenScale> ();
		if(forward)
		{
			tweener.SetStartToCurrentValue ();
		}
		else
		{
			tweener.SetEndToCurrentValue ();
		}
		tweener.Play (forward);
	}

	void PlayTweenPosition (int i, bool forward)
	{
		TweenPosition tweener = badges [i].GetComponent<TweenPosition> ();
		if(forward)
		{
			tweener.SetStartToCurrentValue ();
		}
		else
		{
			tweener.SetEndToCurrentValue ();
		}
		tweener.Play (forward);
	}

	void PlayTweenAlpha (int i, bool forward)
	{
		TweenAlpha tweener = badges [i].GetComponent<TweenAlpha> ();
		if(forward)
		{
			tweener.SetStartToCurrentValue ();
		}
		else
		{
			tweener.SetEndToCurrentValue ();
		}
		tweener.Play (forward);
	}
}
