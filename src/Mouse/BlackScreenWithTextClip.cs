/*
 * Defines a Timeline clip whose behaviour carries a phrase key, easing settings and timing fields.
 * CreatePlayable builds the playable from the Template instance, and the clip reports that it
 * supports blending.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Mouse
{
	[Serializable]
	public class BlackScreenWithTextBehaviour : PlayableBehaviour
	{
		public string PhraseKey;
		public bool AutoEasing = true;
		public double EaseInDuration;
		public double EaseOutDuration;
		
		public double StartTime;
		public double EndTime;
		public double Duration;
	}

	[Serializable]
	public class BlackScreenWithTextClip : PlayableAsset, IPropertyPreview
	{
		public BlackScreenWithTextBehaviour Template = new BlackScreenWithTextBehaviour();

		public ClipCaps clipCaps
		{
			get { return ClipCaps.Blending; }
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<BlackScreenWithTextBehaviour>.Create(graph, Template);
		}
		
		/// <summary>
		/// No properties are registered for preview.
		/// </summary>
		public void GatherProperties (PlayableDirector director, IPropertyCollector driver)
		{ }
	}
}
