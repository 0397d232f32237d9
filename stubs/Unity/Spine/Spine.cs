// Stand-in for the Spine runtime (namespace Spine): Skeleton, Animation, AnimationState and
// TrackEntry. Nothing is posed or drawn; every animation lasts 1 s, track time advances when the
// owning component ticks, and Complete fires each time a track entry reaches its animation's end.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration) { Name = name; Duration = duration; }
		public string Name { get; private set; }
		public float Duration { get; set; }
	}

	public class Skeleton
	{
		public float R = 1f, G = 1f, B = 1f, A = 1f;
		public string Skin { get; private set; }
		public void SetSkin(string skinName) { Skin = skinName; }
		public void SetToSetupPose() { }
		public void SetBonesToSetupPose() { }
		public void SetSlotsToSetupPose() { }
	}

	public class TrackEntry
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public event TrackEntryDelegate Start, End, Complete;

		public int TrackIndex { get; internal set; }
		public Animation Animation { get; internal set; }
		public bool Loop;
		public float TrackTime, AnimationLast, TimeScale = 1f, Delay, AnimationStart;
		float m_End = -1f;
		public float AnimationEnd { get { return m_End >= 0f ? m_End : Animation.Duration; } set { m_End = value; } }
		public bool IsComplete { get { return TrackTime >= AnimationEnd - AnimationStart; } }
		public float AnimationTime { get { float len = AnimationEnd - AnimationStart; return Loop && len > 0f ? AnimationStart + TrackTime % len : System.Math.Min(AnimationStart + TrackTime, AnimationEnd); } }

		internal void RaiseStart() { if (Start != null) Start(this); }
		internal void RaiseEnd() { if (End != null) End(this); }

		/// <summary>Advances the track time; returns true when it crossed an animation end.</summary>
		internal bool Advance(float delta)
		{
			float len = AnimationEnd - AnimationStart;
			float before = TrackTime;
			TrackTime += delta * TimeScale;
			AnimationLast = AnimationTime;
			if (len <= 0f) return before == 0f && TrackTime > 0f;
			bool crossed = (int)(TrackTime / len) > (int)(before / len) && (Loop || before < len);
			if (crossed && Complete != null) Complete(this);
			return crossed;
		}
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public event TrackEntryDelegate Start, End, Complete;
		public float TimeScale = 1f;
		readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();
		readonly Dictionary<int, Queue<TrackEntry>> m_Queued = new Dictionary<int, Queue<TrackEntry>>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, new Animation(animationName, 1f), loop);
		}

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			ClearTrack(trackIndex);
			var e = new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop };
			m_Tracks[trackIndex] = e;
			e.RaiseStart();
			if (Start != null) Start(e);
			return e;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			var e = new TrackEntry { TrackIndex = trackIndex, Animation = new Animation(animationName, 1f), Loop = loop, Delay = delay };
			if (!m_Tracks.ContainsKey(trackIndex)) { m_Tracks[trackIndex] = e; e.RaiseStart(); if (Start != null) Start(e); return e; }
			Queue<TrackEntry> q;
			if (!m_Queued.TryGetValue(trackIndex, out q)) m_Queued[trackIndex] = q = new Queue<TrackEntry>();
			q.Enqueue(e);
			return e;
		}

		public TrackEntry GetCurrent(int trackIndex) { TrackEntry e; return m_Tracks.TryGetValue(trackIndex, out e) ? e : null; }

		public void ClearTrack(int trackIndex)
		{
			TrackEntry e;
			if (m_Tracks.TryGetValue(trackIndex, out e)) { m_Tracks.Remove(trackIndex); e.RaiseEnd(); if (End != null) End(e); }
			m_Queued.Remove(trackIndex);
		}

		public void ClearTracks() { foreach (var i in new List<int>(m_Tracks.Keys)) ClearTrack(i); }

		/// <summary>Advances every track; a queued entry follows a finished one.</summary>
		public void Update(float delta)
		{
			foreach (var i in new List<int>(m_Tracks.Keys))
			{
				TrackEntry e;
				if (!m_Tracks.TryGetValue(i, out e)) continue;
				if (e.Advance(delta * TimeScale) && Complete != null) Complete(e);
				Queue<TrackEntry> q;
				if (m_Tracks.TryGetValue(i, out e) && e.IsComplete && !e.Loop && m_Queued.TryGetValue(i, out q) && q.Count > 0)
				{
					var next = q.Dequeue();
					m_Tracks[i] = next;
					e.RaiseEnd(); if (End != null) End(e);
					next.RaiseStart(); if (Start != null) Start(next);
				}
			}
		}
	}
}
