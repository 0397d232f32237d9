/*
 * Timeline clip asset for transform tweens. Its playable is built from the serialized template
 * behaviour, and start and end transforms are resolved through the graph's resolver.
 */
using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine;
using DG.Tweening;


[Serializable]
public class TransformTweenClip :PlayableAsset , ITimelineClipAsset
{
    public ExposedReference<Transform> startLocation;
    public ExposedReference<Transform> endLocation;
    public TransformTweenBehaviour template = new TransformTweenBehaviour();

    /// <summary>
    /// Blending lets overlapping clips on the track crossfade.
    /// </summary>
    public ClipCaps clipCaps { get { return ClipCaps.Blending; } }


    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TransformTweenBehaviour>.Create(graph, template);
        
        var behaviour = playable.GetBehaviour();
        // The references are resolved per graph from the director's bindings.
        behaviour.startLocation = startLocation.Resolve(graph.GetResolver());
        behaviour.endLocation = endLocation.Resolve(graph.GetResolver());
        return playable;
    }
}
