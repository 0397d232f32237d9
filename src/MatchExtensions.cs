/*
 * Extension helpers for lists of match cells. They test for an unordered pair of solid types, or
 * search the objects in every cell for the first one of a type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MatchExtensions
{
	public static bool IsPair(this List<Cell> cells, BoardObjectType t1, BoardObjectType t2)
	{
		// Any count other than two, or a cell without a Solid, is not a pair; order doesn't
		// matter, so (Bomb, Chip) also matches (Chip, Bomb).
		if (cells.Count != 2)
			return false;
		if (cells[0].Solid == null)
			return false;
		if (cells[1].Solid == null)
			return false;

		return (cells[0].Solid.Type == t1 && cells[1].Solid.Type == t2) || (cells[0].Solid.Type == t2 && cells[1].Solid.Type == t1);
	}

	public static BoardObject GetObject(this List<Cell> cells, BoardObjectType type)
	{
		foreach (var c in cells)
			foreach (var s in c)
				if (s.Type == type)
					return s;
		// Throws a plain Exception when no object has the type; call HasObject first if that can
		// happen.
		throw new Exception();
	}

	public static bool HasObject(this List<Cell> cells, BoardObjectType type)
	{
		foreach (var c in cells)
			foreach (var s in c)
				if (s.Type == type)
					return true;
		return false;
	}
}
