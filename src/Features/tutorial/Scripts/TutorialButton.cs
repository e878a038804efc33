/*
 * Passes a click to the assigned tutorial once, then detaches and disables itself.
 */
using UnityEngine;

public class TutorialButton : MonoBehaviour {

	public Tutorial tutorial;
	void OnClick(){
		if (tutorial){
			tutorial.OnWaitTap( this );
			tutorial = null;
			enabled = false;
		}
	}
}
