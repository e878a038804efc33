/*
 * Shows a chat bubble after an optional delay, turning on the base object and exactly one message.
 * The index wraps around the message count, so 5 with three messages shows message 2.
 */
using UnityEngine;
using System.Collections;

public class ChatBubble : MonoBehaviour {


	public GameObject baseObj;
	public GameObject[] messages;
	public float delay;

	internal void Hear(int msgIndex) {
		// The object is activated first, because a coroutine cannot start on an inactive object.
		gameObject.SetActive(true);
		StartCoroutine(HearDelayed(msgIndex));
	}

	IEnumerator HearDelayed( int msgIndex ) {
		if( delay > 0 ) {
			yield return new WaitForSeconds(delay);
		}

		baseObj.SetActive( true );
		int index = msgIndex % messages.Length;
		for( int i = 0; i < messages.Length; i++ ) {
			messages[i].SetActive( i == index );
		}
		
	}
}
