// Stand-in helper (no Unity counterpart): runs SDK stand-in callbacks on a later frame of the
// engine loop, as the real SDKs answer asynchronously.
using System;

namespace UnityEngine.StandIn
{
	internal static class SdkLater
	{
		/// <summary>Runs the action at the start of the next frame; an exception is logged as Unity does.</summary>
		public static void Next(Action action)
		{
			Action h = null;
			h = () =>
			{
				Engine.FrameStarted -= h;
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			};
			Engine.FrameStarted += h;
		}

		/// <summary>Runs the actions one a frame, starting next frame.</summary>
		public static void Chain(params Action[] actions)
		{
			if (actions.Length == 0) return;
			Next(() =>
			{
				try { actions[0](); }
				finally { Chain(actions[1..]); }
			});
		}
	}
}
