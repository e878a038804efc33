/*
 * Opens a surrender confirmation popup when clicked, built from a prefab under the popups panel
 * with localized header and body text and a 0.25-second fade-in. Clicking again while it is
 * showing closes it. Accept asks the game manager to surrender and cancel only closes. Both close
 * by destroying every child of the popups panel, not just this popup.
 */
using Common;
using InGame.Utils;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class SurrenderButton : MonoBehaviour
{
	public GameObject panelSurrenderPrefab;

	public GameObject panelPopUps;

	public string text_header;

	public string text_body;

	private GameObject panelSurrender;

	private void OnClick()
	{
		// A destroyed popup compares equal to null in Unity, so after it closes the next click
		// builds a fresh one.
		if (panelSurrender != null && panelSurrender.activeSelf)
		{
			OnCancelClicked(null);
			return;
		}
		NGUITools.SetActive(panelPopUps, true);
		panelSurrender = NGUITools.AddChild(panelPopUps, panelSurrenderPrefab);
		panelSurrender.name = "popup - surrender";
		Popup component = panelSurrender.GetComponent<Popup>();
		if ((bool)component)
		{
			if ((bool)component.panel)
			{
				// Alpha starts at zero so that TweenAlpha can fade the panel in.
				component.panel.alpha = 0f;
				component.panel.SetAnchor(NGUITools.GetRoot(base.gameObject));
				TweenAlpha.Begin(component.panel.gameObject, 0.25f, 1f);
			}
			if ((bool)component.header)
			{
				component.header.text = LocUtils.Localize(text_header);
			}
			if ((bool)component.body)
			{
				component.body.text = LocUtils.Localize(text_body);
			}
			if ((bool)component.accept)
			{
				UIEventListener.Get(component.accept.gameObject).onClick += OnAcceptClicked;
			}
			if ((bool)component.cancel)
			{
				UIEventListener.Get(component.cancel.gameObject).onClick += OnCancelClicked;
			}
		}
	}

	private void OnAcceptClicked(GameObject sender)
	{
		GameManager.Instance.Surrender();
		if ((bool)panelPopUps)
		{
			NGUITools.DestroyChildren(panelPopUps.transform);
		}
	}

	private void OnCancelClicked(GameObject sender)
	{
		if ((bool)panelPopUps)
		{
			NGUITools.DestroyChildren(panelPopUps.transform);
		}
	}
}
