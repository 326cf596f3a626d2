// Stands in for Unity's NavMeshAgent: plain path state only; there is no nav mesh and the agent does not move.
namespace UnityEngine
{
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float acceleration = 8f;
		public bool hasPath;
		Vector3 target;

		public Vector3 destination { get { return target; } }

		public bool SetDestination(Vector3 target)
		{
			this.target = target;
			hasPath = true;
			return true;
		}

		public void Stop() { }
		public void ResetPath() { hasPath = false; }
	}
}
