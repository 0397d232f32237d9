/*
 * Timeline clip that holds scene particle systems as exposed references, since an asset cannot
 * serialize scene objects directly. CreatePlayable clones the template, then resolves each
 * reference through the graph's resolver into the clone's ParticleSystems array, in the same
 * order.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class MapObjectStatebleClip : PlayableAsset, ITimelineClipAsset {

	[SerializeField]
	public ParticleSystemsExposed[] ParticleSystems;

	public MapObjectStatebleBehaviour template = new MapObjectStatebleBehaviour();

	public ClipCaps clipCaps {
		get {
			// No clip caps, so these clips neither blend nor ease.
			return ClipCaps.None;
		}
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
		var playable = ScriptPlayable<MapObjectStatebleBehaviour>.Create(graph, template);

		MapObjectStatebleBehaviour clone = playable.GetBehaviour();

		if(clone != null) {
			// The array has the same length as ParticleSystems. An unresolved reference leaves a
			// null entry, which the mixer skips.
			clone.ParticleSystems = new ParticleSystem[ParticleSystems.Length];

			for(int i = 0; i < ParticleSystems.Length; i++) {
				ParticleSystemsExposed exposed = ParticleSystems[i];
				ParticleSystem target = exposed.ParticleSystem.Resolve(graph.GetResolver());

				clone.ParticleSystems[i] = target;
			}
		}

		return playable;
	}

	[Serializable]
	public class ParticleSystemsExposed {		
		[SerializeField]
		public ExposedReference<ParticleSystem> ParticleSystem;
	}
}
