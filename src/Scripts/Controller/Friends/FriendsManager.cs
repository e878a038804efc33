using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

public class FriendsManager : MonoBehaviour {

	public static FriendsManager Instance { get; private set; }

	public bool FriendsLoaded { get; private set; }

	public List<PublicProfile> Friends { get; private set; }

	void Awake() {
		Instance = this;
		Friends = new List<PublicProfile>();
	}

	void OnDestroy() {
		if (Instance == this)
			Instance = null;
	}
}
