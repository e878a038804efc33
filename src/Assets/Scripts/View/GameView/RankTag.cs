/*
 * Shows a rank change after a match. Initialize shows only the old rank, on sameRankLabel when the
 * rank is unchanged and on prevRankLabel otherwise, and hides the new rank. Upgrade or Downgrade
 * then reveals the new rank and plays the matching effect and tweens. Stay only shows the
 * no-change effect. Awake hides all three effects so that none appear until one of these is
 * called.
 */
using UnityEngine;

public class RankTag : MonoBehaviour
{
	public UILabel prevRankLabel;
	public UILabel sameRankLabel;
	public UILabel nextRankLabel;
	public Transform badgeFlightHook;

	public GameObject fxRankUp;
	public GameObject fxRankDown;
	public GameObject fxStay;

	public UIPlayTween playTweensOnRankUp;
	public UIPlayTween playTweensOnRankDown;
	
	private void Awake()
	{
		if (fxRankUp)
		{
			fxRankUp.SetActive(false);
		}
		if (fxRankDown)
		{
			fxRankDown.SetActive(false);
		}
		if (fxStay)
		{
			fxStay.SetActive(false);
		}
	}


	internal void Initialize(int prevRank, int nextRank)
	{
		sameRankLabel.text = prevRank.ToString();
		prevRankLabel.text = prevRank.ToString();
		nextRankLabel.text = nextRank.ToString();
		// Example: Initialize(5, 4) shows "5" on prevRankLabel, hides sameRankLabel, and keeps "4"
		// hidden on nextRankLabel.
		sameRankLabel.gameObject.SetActive(prevRank == nextRank);
		prevRankLabel.gameObject.SetActive(prevRank != nextRank);
		nextRankLabel.gameObject.SetActive(false);
	}

	internal void Upgrade()
	{
		nextRankLabel.gameObject.SetActive(true);
		if (fxRankUp)
		{
			fxRankUp.SetActive(true);
		}
		if (playTweensOnRankUp)
		{
			playTweensOnRankUp.Play(true);
		}
	}

	internal void Downgrade()
	{
		nextRankLabel.gameObject.SetActive(true);
		if (fxRankDown)
		{
			fxRankDown.SetActive(true);
		}
		if (playTweensOnRankDown)
		{
			playTweensOnRankDown.Play(true);
		}
	}

	internal void Stay()
	{
		if (fxStay)
		{
			fxStay.SetActive(true);
		}
	}
}
