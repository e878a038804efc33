/*
 * Waits until a GameManager instance exists, then waits the configured delay and destroys its own
 * object.
 */
using UnityEngine;
using System.Collections;

public class DestroyOnGameLoad : MonoBehaviour {
	public float delay = 0f;
    IEnumerator Start(){
		while(GameManager.Instance == null)
			yield return null;
		yield return new WaitForSeconds(delay);
		Destroy(gameObject);
	}
}
