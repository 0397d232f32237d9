/*
 * Empty per-clip behaviour: matte clips contribute only their blend weight.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class MatteBehaviour : PlayableBehaviour {

	public override void OnPlayableCreate(Playable playable) {
		
	}
}
