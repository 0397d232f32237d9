// Stand-in for UnityEngine.Playables' IPlayableBehaviour, PlayableBehaviour, IPlayableAsset,
// PlayableAsset and PlayableBinding.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public interface IPlayableBehaviour
	{
		void OnGraphStart(Playable playable);
		void OnGraphStop(Playable playable);
		void OnPlayableCreate(Playable playable);
		void OnPlayableDestroy(Playable playable);
		void OnBehaviourPlay(Playable playable, FrameData info);
		void OnBehaviourPause(Playable playable, FrameData info);
		void PrepareFrame(Playable playable, FrameData info);
		void ProcessFrame(Playable playable, FrameData info, object playerData);
	}

	[Serializable]
	public abstract class PlayableBehaviour : IPlayableBehaviour
	{
		public virtual void OnGraphStart(Playable playable) { }
		public virtual void OnGraphStop(Playable playable) { }
		public virtual void OnPlayableCreate(Playable playable) { }
		public virtual void OnPlayableDestroy(Playable playable) { }
		public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
		public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
		public virtual void PrepareFrame(Playable playable, FrameData info) { }
		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
	}

	public interface IPlayableAsset
	{
		double duration { get; }
		IEnumerable<PlayableBinding> outputs { get; }
		Playable CreatePlayable(PlayableGraph graph, GameObject owner);
	}

	public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
		/// <summary>
		/// Returns 0 here, while Unity's PlayableAsset defaults to PlayableBinding.DefaultDuration,
		/// which is infinite.
		/// </summary>
		public virtual double duration { get { return 0; } }
		public virtual IEnumerable<PlayableBinding> outputs { get { yield break; } }
	}

	public struct PlayableBinding
	{
		public string streamName { get; set; }
		public Object sourceObject { get; set; }
		public Type outputTargetType { get; internal set; }
	}
}
