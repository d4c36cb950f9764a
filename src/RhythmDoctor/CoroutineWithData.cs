/*
 * Runs an enumerator as a Unity coroutine on the owner and stores each value it yields in result,
 * so a caller that waits on coroutine can read the last value afterwards.
 */
using System.Collections;
using UnityEngine;

namespace RhythmDoctor
{
	public class CoroutineWithData
	{
		public Coroutine coroutine { get; private set; }

		public object result;

		private IEnumerator target;

		public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
		{
			this.target = target;
			this.coroutine = owner.StartCoroutine(this.Run());
		}

		private IEnumerator Run()
		{
			while (target.MoveNext())
			{
				result = target.Current;
				yield return result;
			}
			yield break;
		}
	}
}
