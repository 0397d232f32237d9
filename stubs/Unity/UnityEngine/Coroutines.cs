// Stand-in for Unity's coroutine and yield types: YieldInstruction, Coroutine, the Wait* classes, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction
	{
		// Stand-ins that are waited on (tweens, web requests) override this; polled once a frame.
		internal virtual bool Waiting => false;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_YieldFrame;
		internal bool m_YieldAtEnd, m_Done;
		internal float m_ResumeAt;
		internal List<Coroutine> m_Waiters;
		internal override bool Waiting => !m_Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_End = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_End < 0) m_End = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_End) return true;
				m_End = -1; return false;
			}
		}
		public override void Reset() => m_End = -1;
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> m_Completed;
		internal Action m_Activate;
		internal int m_StartFrame = Time.frameCount;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else m_Completed += value; }
			remove => m_Completed -= value;
		}
		internal override bool Waiting => !isDone;
		internal AsyncOperation() { }
		internal AsyncOperation(Action activate) { m_Activate = activate; progress = 0.9f; Engine.s_Operations.Add(this); }
		// Completes the operation: done, progress 1, completed raised.
		internal void SetDone()
		{
			if (isDone) return;
			isDone = true; progress = 1;
			var c = m_Completed; m_Completed = null;
			try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
