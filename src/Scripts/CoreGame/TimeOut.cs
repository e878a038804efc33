/*
 * Starts a countdown that logs a warning after each of three timeoutSeconds waits, which is 15
 * seconds with the default of 5. Unless End is called first, it records errorType as the last
 * connection error and broadcasts GAME_ON_ERROR.
 */
using UnityEngine;
using System.Collections;


class TimeOut : MonoBehaviour {

	public int timeoutSeconds = 5;

	IEnumerator timeoutCoroutine;
	bool isRunning = false;
	string errorType;

	/// <summary>
	/// The stored errorType becomes ConnectionError.lastError if the countdown expires.
	/// </summary>
	public void Begin(string errorType = "game_timeout") {
		this.errorType = errorType;
		isRunning = true;
		timeoutCoroutine = TimeoutCoroutine();
		StartCoroutine(timeoutCoroutine);
	}

	public void End() {
		if (isRunning) {
			isRunning = false;
			StopCoroutine(timeoutCoroutine);
		}
	}

	IEnumerator TimeoutCoroutine() {
		for (int i = 0; i < 3; i++) {
			yield return new WaitForSeconds(timeoutSeconds);
			Debug.LogWarning(string.Format("Connection timeout warning {0} {1}",i+1, System.DateTime.Now.ToLongTimeString()));
		}

		if (isRunning)
		{
			Debug.LogWarning("Disconnecting: " + System.DateTime.Now.ToShortTimeString());
			// Ends before broadcasting, so isRunning is already false by the time error handlers
			// run.
			End();
			ConnectionError.lastError = errorType;
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, "Connection timeout");
		}

	}
}
