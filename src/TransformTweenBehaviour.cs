using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Clip data of TransformTweenClip: the bound Transform goes from startLocation to endLocation over
/// the clip (a missing start means from where it was when the clip began).
/// </summary>
[Serializable]
public class TransformTweenBehaviour : PlayableBehaviour
{
	[NonSerialized] public Transform startLocation;
	[NonSerialized] public Transform endLocation;
	public bool tweenPosition = true;
	public bool tweenRotation = true;
}
