// Stand-in for Unity's navigation: an agent walks straight to its destination at its speed, one frame at a time; the whole ground is open navmesh, and a point that is not a number lies on none, so an agent refuses it as a destination or a warp.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 destinationValue;

        public bool hasPath { get; private set; }
        /// <summary>
        /// Always false, while Unity's agent reports true while a path is still being computed
        /// after SetDestination.
        /// </summary>
        public bool pathPending { get { return false; } }
        public Vector3 velocity { get; set; }
        public float acceleration { get; set; } = 8f;
        public float speed { get; set; } = 3.5f;
        public float radius { get; set; } = 0.5f;
        public float stoppingDistance { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public Vector3 destination { get { return destinationValue; } set { SetDestination(value); } }
        public float remainingDistance { get { return hasPath ? Vector3.Distance(transform.position, destinationValue) : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            if (!OnNavMesh(target)) return false;
            destinationValue = target;
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!OnNavMesh(newPosition)) return false;
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        public void ResetPath() { hasPath = false; }

        static bool OnNavMesh(Vector3 point)
        {
            return !float.IsNaN(point.x) && !float.IsNaN(point.y) && !float.IsNaN(point.z);
        }

        internal void Move()
        {
            if (!hasPath || isStopped || !isActiveAndEnabled)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 before = transform.position;
            // Moves in a straight line at full speed from the first frame, ignoring acceleration,
            // stoppingDistance, radius, avoidance and updateRotation, all of which Unity's agent
            // applies.
            transform.position = Vector3.MoveTowards(before, destinationValue, speed * Time.deltaTime);
            velocity = Time.deltaTime > 0f ? (transform.position - before) / Time.deltaTime : Vector3.zero;
            if (transform.position == destinationValue) hasPath = false;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition };
            return false;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public float radius { get; set; } = 0.5f;
        public bool carving { get; set; }
    }
}
