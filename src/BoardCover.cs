/*
 * Keeps a cover placed while the board loads without animation; a cover added later plays its
 * spread animation and sound and triggers.
 */
using UnityEngine;

public class BoardCover : BoardObject
{
	public override void Reset(int counter)
	{
		base.Reset(counter);
		Animator.enabled = false;
	}

	public override void Added()
	{
		base.Added();
		if (!Board.IsLoading)
        {
			Animator.enabled = true;
			Animator.Play("Cover", 0, 0);
			App.Audio.Play(Sound.water_spread, 0.05f);
			Trigger(true, true, -1);
		}
	}
}
