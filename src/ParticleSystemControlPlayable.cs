/*
 * Plain playable behaviour holding two serializable particle emission rates.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class ParticleSystemControlPlayable : PlayableBehaviour
{
    public float rateOverDistance;
    public float rateOverTime = 10;
}
