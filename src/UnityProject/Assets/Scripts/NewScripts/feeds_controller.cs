/*
 * Keeps a grid of feed entries in step with the server. It asks for feeds on start and on each
 * enable, and rebuilds the grid from each FeedsRequest reply by destroying the old entries and
 * adding one PopulateFeed prefab per feed.
 */
using System.Collections;
using ServiceMessages;
using UnityEngine;
using Lanes;
using Model;
using InGame;

public class FeedsController : MonoBehaviour
{
	public UIGrid grid;
	public GameObject feedPrefab;

	private void Start()
	{
		ClientSession.instance.OnMessage += OnMessage;
		ClientSession.instance.Send("FeedsRequest");
	}

	private void OnDestroy()
	{
		ClientSession.instance.OnMessage -= OnMessage;
	}

	private void OnEnable(){
		ClientSession.instance.Send("FeedsRequest");
		StartCoroutine (Reposition ());
	}
	
	private void OnMessage(Message m)
	{
		if (m.Type == "FeedsRequest")
		{
			var feedList = new FeedList();
			feedList.ParseFromMessage(m);
			NGUITools.DestroyChildren(grid.transform);

			foreach (var feed in feedList.feeds)
			{
				var obj = NGUITools.AddChild(grid.gameObject, feedPrefab);
				obj.GetComponent<PopulateFeed>().Setup(feed);
			}				
		}

		// Layout waits for the end of the frame so the grid repositions entries as they stand
		// after this frame's changes; it runs for every message, not only feed replies.
		if ( isActiveAndEnabled ) {
			StartCoroutine (Reposition ());
		}
	}

	private IEnumerator Reposition(){
		yield return new WaitForEndOfFrame ();
		grid.Reposition ();
	}
}
