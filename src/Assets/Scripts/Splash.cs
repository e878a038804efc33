/*
 * Limits autorotation to landscape and loads GameFlow asynchronously. The new scene is activated
 * only after delay seconds have passed since Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour {
	public float delay = 0.0f;
	DateTime startTime;

	void Start () {
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		StartCoroutine( GameFlow() );
		startTime = DateTime.Now;
		Debug.Log("[Profiling] Splash Start");
	}

	IEnumerator GameFlow()
	{
		yield return new WaitForEndOfFrame();

		AsyncOperation asyncOp = SceneManager.LoadSceneAsync("GameFlow");
		while(!asyncOp.isDone) {
			asyncOp.allowSceneActivation = (DateTime.Now - startTime).TotalSeconds >= delay;
			Debug.Log("Loading " + (asyncOp.progress * 100f) + "%");
			yield return null;
		}
	}
}
