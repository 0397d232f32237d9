// Stand-in for UnityEngine.Timeline: TimelineAsset, TrackAsset, TimelineClip, ClipCaps,
// ITimelineClipAsset, IPropertyPreview, IPropertyCollector and the track attributes. No .playable
// files exist, so timelines are built in code: TimelineAsset.CreateTrack<T>, TrackAsset.CreateClip<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[Flags]
	public enum ClipCaps { None = 0, Blending = 16 }

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	public interface IPropertyCollector
	{
		void AddFromName<T>(GameObject obj, string name) where T : Component;
		void AddFromComponent(GameObject obj, Component component);
	}

	public interface IPropertyPreview
	{
		void GatherProperties(PlayableDirector director, IPropertyCollector driver);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public TrackColorAttribute(float r, float g, float b) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		/// <summary>
		/// The clip type is dropped, while Unity's attribute keeps it as inspectedType.
		/// </summary>
		public TrackClipTypeAttribute(Type clipClass) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackBindingTypeAttribute : Attribute
	{
		public readonly Type type;
		public TrackBindingTypeAttribute(Type type) { this.type = type; }
	}

	[Serializable]
	public class TimelineClip
	{
		public double start, duration = 1, easeInDuration, easeOutDuration;
		public string displayName;
		public Object asset;
		public double end { get { return start + duration; } }
	}

	public abstract class TrackAsset : PlayableAsset, IPropertyPreview
	{
		readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

		public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
		{
			var asset = ScriptableObject.CreateInstance<T>();
			var clip = new TimelineClip { asset = asset, displayName = typeof(T).Name, start = duration };
			m_Clips.Add(clip);
			return clip;
		}

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			return Playable.Create(graph, inputCount);
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return new Playable(); }

		public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }

		public override double duration { get { return m_Clips.Count == 0 ? 0 : m_Clips.Max(c => c.end); } }

		public override IEnumerable<PlayableBinding> outputs
		{
			get
			{
				var attr = GetType().GetCustomAttribute<TrackBindingTypeAttribute>(true);
				yield return new PlayableBinding { streamName = name, sourceObject = this, outputTargetType = attr != null ? attr.type : null };
			}
		}
	}

	public class TimelineAsset : PlayableAsset
	{
		readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

		public T CreateTrack<T>(string name) where T : TrackAsset
		{
			var t = ScriptableObject.CreateInstance<T>();
			t.name = name ?? typeof(T).Name;
			m_Tracks.Add(t);
			return t;
		}

		public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks; }

		public override double duration { get { return m_Tracks.Count == 0 ? 0 : m_Tracks.Max(t => t.duration); } }
		public override IEnumerable<PlayableBinding> outputs { get { return m_Tracks.SelectMany(t => t.outputs); } }
		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) { return new Playable(); }
	}
}
