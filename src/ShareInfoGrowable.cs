/*
 * Holds state shared among growables: a grow state, lists of growables keyed by cell, and a set of
 * sand cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShareInfoGrowable
{
	public enum GrowState
	{
		Idle,
		Possible,
		Canceled
	}

	public GrowState State;
	public Dictionary<Cell, List<BoardGrowable>> Neighbors = new Dictionary<Cell, List<BoardGrowable>>();
	public HashSet<Cell> Sand = new HashSet<Cell>();
}
