/*
 * Shows a localized status line, either with a loading icon that stays up indefinitely, or as a
 * timed message, optionally in the error color, that hides the loading panel after a delay.
 */
using System.Collections;
using InGame.Utils;
using UnityEngine;

public class ActionInProgress : MonoBehaviour {

	public enum Type {
		LOADING,
		JOINING_REQUEST,
		INVITING_REQUEST
	}

	public UILabel label;
	public GameObject loadingIcon;
	public Color errorColor = Color.red;

	/// <summary>
	/// Holds the label's first color, so a message shown after an error is drawn in the normal
	/// color again.
	/// </summary>
	Color? textColor;

	public void init(Type type){
		string TID = type == Type.JOINING_REQUEST ? "TID_CLAN_JOINING_REQUEST" : type == Type.INVITING_REQUEST ? "TID_CLAN_INVITING_REQUEST" : "TID_WAIT_A_MOMENT";
		show(TID, true, false);
	}

	public void init(string TID, float time, bool error){
		show(TID, false, error);
		StartCoroutine(hideAfter(time));
	}

	void show(string TID, bool loading, bool error){
		// Cancels any pending hide timer, so an earlier timed message cannot close the panel under
		// a new one.
		StopAllCoroutines();
		if (loadingIcon) {
			loadingIcon.SetActive(loading);
		}
		if (label) {
			if (textColor == null) {
				textColor = label.color;
			}
			label.text = LocUtils.Localize(TID);
			label.color = error ? errorColor : textColor.Value;
		}
	}

	IEnumerator hideAfter(float time){
		yield return new WaitForSeconds(time);
		DynamicPanelsController.Instance.hideLoading();
	}
}
