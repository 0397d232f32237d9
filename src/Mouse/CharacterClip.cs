/*
 * A Timeline clip asset for a character track. It builds its behaviour from the template and
 * resolves the start and end exposed references to scene transforms through the graph's resolver.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Mouse
{
    [Serializable]
    public class CharacterClip : PlayableAsset, ITimelineClipAsset {
        public ExposedReference<Transform> StartLocation;
        public ExposedReference<Transform> EndLocation;
        public CharacterBehaviour Template = new CharacterBehaviour ();
        /// <summary>
        /// Holds the graph that most recently created a playable from this clip.
        /// </summary>
        public PlayableGraph Graph;
        public ClipCaps clipCaps {
            get { return ClipCaps.Blending; }
        }
        public override Playable CreatePlayable (PlayableGraph graph, GameObject owner) {
            Graph = graph;
            var playable = ScriptPlayable<CharacterBehaviour>.Create (graph, Template);
            CharacterBehaviour clone = playable.GetBehaviour ();
            // The resolved transforms are set on the behaviour instance the graph owns, not on
            // Template.
            clone.StartLocation = StartLocation.Resolve (graph.GetResolver());
            clone.EndLocation = EndLocation.Resolve (graph.GetResolver());
            return playable;
        }
    }
}
