/*
 * Explodes a bomb when it is touched or activated; a two-cell bomb-with-bomb match removes the
 * other bomb, moves this one onto the touch source and raises the blast from 5x5 to 7x7. Activate
 * runs only once and then asks the board to explode around the current cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardBomb : BoardObject
{
	[Header("VFX")]
	public ParticleSystem FuseFX;
	public ParticleSystem ExplodeFX;
	
	TouchType explodeType;

	public override void Reset(int counter)
	{
		base.Reset(counter);
		Animator.Play("Idle");
		// Each Reset goes back to the small blast, so a reused bomb keeps no earlier 7x7 upgrade.
		explodeType = TouchType.Explode5x5;
	}
	public override void Touch(TouchArgs args)
	{
		if (Cell.IsBreakFall)
			return;
		if (args.type == TouchType.Match)
        {
			if (args.match.Count == 2 && args.match.IsPair(BoardObjectType.Bomb, BoardObjectType.Bomb))
			{
				var source = args.match[0] != Cell ? args.match[0] : args.match[1];
				explodeType = TouchType.Explode7x7;
				source.Solid.Remove(true);
				Cell = args.source;
				transform.localPosition = Cell.Position;
			}
		}
		Activate();
	}

	public override void Activate()
	{
		if (State == BoardObjectState.Die)
			return;
		// Setting Die first makes later Activate calls return early, so the explosion starts only
		// once.
		State = BoardObjectState.Die;
		StartCoroutine(DoExplode());
		Board.OnBoardObjectActivate(this);
		Trigger(true, true, -1);
	}

	public override void Neighbors()
	{
		var emission = FuseFX.emission;
		// The fuse emits only while the bomb sits on a cell that isn't IsBreakTouch.
		emission.enabled = Cell && !Cell.IsBreakTouch;
	}

	IEnumerator DoExplode()
	{
		if (explodeType == TouchType.Explode7x7)
			App.Audio.PlayShot(Sound.bomb_activate_big, 0.1f);
		else
			App.Audio.PlayShot(Sound.bomb_activate, 0.1f);
		Board.DoExplode(explodeType, Cell, false);
		Cell = null;
		yield break;
	}
}
