/*
 * Per-clip data: the from and to state indices, particle systems simulated after a delay, and a
 * flag set once the clip starts in play mode.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class MapObjectStatebleBehaviour : PlayableBehaviour {
	public ParticleSystem[] ParticleSystems;
	public float ParticleSystemDelay;
	public int FromStateIndex;
	public int ToStateIndex;

	public bool ClipStarted;

	public override void OnPlayableCreate(Playable playable) {
		
	}
}
