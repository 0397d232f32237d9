/*
 * Shield obstacle that ignores touches; on death it plays a sound, calls Trigger, then waits until
 * each child particle system stops.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

public class BoardObstacleShield : BoardObstacle {

	protected override void OnTouch ()
	{
	}

	[UsedImplicitly] protected override IEnumerator OnDie()
	{
		App.Audio.PlayShot(Sound.obstacle_cream_destroy);

		Trigger(true, true);

		for (int i = 0; i < this.transform.childCount; i++)
		{
			var particle = this.transform.GetChild(i).GetComponent<ParticleSystem>();
			if (particle)
				yield return new WaitWhile(particle.IsAlive);
		}
	}
}
