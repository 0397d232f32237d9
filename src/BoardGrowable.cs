/*
 * Lets tiles of one kind spread into adjacent cells after each move. All tiles of a subclass share
 * one ShareInfoGrowable. Its Sand holds the occupied cells, and its Neighbors maps each adjacent
 * cell to the tiles beside it; OnCellChange keeps both current and subscribes the tile to board
 * events. Only the leader tile reacts: a swipe or activation sets the shared state to Possible,
 * and once the board stops changing, Proc grows and sets Idle. Touching a tile kills it and sets
 * Canceled, which stops that turn's growth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BoardGrowable : BoardObject
{
	public bool isNewborn;
	public int numOfNewborns;
	public Transform sprite1;
	public Transform sprite2;
	public Transform sprite3;

	protected abstract bool IsCanPlaced(Cell cell);
	protected abstract ShareInfoGrowable Share { get; }

	public override void Reset(int counter)
	{
		base.Reset(counter);

		// The setter acts only when the value changes, so OnNewbornChange is called directly to
		// refresh the visuals either way.
		IsNewborn = false;
		OnNewbornChange();

		if (sprite1) sprite1.gameObject.SetActive(true);
		if (sprite2) sprite2.gameObject.SetActive(true);
		if (sprite3) sprite3.gameObject.SetActive(true);
	}
	public override void Added()
	{
		base.Added();
	}

	private void OnSwipeBegin()
	{
		try
		{
			this.OnTurn();
		}
		finally
		{
		}
	}
	private void OnActivate(Cell cell)
	{
		try
		{
			this.OnTurn();
		}
		finally
		{
		}
	}

	private void OnTurn()
	{
		try
		{
			if (!this.IsLeader)
				return;

			// A turn can start while the board is still changing; Proc then settles any pending
			// growth before the state is reset to Possible.
			if (base.Board.IsChanging)
				this.Proc();

			this.Share.State = ShareInfoGrowable.GrowState.Possible;
		}
		finally
		{
		}
	}
	private void OnBoardChanging()
	{
		try
		{
			if (!this.IsLeader)
				return;

			// The board has settled: grow once if the state is Possible, then stay Idle until the
			// next turn.
			if (!base.Board.IsChanging)
			{
				this.Proc();
				this.Share.State = ShareInfoGrowable.GrowState.Idle;
			}
		}
		finally
		{
		}
	}
	private void Proc()
	{
		try
		{
			switch (this.Share.State)
			{
				case ShareInfoGrowable.GrowState.Idle:
					break;

				case ShareInfoGrowable.GrowState.Possible:
					this.TryGrow(true);
					break;

				case ShareInfoGrowable.GrowState.Canceled:
					break;

				default:
					throw new Exception();
			}
		}
		finally
		{
		}
	}

	private void TryGrow(bool needInstantiate)
	{
		try
		{
			// Newborns from the previous growth mature first, and each one is counted with a +1
			// trigger.
			foreach (var cell in this.Share.Sand)
			{
				var tile = cell.First(x => x.Type == this.Type) as BoardGrowable;
				if (tile.IsNewborn)
					this.Trigger(false, true, +1);

				tile.IsNewborn = false;
			}

			if (!needInstantiate)
				return;
		}
		finally
		{
		}

		List<Cell> candidates;

		try
		{
			// A cell qualifies if it is free, has a floor and is accepted by the subclass. It must
			// also be beside at least one adult, one living tile with a cell, and one tile in the
			// active area. A neighbor list emptied by removals fails all three checks.
			candidates = this.Share.Neighbors.Keys
				.Except(this.Share.Sand)
				.Where(x => x.HasFloor)
				.Where(IsCanPlaced)
				.Where(IsStoredByAdult)
				.Where(IsStoredByAlive)
				.Where(IsStoredByActiveArea)
				.ToList();
		}
		finally
		{
		}

		if (candidates.Count <= 0) return;

		try
		{
			List<Cell> items = this.GetRandom(candidates, numOfNewborns == 0 ? 1 : numOfNewborns);

			foreach (var currCell in items)
			{
				if (this.IsBreakFall && currCell.Solid)
				{
					currCell.Solid.Trigger(true, false, -1);
					currCell.Solid.Remove(true);
				}

				var newObject = this.Board.CreateObject(this.Type, currCell, 0) as BoardGrowable;
				// With numOfNewborns above zero, new tiles start as newborns and are counted when
				// they mature; otherwise they are counted now.
				newObject.IsNewborn = this.numOfNewborns > 0;
				
				if (!newObject.IsNewborn)
					this.Trigger(false, true, +1);
			}
		}
		finally
		{
		}
	}
	/// <summary>
	/// Selection sampling in list order: each item is taken with chance num/count over what
	/// remains. For 2 of 5, the first is taken with chance 2/5, then the second with 1/4 if the
	/// first was taken, else 2/4.
	/// </summary>
	private List<T> GetRandom<T>(List<T> items, int num)
	{
		var result = new List<T>();
		int count = items.Count;

		if (count <= num)
		{
			result = items.ToList();
		}
		else
		{
			foreach (var item in items)
			{
				float fill = (float)num / (float)(count--);
				if (fill > UnityEngine.Random.value)
				{
					if (--num >= 0)
					{
						result.Add(item);
						if (num == 0)
							break;
					}
				}
			}
		}

		return result;
	}
	private bool IsStoredByAdult(Cell cell)
	{
		return this.Share.Neighbors[cell].Any(x => !x.IsNewborn);
	}
	private bool IsStoredByActiveArea(Cell cell)
	{
		return this.Share.Neighbors[cell].Any(x => x.Cell && x.Cell.InActiveArea);
	}
	private bool IsStoredByAlive(Cell cell)
	{
		return this.Share.Neighbors[cell].Any(x => x.Cell &&  x.State != BoardObjectState.Die);
	}

	public sealed override void Touch(TouchArgs args)
	{
		try
		{
			if (this.State == BoardObjectState.Die)
				return;

			StartCoroutine(this.DieCorounite());
		}
		finally
		{
		}
	}
	private IEnumerator DieCorounite()
	{
		this.State = BoardObjectState.Die;
		// Canceled makes Proc skip the growth the leader would otherwise run when the board
		// settles.
		this.Share.State = ShareInfoGrowable.GrowState.Canceled;

		if (sprite1) sprite1.gameObject.SetActive(false);
		if (sprite2) sprite2.gameObject.SetActive(false);
		if (sprite3) sprite3.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.36f);

		if (this.IsNewborn)
			this.Trigger(true,	false, 0);

		this.Remove(true);

	}

	public override void OnCellChange(Cell prev, Cell curr)
	{
		if (prev != null)
		{
			this.Share.Sand.Remove(prev);
			this.Store(prev.Top, false);
			this.Store(prev.Right, false);
			this.Store(prev.Bottom, false);
			this.Store(prev.Left, false);

			// Unsubscribing before subscribing means a move from prev to curr leaves the number of
			// subscriptions unchanged.
			this.Board.OnChanging -= this.OnBoardChanging;
			this.Board.OnSwipeBegin -= this.OnSwipeBegin;
			this.Board.OnActivate -= this.OnActivate;
		}
		if (curr != null)
		{
			this.Share.Sand.Add(curr);
			this.Store(curr.Top, true);
			this.Store(curr.Right, true);
			this.Store(curr.Bottom, true);
			this.Store(curr.Left, true);

			this.Board.OnChanging += this.OnBoardChanging;
			this.Board.OnSwipeBegin += this.OnSwipeBegin;
			this.Board.OnActivate += this.OnActivate;
		}
	}
	private void Store(Cell cell, bool inc)
	{
		List<BoardGrowable> list = this.Share.Neighbors.ContainsKey(cell) ? this.Share.Neighbors[cell] : null;
		if (list == null)
			this.Share.Neighbors[cell] = list = new List<BoardGrowable>();

		if (inc)
			list.Add(this);
		else
			list.Remove(this);
	}

	protected virtual void OnNewbornChange()
	{
	}
	/// <summary>
	/// Only the tile on the first Sand cell passes, so turn handling runs from that tile while the
	/// others return early.
	/// </summary>
	protected bool IsLeader => this.Cell == this.Share.Sand.FirstOrDefault();
	public bool IsNewborn
	{
		get
		{
			return this.isNewborn;
		}
		private set
		{
			if (this.isNewborn != value)
			{
				this.isNewborn = value;
				this.TouchByMatch = this.isNewborn;
				this.TouchByDie = this.isNewborn;
				this.OnNewbornChange();
			}
		}
	}
}
