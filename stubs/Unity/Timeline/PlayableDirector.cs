// Stand-in for UnityEngine.Playables.PlayableDirector. Play builds the graph of a TimelineAsset (a
// mixer per track from CreateTrackMixer, the clips' playables as its inputs); each frame time
// advances by Time.deltaTime and every track's mixer gets ProcessFrame with its bound object and
// clip weights 1 inside a clip, 0 outside. Past the duration it stops (time back to 0, stopped
// raised); with no timeline asset that is the second frame after Play.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour, IExposedPropertyTable
	{
		class Track { public TrackAsset Asset; public PlayableNode Mixer; public List<TimelineClip> Clips; }

		public PlayableAsset playableAsset;
		public double time;
		public event Action<PlayableDirector> played, stopped;

		PlayState m_State = PlayState.Paused;
		bool m_Started;
		PlayableGraph m_Graph;
		List<Track> m_Tracks;
		Dictionary<Object, Object> m_Bindings;
		Dictionary<string, Object> m_References;

		public PlayState state { get { return m_State; } }
		public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }

		Dictionary<Object, Object> Bindings { get { return m_Bindings ?? (m_Bindings = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance)); } }
		Dictionary<string, Object> References { get { return m_References ?? (m_References = new Dictionary<string, Object>()); } }

		public void SetGenericBinding(Object key, Object value) { if (!ReferenceEquals(key, null)) Bindings[key] = value; }
		public Object GetGenericBinding(Object key) { Object v; return !ReferenceEquals(key, null) && Bindings.TryGetValue(key, out v) ? v : null; }
		/// <summary>What ExposedReference.Resolve gives for exposedName id.</summary>
		public void SetReferenceValue(string id, Object value) { References[id] = value; }
		public Object GetReferenceValue(string id, out bool idValid) { Object v; idValid = References.TryGetValue(id, out v); return v; }

		public void Play()
		{
			FrameHook.Add(this, Tick);
			if (m_State == PlayState.Playing) return;
			if (!m_Graph.IsValid()) Build();
			m_State = PlayState.Playing;
			if (played != null) played(this);
		}

		/// <summary>
		/// Only the state changes and no paused event exists, while Unity's PlayableDirector raises
		/// a paused event.
		/// </summary>
		public void Pause() { m_State = PlayState.Paused; }

		public void Stop()
		{
			bool had = m_Graph.IsValid();
			if (had)
			{
				foreach (var t in m_Tracks)
				{
					foreach (var n in t.Mixer.Inputs) Pause(n);
					Pause(t.Mixer);
					// Only track mixers get OnGraphStop here, and no behaviour ever gets
					// OnPlayableDestroy, while Unity sends both to every behaviour in the graph
					// when it is destroyed.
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
				m_Tracks.Add(new Track { Asset = track, Mixer = mixer, Clips = clips });
				// Clip playables get no OnGraphStart here, while Unity calls it on every behaviour
				// in the graph.
				if (mixer.Behaviour != null) mixer.Behaviour.OnGraphStart(new Playable(mixer));
			}
		}

		void Tick()
		{
			if (m_State != PlayState.Playing || !isActiveAndEnabled) return;
			if (m_Started && time >= duration) { Stop(); return; }
			m_Started = true;
			time += Time.deltaTime;
			if (m_Tracks == null) return;
			var info = new FrameData { deltaTime = Time.deltaTime, weight = 1f };
			foreach (var t in m_Tracks.ToArray())
			{
				object binding = GetGenericBinding(t.Asset);
				t.Mixer.Time = time;
				Play(t.Mixer, info);
				for (int i = 0; i < t.Clips.Count && i < t.Mixer.Inputs.Count; i++)
				{
					var c = t.Clips[i];
					bool inside = time >= c.start && time < c.end;
					// Weights are only 0 or 1, so a clip's easeInDuration and easeOutDuration
					// change nothing, while Unity's timeline ramps weights over them.
					t.Mixer.Weights[i] = inside ? 1f : 0f;
					var n = t.Mixer.Inputs[i];
					if (n == null) continue;
					n.Time = time - c.start;
					if (inside) Play(n, info); else Pause(n);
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

		static void Pause(PlayableNode n)
		{
			if (n == null || !n.Active) return;
			n.Active = false;
			if (n.Behaviour != null) n.Behaviour.OnBehaviourPause(new Playable(n), new FrameData());
		}
	}
}
