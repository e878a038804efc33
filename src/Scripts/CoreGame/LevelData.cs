/*
 * Per-level leader positions and lane measures, reached through Instance, which Awake sets and
 * OnDestroy clears only while it is still this one.
 */
namespace CoreGame {

	using UnityEngine;

	public class LevelData : MonoBehaviour {

		public static LevelData Instance { get; private set; }

		public Transform redLeaderPosition;
		public Transform blueLeaderPosition;
		public float invokerStripWidth;

		public float invokerOffset;
		public float commonZone;
		public float laneLength;

		void Awake() {
			Instance = this;
		}

		void OnDestroy() {
			if (Instance == this) {
				Instance = null;
			}
		}
	}
}
