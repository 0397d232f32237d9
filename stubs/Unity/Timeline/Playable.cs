// Stand-in for UnityEngine.Playables' graph types: Playable, PlayableHandle, IPlayable,
// ScriptPlayable<T>, PlayableGraph, PlayableExtensions, FrameData, IExposedPropertyTable and
// ExposedReference<T>. A graph is a plain tree of nodes that PlayableDirector evaluates.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Only GetReferenceValue is declared here; Unity's IExposedPropertyTable also has
	/// SetReferenceValue and ClearReferenceValue.
	/// </summary>
	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(string id, out bool idValid);
	}

	/// <summary>A reference to a scene object resolved by name through the graph's resolver
	/// (the director), else its default value.</summary>
	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		/// <summary>
		/// A plain string here, where Unity's ExposedReference stores a PropertyName.
		/// </summary>
		public string exposedName;
		public Object defaultValue;

		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null && !string.IsNullOrEmpty(exposedName))
			{
				bool valid;
				var v = resolver.GetReferenceValue(exposedName, out valid);
				if (valid) return v as T;
			}
			return defaultValue as T;
		}
	}
}

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }

	internal class PlayableNode
	{
		public PlayableGraph Graph;
		public IPlayableBehaviour Behaviour;
		public readonly List<PlayableNode> Inputs = new List<PlayableNode>();
		public readonly List<float> Weights = new List<float>();
		public double Time, Duration = double.MaxValue;
		public bool Active, Valid = true;
	}

	public struct PlayableHandle
	{
		internal PlayableNode Node;
	}

	public interface IPlayable
	{
		PlayableHandle GetHandle();
	}

	public struct Playable : IPlayable
	{
		internal PlayableNode Node;
		internal Playable(PlayableNode node) { Node = node; }
		public PlayableHandle GetHandle() { return new PlayableHandle { Node = Node }; }

		public static Playable Create(PlayableGraph graph, int inputCount = 0)
		{
			return new Playable(graph.NewNode(null, inputCount));
		}
	}

	public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
	{
		internal PlayableNode Node;
		public PlayableHandle GetHandle() { return new PlayableHandle { Node = Node }; }

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return Make(graph, new T(), inputCount);
		}

		/// <summary>The behaviour is a copy of template (its fields cloned, as Unity does).</summary>
		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			var b = template == null ? new T() : (T)s_Clone.Invoke(template, null);
			return Make(graph, b, inputCount);
		}

		static readonly MethodInfo s_Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static ScriptPlayable<T> Make(PlayableGraph graph, T behaviour, int inputCount)
		{
			var p = new ScriptPlayable<T> { Node = graph.NewNode(behaviour, inputCount) };
			behaviour.OnPlayableCreate(p);
			return p;
		}

		public T GetBehaviour() { return Node == null ? null : Node.Behaviour as T; }

		public static implicit operator Playable(ScriptPlayable<T> p) { return new Playable(p.Node); }

		public static explicit operator ScriptPlayable<T>(Playable p)
		{
			if (p.Node != null && p.Node.Behaviour != null && !(p.Node.Behaviour is T))
				throw new InvalidCastException("Can't cast a playable of " + p.Node.Behaviour.GetType().Name + " to ScriptPlayable<" + typeof(T).Name + ">");
			return new ScriptPlayable<T> { Node = p.Node };
		}
	}

	public struct PlayableGraph
	{
		internal class Data { public IExposedPropertyTable Resolver; public readonly List<PlayableNode> Nodes = new List<PlayableNode>(); }
		internal Data D;

		/// <summary>
		/// Internal here and taking the resolver directly, unlike Unity's public
		/// PlayableGraph.Create, which takes an optional name.
		/// </summary>
		internal static PlayableGraph Create(IExposedPropertyTable resolver) { return new PlayableGraph { D = new Data { Resolver = resolver } }; }

		public IExposedPropertyTable GetResolver() { return D == null ? null : D.Resolver; }
		/// <summary>
		/// IsValid and Destroy are internal here, while Unity's PlayableGraph exposes both
		/// publicly.
		/// </summary>
		internal bool IsValid() { return D != null; }

		internal void Destroy()
		{
			if (D == null) return;
			foreach (var n in D.Nodes.ToArray())
			{
				if (!n.Valid) continue;
				n.Valid = false;
				if (n.Behaviour != null) n.Behaviour.OnPlayableDestroy(new Playable(n));
			}
			D.Nodes.Clear();
		}

		internal PlayableNode NewNode(IPlayableBehaviour behaviour, int inputCount)
		{
			if (D == null) D = new Data();
			var n = new PlayableNode { Graph = this, Behaviour = behaviour };
			for (int i = 0; i < inputCount; i++) { n.Inputs.Add(null); n.Weights.Add(0f); }
			D.Nodes.Add(n);
			return n;
		}
	}

	/// <summary>Nothing of it is read by src; deltaTime and weight are given.</summary>
	public struct FrameData
	{
		public float deltaTime { get; internal set; }
		public float weight { get; internal set; }
	}

	public static class PlayableExtensions
	{
		static PlayableNode N<U>(U p) where U : struct, IPlayable { return p.GetHandle().Node; }

		public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable { var n = N(playable); return n == null ? new PlayableGraph() : n.Graph; }
		public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { var n = N(playable); return n == null ? 0 : n.Inputs.Count; }
		public static Playable GetInput<U>(this U playable, int index) where U : struct, IPlayable { return new Playable(N(playable).Inputs[index]); }
		public static float GetInputWeight<U>(this U playable, int index) where U : struct, IPlayable { return N(playable).Weights[index]; }
		public static double GetTime<U>(this U playable) where U : struct, IPlayable { return N(playable).Time; }
		public static double GetDuration<U>(this U playable) where U : struct, IPlayable { return N(playable).Duration; }
	}
}
