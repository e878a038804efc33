/*
 * Refreshes the attached UILabel every frame with the profile's army count.
 */
using UnityEngine;

public class NumTeamsLabel : MonoBehaviour {
	private UILabel label;
	
	void Awake()
	{
		label = GetComponent<UILabel>();
	}
	void Update(){
		label.text = PlayerProfile.Instance.data.armies.Count.ToString();
	}
}
