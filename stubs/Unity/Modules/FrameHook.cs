// Stand-in helper (no Unity counterpart): ticks module components (animators, particles, audio,
// directors, Spine, nav agents) once a frame from UnityEngine.StandIn.Engine.FrameStarted.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	internal static class FrameHook
	{
		static readonly List<KeyValuePair<Object, Action>> s_List = new List<KeyValuePair<Object, Action>>();
		static readonly HashSet<object> s_Known = new HashSet<object>(ReferenceEqualityComparer.Instance);

		/// <summary>Calls tick each frame while o lives; a second call for the same object does nothing.</summary>
		public static void Add(Object o, Action tick)
		{
			// Engine.Reset may drop handlers, so subscribe again each time (idempotent).
			Engine.FrameStarted -= Run;
			Engine.FrameStarted += Run;
			if (s_Known.Add(o)) s_List.Add(new KeyValuePair<Object, Action>(o, tick));
		}

		static void Run()
		{
			for (int i = 0; i < s_List.Count; i++)
			{
				var e = s_List[i];
				if (e.Key == null) { s_Known.Remove(e.Key); s_List.RemoveAt(i--); continue; }
				try { e.Value(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}
	}
}
