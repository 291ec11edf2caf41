// Stand-in for UnityEngine.MonoBehaviour: the base of scripts; coroutines run by the frame driver.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// The routine runs at once up to its first yield; PlayerLoop resumes it as the yield asks.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy || gameObject.isPrefab)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			PlayerLoop.StartCoroutine(co);
			return co;
		}

		public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal object waitingFor;   // a yielded Coroutine, or something with isDone (a WWW), still waited on
		internal int readyFrame;      // earliest frame to resume in
		internal float readyTime;     // earliest game time to resume at (WaitForSeconds)
		internal bool atEndOfFrame;   // WaitForEndOfFrame
		internal readonly System.Collections.Generic.List<Coroutine> waiters = new System.Collections.Generic.List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
