/*
 * Runs the color bomb. A two-cell match records the partner's type and, for a chip, its counter;
 * it removes special partners, touches their cell with the same args and then activates.
 * Activation with another color bomb explodes the whole board. Otherwise it takes every live chip
 * of its counter, turns each into the partner special or gives it a color touch, waits 2.6 s,
 * explodes 7x7 at its own cell and then activates any specials it created.
 */
using System.Collections;
using System.Collections.Generic;
using RandomExtensions;
using UnityEngine;

public class BoardColor : BoardObject
{
	private BoardObjectType PairType;
	private bool HasCover;

	[SerializeField]
	private ColorMatrix[] colorMatrices;

	/// <summary>
	/// Indexed by Counter, so Counter must be 0 to 5.
	/// </summary>
	private float[] HUE = new float[] { 0, -0.4f, 0.8f, 0.7f, -1f, 0.2f };

	public override void Reset(int counter)
	{
		// A counter of -1 asks the picker for a random chip counter.
		if (counter == -1)
		{
			counter = Board.Picker.GetRandomChipCounter();
		}
		base.Reset(counter);
		HasCover = false;
		PairType = BoardObjectType.Chip;
		Animator.Play("Idle");
		Sorter.Layer = BoardSorter.BoardLayer.Solid;
		App.Audio.Play(Sound.colorbomb_spawn, 0.1f);
	}
	public override void Touch(TouchArgs args)
	{
		if (State == BoardObjectState.Die)
			return;
		HasCover = args.cover;
		// Only two-cell matches activate the bomb from Touch; any other touch does nothing here.
		if (args.type == TouchType.Match && args.match.Count == 2)
		{
			var source = args.match[0] != Cell ? args.match[0] : args.match[1];
			if (source.Solid)
			{
				PairType = source.Solid.Type;
				if (source.Solid.Type == BoardObjectType.Chip)
					Counter = source.Solid.Counter;
				if (source.Solid.Type == BoardObjectType.Bomb ||
					source.Solid.Type == BoardObjectType.Missile ||
					source.Solid.Type == BoardObjectType.Rocket ||
					source.Solid.Type == BoardObjectType.Color)
                {
					source.Solid.Remove(true);
					source.Touch(args);
				}
				Board.DoSplashTouch(args.match, TouchType.SplashChipMatch);
			}
			Activate();
		}
	}

	public override void Activate()
	{
		if (State == BoardObjectState.Die)
			return;
		State = BoardObjectState.Die;
		// The cover flag from the touch is ORed with the cell's own cover, so either one spreads
		// covers.
		HasCover |= Cell.HasCover;
		StartCoroutine(DoActivate());
		Board.OnBoardObjectActivate(this);
		Trigger(true, true, -1);
	}

	IEnumerator DoActivate()
	{
		App.Audio.PlayShot(Sound.colorbomb_activate, 0.1f, 1);
		if (PairType == BoardObjectType.Color)
		{
			Animator.Play("Spin", 0, 0.65f);
			Board.DoExplode(TouchType.ExplodeAll, Cell, true);
			Cell = null;
		}
		else
		{
			var touches = new List<BoardObject>();

			Animator.Play("Spin");
			HashSet<Cell> removes = new HashSet<Cell>();

			// Tints every color matrix with the hue of the chip counter the bomb now targets.
			foreach (var cm in colorMatrices)
            {
				cm.Hue = HUE[Counter];
            }


			#region 

			var chips = GetChips(Counter);
			for (int i = 0; i < chips.Count; ++i)
			{
				var chip = chips[i];
				switch (PairType)
				{
					case BoardObjectType.Rocket:
					case BoardObjectType.Missile:
					case BoardObjectType.Bomb:
						var cell = chip.Cell;
						// Chips on IsBreakTouch cells get a color touch instead of being replaced
						// by the special.
						if (cell.IsBreakTouch)
						{
							cell.Touch(TouchType.Color, Cell, null, null, HasCover);
						}
						else
						{
							if (!cell.HasCover && HasCover)
								Board.CreateObject(BoardObjectType.Cover, cell, 0);
							// Missiles get a counter from Board.Random.Range(0, 2); other specials
							// get 0.
							var counter = PairType == BoardObjectType.Missile ? Board.Random.Range(0, 2) : 0;
							chip.Remove();
							var o = Board.CreateObject(PairType, cell, counter);
							touches.Add(o);
						}
						break;

					default:
						touches.Add(chip);
						chip.Cell.Touch(TouchType.Color, Cell, null, removes, HasCover);
						break;
				}
			}

			#endregion
			// 2.6 s is also BoardChip's base pull time for color deaths.
			yield return new WaitForSeconds(2.6f);
			Board.DoExplode(TouchType.Explode7x7, Cell, false);
			Cell = null;
			// For chip partners the list holds chips that have already been touched, so only
			// created specials get activated.
			if (PairType != BoardObjectType.Chip)
				Board.DoActivate(touches);
		}
		Remove();
	}

	/// <summary>
	/// Collects chips of the given counter that are in the active area, on a cell that isn't
	/// IsBreakMatch and not already dying.
	/// </summary>
	private List<BoardChip> GetChips(int counter)
	{
		var result = new List<BoardChip>();
		foreach (var cell in Board.Cells)
		{
			if (cell.InActiveArea)
			{
				if (cell.HasType(BoardObjectType.Chip) && !cell.IsBreakMatch)
				{
					if (cell.Solid.Counter == counter && cell.Solid.State != BoardObjectState.Die)
					{
						result.Add(cell.Solid.GetComponent<BoardChip>());
					}
				}
			}
		}
		return result;
	}
}
