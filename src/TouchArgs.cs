using System.Collections.Generic;

/// <summary>
/// One touch of a cell: self is the touched cell, source the cell it comes from, splash the cells
/// already hit by the same blow (each is hit once), cover whether it spreads cover.
/// </summary>
public struct TouchArgs
{
	public enum SourceType
	{
		Swap,
	}

	public TouchType type;
	public Cell source;
	public CellMatch match;
	public Cell self;
	public HashSet<Cell> splash;
	public bool cover;
}
