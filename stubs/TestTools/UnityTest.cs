// Stand-in for the Unity Test Framework (UnityEngine.TestTools): [UnityTest], [UnitySetUp] and [UnityTearDown] on NUnit 3,
// their IEnumerators pumped through the engine stand-in's frame loop (Engine.Step), honouring every yield as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;
using UnityEngine.StandIn;

namespace UnityEngine.TestTools
{
	/// <summary>An NUnit test returning IEnumerator; it runs as a coroutine while the engine steps frames.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
	{
		public TestMethod BuildFrom(IMethodInfo method, NUnit.Framework.Internal.Test suite) =>
			// An expected result makes NUnit accept the IEnumerator return; the wrapper below never compares it.
			new NUnitTestCaseBuilder().BuildTestMethod(method, suite, new TestCaseParameters { ExpectedResult = null });

		public TestCommand Wrap(TestCommand command) => new EnumeratorCommand(command);
	}

	/// <summary>An IEnumerator set-up run (as a coroutine) before each [UnityTest].</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class UnitySetUpAttribute : NUnitAttribute { }

	/// <summary>An IEnumerator tear-down run (as a coroutine) after each [UnityTest], also when it failed.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class UnityTearDownAttribute : NUnitAttribute { }

	class EnumeratorCommand : DelegatingTestCommand
	{
		// Unity's default test timeout, here in game seconds.
		const float DefaultGameSeconds = 180;

		public EnumeratorCommand(TestCommand inner) : base(inner) { }

		public override TestResult Execute(TestExecutionContext context)
		{
			int timeoutMs = Test.Properties.ContainsKey(PropertyNames.Timeout) ? (int)Test.Properties.Get(PropertyNames.Timeout) : 0;
			var clock = Stopwatch.StartNew();
			var fixture = context.TestObject;
			var (setUps, tearDowns) = Hooks(fixture.GetType());
			Exception error = null;
			try
			{
				foreach (var m in setUps) Pump(m.Invoke(fixture, null) as IEnumerator, timeoutMs, clock);
				var method = ((TestMethod)Test).Method.MethodInfo;
				Pump(method.Invoke(fixture, ((TestMethod)Test).Arguments) as IEnumerator, timeoutMs, clock);
			}
			catch (Exception e) { error = Unwrap(e); }
			foreach (var m in tearDowns)
				try { Pump(m.Invoke(fixture, null) as IEnumerator, timeoutMs, clock); }
				catch (Exception e) { error ??= Unwrap(e); }
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
			context.CurrentResult.SetResult(ResultState.Success);
			return context.CurrentResult;
		}

		static Exception Unwrap(Exception e) => e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;

		// Most-derived override once per virtual chain; set-ups base class first, tear-downs derived first.
		static (List<MethodInfo>, List<MethodInfo>) Hooks(Type type)
		{
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
			List<MethodInfo> Find(Type attr)
			{
				var seen = new HashSet<MethodInfo>();
				var list = new List<MethodInfo>();
				foreach (var t in chain)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.IsDefined(attr, false) && seen.Add(m.GetBaseDefinition())) list.Add(m.GetBaseDefinition());
				return list;
			}
			var downs = Find(typeof(UnityTearDownAttribute));
			downs.Reverse();
			return (Find(typeof(UnitySetUpAttribute)), downs);
		}

		/// <summary>Runs the enumerator as a coroutine, stepping frames until it ends; rethrows its exception; fails on timeout or on an exception the engine logged meanwhile.</summary>
		static void Pump(IEnumerator routine, int timeoutMs, Stopwatch clock)
		{
			if (routine == null) return;
			string logged = null;
			Application.LogCallback onLog = (msg, stack, type) => { if ((type == LogType.Exception || type == LogType.Assert) && logged == null) logged = $"{type}: {msg}\n{stack}"; };
			Application.logMessageReceived += onLog;
			try
			{
				var guard = new Guard(routine);
				var runner = Runner();
				runner.StartCoroutine(guard);
				float end = Time.unscaledTime + (timeoutMs > 0 ? timeoutMs / 1000f : DefaultGameSeconds);
				while (!guard.Done)
				{
					if (logged != null) break;
					if (!runner) throw new InvalidOperationException("the test coroutine was stopped: its runner object was destroyed");
					if (Time.unscaledTime >= end || timeoutMs > 0 && clock.ElapsedMilliseconds > timeoutMs)
						throw new TimeoutException($"Test exceeded Timeout value of {(timeoutMs > 0 ? timeoutMs : DefaultGameSeconds * 1000)}ms");
					Engine.Step();
				}
				if (guard.Error != null) ExceptionDispatchInfo.Capture(guard.Error).Throw();
				if (logged != null) Assert.Fail("Unhandled log message: " + logged);
			}
			finally { Application.logMessageReceived -= onLog; }
		}

		static TestRunnerBehaviour s_Runner;
		static TestRunnerBehaviour Runner()
		{
			if (s_Runner) return s_Runner;
			var go = new GameObject("Code-based tests runner");
			Object.DontDestroyOnLoad(go);
			return s_Runner = go.AddComponent<TestRunnerBehaviour>();
		}
	}

	class TestRunnerBehaviour : MonoBehaviour { }

	/// <summary>Runs nested enumerators itself (as the engine would) so every exception of the test code is caught here.</summary>
	class Guard : IEnumerator
	{
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		public Exception Error;
		public bool Done;
		public object Current { get; private set; }
		public Guard(IEnumerator e) { m_Stack.Push(e); }
		public bool MoveNext()
		{
			try
			{
				while (m_Stack.Count > 0)
				{
					var top = m_Stack.Peek();
					if (!top.MoveNext()) { m_Stack.Pop(); continue; }
					if (top.Current is IEnumerator nested && !(top.Current is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
					Current = top.Current;
					return true;
				}
			}
			catch (Exception e) { Error = e; }
			Done = true;
			return false;
		}
		public void Reset() { }
	}
}
