// Stands in for Unity's NavMeshAgent: plain path state only; there is no nav mesh and the agent does not move.
namespace UnityEngine
{
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float acceleration = 8f;
		public float angularSpeed = 120f;
		public float stoppingDistance;
		public bool hasPath;
		public bool isStopped;
		Vector3 target;

		public Vector3 destination { get { return target; } set { SetDestination(value); } }

		public bool SetDestination(Vector3 target)
		{
			this.target = target;
			hasPath = true;
			isStopped = false;
			return true;
		}

		public void Stop() { isStopped = true; }
		public void Resume() { isStopped = false; }
		public void ResetPath() { hasPath = false; }
	}
}
