/*
 * Chain obstacle that plays a break sound when touched while a solid object shares its cell. On
 * death it waits for its direct child particle systems to finish; it does not trigger in OnDie, so
 * counting happens in Remove.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BoardObstacleChain : BoardObstacle
{
    protected override void OnTouch()
    {
        if (Cell != null && Cell.Solid != null)
            App.Audio.PlayShot(Sound.obstacle_chain_destroy, 0.1f);
    }

    protected override IEnumerator OnDie() {
        for (var i = 0; i < transform.childCount; i++) {
            var ps = transform.GetChild(i).GetComponent<ParticleSystem>();
            if (ps)
                yield return new WaitWhile(ps.IsAlive);
        }
    }
}
