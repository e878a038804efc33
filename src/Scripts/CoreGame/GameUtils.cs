/*
 * Static helpers for the in-game scene that all share one recorded local team. They map a 0..1
 * lane position to a world point on cached waypoint lanes, mirroring it for the Blue team. They
 * also snap towers to tagged snap points and find scene objects by model id through a cache.
 * OnStartGame must run before FindUnityGameObject or RemoveFromCache, because it is what creates
 * the lookup dictionary.
 */
namespace CoreGame {

	using System;
	using System.Collections.Generic;
	using Common;
	using UnityEngine;
	using GameObject = UnityEngine.GameObject;

	public class GameUtils {

		const float MAX_SNAP_DISTANCE = 5f;
		static PlayerTeam playerTeam;
		static WaypointCache waypointsCache;
		static Dictionary<int, GameObject> gameObjectsCache;

		public GameUtils() {
		}

		public static void SetPlayerTeam(PlayerTeam playerTeam) {
			GameUtils.playerTeam = playerTeam;
		}

		public static void OnStartGame() {
			waypointsCache.Reset();
			gameObjectsCache = new Dictionary<int, GameObject>();
		}

		public static PlayerTeam GetPlayerTeam() {
			return playerTeam;
		}

		/// <summary>
		/// Any team other than Blue, including an unset one, gets Blue as its enemy.
		/// </summary>
		public static PlayerTeam GetEnemyTeam() {
			return playerTeam == PlayerTeam.Blue ? PlayerTeam.Red : PlayerTeam.Blue;
		}

		public static Vector3 GetPosition(Globals globals, float posx, int laneId) {
			float p = Common.GameUtils.GetNormalizedPosition(globals, posx);

			// Red uses the position as given. Any other team mirrors both the position and the
			// lane, so p = 0.25 on lane 0 becomes delta 0.75 on lane 1.
			return playerTeam == PlayerTeam.Red ? GetPositionByDelta(p, laneId) : GetPositionByDelta(1f - p, 1 - laneId);
		}

		public static Vector3 GetPositionByDelta(float delta, int laneId) {
			// Rebuilds the lanes on demand, so this works even if OnStartGame has not run yet.
			// Only lanes 0 and 1 are built, so laneId must be 0 or 1.
			if (waypointsCache.lanes == null || waypointsCache.lanes.Count == 0) {
				waypointsCache.Reset();
			}
			return SWS.WaypointManager.GetPoint(waypointsCache.lanes[laneId], Mathf.Clamp01(delta));
		}

		/// <summary>
		/// Returns the nearest "Tower Snap" position whose x lies within MAX_SNAP_DISTANCE of the
		/// input. If none qualifies, the input position is returned unchanged.
		/// </summary>
		public static Vector3 SnapTower(Vector3 position) {
			float minDistance = float.MaxValue;
			Vector3 result = position;
			GameObject[] snaps = GameObject.FindGameObjectsWithTag("Tower Snap");

			foreach (var snap in snaps) {
				Vector3 diff = position - snap.transform.position;
				float distance = diff.magnitude;
				float laneDiff = System.Math.Abs(diff.x);
				if (distance < minDistance && laneDiff < MAX_SNAP_DISTANCE) {
					minDistance = distance;
					result = snap.transform.position;
				}
			}
			return result;
		}

		public static float GetUnitScale(Globals globals) {
			GameObject waypointManager = GameObject.FindGameObjectWithTag("WaypointManager");
			Transform lane0 = waypointManager.transform.Find("Lane0");
			SWS.PathManager pm = lane0.GetComponent<SWS.PathManager>();
			var points = pm.GetPathPoints(false);
			float pathLength = SWS.WaypointManager.GetPathLength(points);
			// Converts model lane units to world units using the length of Lane0. For example, a
			// 200-unit path with laneLength 100 gives 2.
			float unitScale = pathLength / globals.laneLength;
			return unitScale;
		}

		/// <summary>
		/// Checks the cache first, then searches "Unit" and then "Tower" objects. Only successful
		/// finds are cached. If nothing is found it returns null and caches nothing.
		/// </summary>
		public static GameObject FindUnityGameObject(int id) {
			GameObject go;
			gameObjectsCache.TryGetValue(id, out go);
			if (go != null) {
				return go;
			}

			go = FindInObjectsWithTag("Unit", id);
			if (go) {
				gameObjectsCache.Add(id, go);
				return go;
			}

			go = FindInObjectsWithTag("Tower", id);
			if (go) {
				gameObjectsCache.Add(id, go);
				return go;
			}

			return null;

		}

		public static GameObject FindInObjectsWithTag(string tag, int id) {
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(tag);
			foreach (GameObject gameObject in gameObjects) {
				ModelConnection modelConnection = gameObject.GetComponent<ModelConnection>();
				if (modelConnection != null && modelConnection.model.gameObjectId == id) {
					return gameObject;
				}
			}
			return null;
		}

		public static void LaunchParticleWorldToUI(GameObject gameObject, GameObject target, GameObject prefab) {
			// set 3D position (finishing position)
			Camera uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
			Camera worldCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			Vector3 vp = worldCamera.WorldToViewportPoint(gameObject.transform.position);
			// ViewportToWorldPoint treats z as the distance in front of the UI camera, so the
			// effect is placed at that depth behind the same screen x,y as the world object.
			vp.z = -uiCamera.transform.position.z;
			GameObject effect = NGUITools.AddChild(target, prefab);
			effect.GetComponent<ParticleBurst>().target = target;
			effect.transform.position = uiCamera.ViewportToWorldPoint(vp);
		}

		public static void RemoveFromCache(int id) {
			gameObjectsCache.Remove(id);
		}

		// ------------
		// private
		// ------------

		struct WaypointCache {
			/// <summary>
			/// Holds one padded point array per lane, indexed by lane id.
			/// </summary>
			public List<Vector3[]> lanes;

			public void Reset() {
				lanes = new List<Vector3[]>();
				lanes.Add(ComputeLane(0));
				lanes.Add(ComputeLane(1));
			}

			private Vector3[] ComputeLane(int laneId) {
				GameObject waypointManager = GameObject.FindGameObjectWithTag("WaypointManager");
				Transform laneFound = waypointManager.transform.Find("Lane" + laneId);
				SWS.PathManager pm = laneFound.GetComponent<SWS.PathManager>();
				var points = pm.GetPathPoints(false);
				// Pads the path by repeating its first and last points, so n points become n+2;
				// for example, [A,B,C] becomes [A,A,B,C,C].
				Vector3[] actualLane = new Vector3[points.Length + 2];
				for (int i = 0; i < points.Length; i++) {
					actualLane[i + 1] = points[i];
				}
				actualLane[0] = points[0];
				actualLane[actualLane.Length - 1] = points[points.Length - 1];
				return actualLane;
			}
		}
	}

}
