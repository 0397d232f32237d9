/*
 * Apple obstacle covering a 2x2 block: its own cell plus the top, right and top-right neighbours.
 * The sprite is picked by Counter + 1, so counter -1 uses index 0. Every touch reports a target
 * delta and moves the fly-to point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Modules.Board.Scripts
{
	public class BoardObstacleApples : BoardObstacle
	{
		[SerializeField] private SpriteRenderer sprite;
		[SerializeField] private List<Sprite> sprites;

		private Cell[] bounds = new Cell[4];

		public override void Reset(int counter)
		{
			base.Reset(counter);
			sprite.sprite = sprites[Counter + 1];
		}

		public override void OnCellChange(Cell prev, Cell curr)
		{
			// Index 0 is skipped because the base Cell setter already adds and removes the object
			// from its own cell.
			for (var i = 1; i < bounds.Length; i++)
			{
				if (bounds[i] != null)
				{
					bounds[i].Remove(this);
					bounds[i] = null;
				}
			}
			if (Cell != null)
			{
				bounds[0] = Cell;
				bounds[1] = Cell.Top;
				bounds[2] = Cell.Right;
				bounds[3] = Cell.Top.Right;
				for (var i = 1; i < bounds.Length; i++)
				{
					bounds[i].Add(this);
				}
			}
		}

		protected override void OnTouch()
		{
			// Counter has already been decremented here, so a touch taking it from 2 to 1 looks up
			// Target_3.
			var target = transform.Find(("Target_" + (Counter + 1 + 1)));
			if (target)
			{
				FlyPosition = target.localPosition;
			}
			else
			{
				FlyPosition = Vector2.zero;
			}
			// Every touch reports a delta, but only the touch that takes the counter below zero
			// closes triggering.
			Trigger(Counter < 0);
			sprite.sprite = sprites[Counter + 1];
			sprite.transform.DOKill();
			sprite.transform.localScale = Vector3.one;
			sprite.transform.DOPunchScale(0.02f * Vector3.one, 0.3f);
		}

		protected override IEnumerator OnDie()
		{
			sprite.sprite = null;
			yield return new WaitForSeconds(0.5f);
		}
	}
}
