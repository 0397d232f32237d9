// Stand-in for the help desk SDK (customer support): the help screen shows on the next frame (it
// logs so, with the replies it shows, which are then read) and reports shown on the frame after. No
// support reply ever arrives by itself: a test's own call (AddReply) adds an unread one.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace HelpDesk
{
	public static class HelpCenter
	{
		static readonly List<string> s_Unread = new List<string>();

		public static int UnreadReplies { get { return s_Unread.Count; } }

		/// <summary>For tests only: support answers with this reply, unread until the help screen shows.</summary>
		public static void AddReply(string text) { s_Unread.Add(text); }

		public static void ShowHelp(Action onShown)
		{
			SdkLater.Chain(() =>
			{
				Debug.Log("[HelpDesk] help screen shown, replies: " + string.Join(" | ", s_Unread));
				s_Unread.Clear();
			}, onShown);
		}
	}
}
