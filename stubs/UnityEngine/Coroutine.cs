// Stands in for Unity's Coroutine: a running routine of a MonoBehaviour, resumed by the frame loop.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal object wait;
		internal Coroutine waiter;
		internal double until;
		internal int frame;

		internal Coroutine() { }
	}
}
