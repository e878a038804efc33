/*
 * Loads the named scene on demand from the component's inspector context menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {

	public string sceneName;
	
	[ContextMenu("Load")]
	void Run() {
		Debug.Log ("Loading "+sceneName);
		SceneManager.LoadScene(sceneName);
	}
}
