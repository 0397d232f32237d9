/*
 * Box obstacle: touches have no extra effect, and on death it triggers its target count, then
 * waits until every direct child particle system has stopped before removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardObstacleBox : BoardObstacle
{
    protected override void OnTouch()
    {
    }

    protected override IEnumerator OnDie()
    {
        Trigger(true);
        for (var i = 0; i < transform.childCount; i++)
        {
            var ps = transform.GetChild(i).GetComponent<ParticleSystem>();
            if (ps)
                yield return new WaitWhile(ps.IsAlive);
        }
    }
}
