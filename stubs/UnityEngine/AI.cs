// Stand-in for Unity's navigation: an agent walks straight to its destination at its speed, one frame at a time.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 destinationValue;
        bool hasPath;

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
            destinationValue = target;
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        public void ResetPath() { hasPath = false; }

        internal void Move()
        {
            if (!hasPath || isStopped || !isActiveAndEnabled) return;
            transform.position = Vector3.MoveTowards(transform.position, destinationValue, speed * Time.deltaTime);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public float radius { get; set; } = 0.5f;
        public bool carving { get; set; }
    }
}
