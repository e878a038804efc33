// Stand-in for Simple Waypoint System: a path is the positions of its waypoints, walked as straight segments.
using UnityEngine;

namespace SWS
{
    public class PathManager : MonoBehaviour
    {
        public Transform[] waypoints;

        public Vector3[] GetPathPoints(bool local)
        {
            Transform[] points = waypoints;
            if (points == null || points.Length == 0)
            {
                points = new Transform[transform.childCount];
                for (int i = 0; i < points.Length; i++) points[i] = transform.GetChild(i);
            }
            Vector3[] result = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++) result[i] = local ? points[i].localPosition : points[i].position;
            return result;
        }
    }

    public class WaypointManager : MonoBehaviour
    {
        public static float GetPathLength(Vector3[] path)
        {
            float length = 0f;
            for (int i = 1; i < path.Length; i++) length += Vector3.Distance(path[i - 1], path[i]);
            return length;
        }

        /// <summary>The point at the fraction t (0..1) of the path's length.</summary>
        public static Vector3 GetPoint(Vector3[] path, float t)
        {
            float left = GetPathLength(path) * Mathf.Clamp01(t);
            for (int i = 1; i < path.Length; i++)
            {
                float segment = Vector3.Distance(path[i - 1], path[i]);
                if (segment > 0f && left <= segment) return Vector3.Lerp(path[i - 1], path[i], left / segment);
                left -= segment;
            }
            return path[path.Length - 1];
        }
    }
}
