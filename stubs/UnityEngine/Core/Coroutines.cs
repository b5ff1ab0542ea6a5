// Stands in for UnityEngine's coroutine types (YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation, ResourceRequest) and runs
// coroutines on the frame loop: yield null waits a frame, WaitForSeconds scaled time,
// WaitForEndOfFrame the end of the frame, a Coroutine or IEnumerator until it has finished.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal int kind, frame;   // kind: 0 next frame, 1 seconds, 2 end of frame, 3 another coroutine, 4 async operation
		internal float until;
		internal object waitOn;
	}

	internal static class Coroutines
	{
		internal static List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine { owner = owner, routine = routine, method = method };
			all.Add(c);
			Resume(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in all) if (ReferenceEquals(c.owner, owner) && match(c)) c.done = true;
		}

		static void Resume(Coroutine c)
		{
			while (!c.done) {
				bool more;
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (c.done) return;
				if (!more) { Finish(c); return; }
				object y = c.routine.Current;
				c.frame = Time.frameCount;
				c.waitOn = null;
				if (y is WaitForSeconds) { c.kind = 1; c.until = Time.time + ((WaitForSeconds)y).seconds; }
				else if (y is WaitForEndOfFrame) c.kind = 2;
				else if (y is Coroutine || y is IEnumerator) {
					Coroutine child = y as Coroutine ?? Start(c.owner, (IEnumerator)y, null);
					if (child.done) continue;
					c.kind = 3; c.waitOn = child;
				}
				else if (y is AsyncOperation) { c.kind = 4; c.waitOn = y; }
				else c.kind = 0;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			foreach (Coroutine p in all.ToArray()) if (!p.done && p.kind == 3 && p.waitOn == c) Resume(p);
		}

		// The coroutine step of a frame (after Update).
		internal static void RunFrame()
		{
			all.RemoveAll(c => c.done);
			foreach (Coroutine c in all.ToArray()) {
				if (c.done || Time.frameCount <= c.frame) continue;
				if (c.kind == 0 || (c.kind == 1 && Time.time >= c.until) || (c.kind == 4 && ((AsyncOperation)c.waitOn).isDone)) Resume(c);
			}
		}

		internal static void RunEndOfFrame()
		{
			foreach (Coroutine c in all.ToArray()) if (!c.done && c.kind == 2) Resume(c);
		}
	}
}
