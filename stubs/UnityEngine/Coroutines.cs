// Stand-in for Unity's coroutine scheduler and yield instructions.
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

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal List<Coroutine> waiters = new List<Coroutine>();

		// What it waits for now.
		internal int resumeFrame;
		internal float resumeTime;
		internal bool endOfFrame;
		internal Coroutine waitingFor;
		internal Func<bool> until;
	}

	static class Coroutines
	{
		internal static List<Coroutine> all = new List<Coroutine>();
		static bool inEndOfFrame;

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			all.Add(c);
			Step(c);
			return c;
		}

		public static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in all.ToArray())
				if (c.owner == (object)owner && (methodName == null || c.methodName == methodName))
				{
					c.done = true;
					all.Remove(c);
				}
		}

		/// <summary>
		/// Runs the coroutine up to its next yield and files it by what it waits for. An exception
		/// is logged and ends this coroutine alone.
		/// </summary>
		static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e.GetType().Name + ": " + e.Message + " in a coroutine of " + c.owner.GetType().Name + "\n" + e.StackTrace);
				more = false;
			}
			if (c.done)
				return;
			if (!more)
			{
				Finish(c);
				return;
			}
			object current = c.routine.Current;
			c.endOfFrame = false;
			c.waitingFor = null;
			c.until = null;
			c.resumeTime = 0f;
			c.resumeFrame = Time.frameCount + 1;
			if (current is WaitForSeconds)
			{
				c.resumeTime = Time.time + ((WaitForSeconds)current).seconds;
			}
			else if (current is WaitForEndOfFrame)
			{
				c.endOfFrame = true;
				c.resumeFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			}
			else if (current is Coroutine)
			{
				Coroutine other = (Coroutine)current;
				if (!other.done)
				{
					c.waitingFor = other;
					other.waiters.Add(c);
				}
			}
			else if (current is AsyncOperation)
			{
				AsyncOperation op = (AsyncOperation)current;
				c.until = () => op.isDone;
			}
			else if (current is WWW)
			{
				WWW www = (WWW)current;
				c.until = () => www.isDone;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			all.Remove(c);
			foreach (Coroutine waiter in c.waiters.ToArray())
				if (!waiter.done && waiter.waitingFor == c)
				{
					waiter.waitingFor = null;
					Step(waiter);
				}
		}

		/// <summary>
		/// Resumes what is due: after Update (frames, seconds, other coroutines, loads, answers) or
		/// at the end of the frame.
		/// </summary>
		public static void Resume(bool endOfFrame)
		{
			inEndOfFrame = endOfFrame;
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done || c.waitingFor != null || c.endOfFrame != endOfFrame)
					continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
					continue;
				if (Time.frameCount < c.resumeFrame || Time.time < c.resumeTime)
					continue;
				if (c.until != null && !c.until())
					continue;
				Step(c);
			}
			inEndOfFrame = false;
		}
	}
}
