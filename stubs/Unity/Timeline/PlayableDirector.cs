// Stand-in for UnityEngine.Playables.PlayableDirector and DirectorWrapMode. Play builds the graph
// of a TimelineAsset (a mixer per track from CreateTrackMixer, the clips' playables as its inputs);
// each frame time advances by Time.deltaTime and every track's mixer gets ProcessFrame with its
// bound object and clip weights 1 inside a clip, 0 outside. At the duration it stops (time back
// to 0, stopped raised); with no timeline asset that is the frame after the next.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
	public enum DirectorWrapMode { Hold, Loop, None }

	public class PlayableDirector : Behaviour, IExposedPropertyTable
	{
		class Track { public TrackAsset Asset; public PlayableNode Mixer; public List<TimelineClip> Clips; }

		public PlayableAsset playableAsset;
		public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;
		public double time;
		public event Action<PlayableDirector> played, paused, stopped;

		PlayState m_State = PlayState.Paused;
		bool m_Started;
		PlayableGraph m_Graph;
		List<Track> m_Tracks;
		Dictionary<Object, Object> m_Bindings;
		Dictionary<string, Object> m_References;
		ulong m_Frame;

		public PlayState state { get { return m_State; } }
		public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }
		public PlayableGraph playableGraph { get { return m_Graph; } }

		Dictionary<Object, Object> Bindings { get { return m_Bindings ?? (m_Bindings = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance)); } }
		Dictionary<string, Object> References { get { return m_References ?? (m_References = new Dictionary<string, Object>()); } }

		public void SetGenericBinding(Object key, Object value) { if (!ReferenceEquals(key, null)) Bindings[key] = value; }
		public Object GetGenericBinding(Object key) { Object v; return !ReferenceEquals(key, null) && Bindings.TryGetValue(key, out v) ? v : null; }
		public void SetReferenceValue(string id, Object value) { References[id] = value; }
		public void ClearReferenceValue(string id) { References.Remove(id); }
		public Object GetReferenceValue(string id, out bool idValid) { Object v; idValid = References.TryGetValue(id, out v); return v; }

		public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }

		public void Play()
		{
			FrameHook.Add(this, Tick);
			if (m_State == PlayState.Playing) return;
			if (!m_Graph.IsValid()) Build();
			m_State = PlayState.Playing;
			if (played != null) played(this);
		}

		public void Resume() { if (m_State != PlayState.Playing) Play(); }

		public void Pause()
		{
			if (m_State != PlayState.Playing) return;
			m_State = PlayState.Paused;
			if (paused != null) paused(this);
		}

		public void Stop()
		{
			bool had = m_Graph.IsValid() || m_State == PlayState.Playing;
			if (m_Graph.IsValid())
			{
				var info = Frame(0f);
				foreach (var t in m_Tracks)
				{
					for (int i = 0; i < t.Mixer.Inputs.Count; i++) Pause(t.Mixer.Inputs[i], info);
					Pause(t.Mixer, info);
					if (t.Mixer.Behaviour != null) t.Mixer.Behaviour.OnGraphStop(new Playable(t.Mixer));
				}
				m_Graph.Destroy();
				m_Graph = new PlayableGraph();
				m_Tracks = null;
			}
			m_State = PlayState.Paused;
			m_Started = false;
			time = 0;
			if (had && stopped != null) stopped(this);
		}

		/// <summary>Evaluates the graph once at the current time (building it if needed).</summary>
		public void Evaluate()
		{
			if (!m_Graph.IsValid()) Build();
			Process(0f);
		}

		void Build()
		{
			m_Graph = PlayableGraph.Create(this);
			m_Tracks = new List<Track>();
			var timeline = playableAsset as TimelineAsset;
			if (timeline == null) return;
			foreach (var track in timeline.GetOutputTracks())
			{
				var clips = new List<TimelineClip>(track.GetClips());
				var mixer = track.CreateTrackMixer(m_Graph, gameObject, clips.Count).Node ?? m_Graph.NewNode(null, clips.Count);
				mixer.Duration = duration;
				for (int i = 0; i < clips.Count; i++)
				{
					var asset = clips[i].asset as PlayableAsset;
					var p = asset != null ? asset.CreatePlayable(m_Graph, gameObject).Node : null;
					if (p != null) p.Duration = clips[i].duration;
					while (mixer.Inputs.Count <= i) { mixer.Inputs.Add(null); mixer.Weights.Add(0f); }
					mixer.Inputs[i] = p;
				}
				m_Graph.D.Roots.Add(mixer);
				m_Tracks.Add(new Track { Asset = track, Mixer = mixer, Clips = clips });
				if (mixer.Behaviour != null) mixer.Behaviour.OnGraphStart(new Playable(mixer));
			}
		}

		void Tick()
		{
			if (m_State != PlayState.Playing || !isActiveAndEnabled) return;
			if (m_Started && time >= duration)
			{
				if (extrapolationMode == DirectorWrapMode.Loop && duration > 0) time %= duration;
				else if (extrapolationMode == DirectorWrapMode.None) { Stop(); return; }
				else { Process(0f); return; }
			}
			m_Started = true;
			time += Time.deltaTime;
			Process(Time.deltaTime);
		}

		FrameData Frame(float dt)
		{
			return new FrameData { frameId = ++m_Frame, deltaTime = dt, weight = 1f, effectiveWeight = 1f, effectiveSpeed = 1f, evaluationType = dt > 0f ? FrameEvaluationType.Playback : FrameEvaluationType.Evaluate };
		}

		void Process(float dt)
		{
			if (m_Tracks == null) return;
			var info = Frame(dt);
			foreach (var t in m_Tracks.ToArray())
			{
				if (t.Asset.muted) continue;
				object binding = GetGenericBinding(t.Asset);
				t.Mixer.Time = time;
				Play(t.Mixer, info);
				for (int i = 0; i < t.Clips.Count && i < t.Mixer.Inputs.Count; i++)
				{
					var c = t.Clips[i];
					bool inside = time >= c.start && time < c.end;
					t.Mixer.Weights[i] = inside ? 1f : 0f;
					var n = t.Mixer.Inputs[i];
					if (n == null) continue;
					n.Time = time - c.start;
					if (inside) Play(n, info); else Pause(n, info);
				}
				if (t.Mixer.Behaviour != null) t.Mixer.Behaviour.PrepareFrame(new Playable(t.Mixer), info);
				foreach (var n in t.Mixer.Inputs)
					if (n != null && n.Active && n.Behaviour != null) { n.Behaviour.PrepareFrame(new Playable(n), info); n.Behaviour.ProcessFrame(new Playable(n), info, binding); }
				if (t.Mixer.Behaviour != null) t.Mixer.Behaviour.ProcessFrame(new Playable(t.Mixer), info, binding);
				if (m_Tracks == null) return;
			}
		}

		static void Play(PlayableNode n, FrameData info)
		{
			if (n.Active) return;
			n.Active = true;
			if (n.Behaviour != null) n.Behaviour.OnBehaviourPlay(new Playable(n), info);
		}

		static void Pause(PlayableNode n, FrameData info)
		{
			if (n == null || !n.Active) return;
			n.Active = false;
			if (n.Behaviour != null) n.Behaviour.OnBehaviourPause(new Playable(n), info);
		}
	}
}
