/*
 * Holds the cells of one board match, with the first cell as its source. Main, Expand and
 * IsPending query the board or cell objects through these cells. Equality and hashing ignore cell
 * order, so two matches with the same cells are treated as one.
 */
using System.Collections.Generic;
using System.Linq;

public class CellMatch : List<Cell> {
    public BoardObjectType? Result;
    public int ResultCounter;

    public CellMatch(Cell source, params Cell[] cells)
    {
        Add(source);
        AddRange(cells);
    }

    public Cell Source => this[0];

    public Cell Main
    {
        get
        {
            // Object types are checked in the order Color, Rocket, Missile, Bomb, and the first
            // type found picks the cell; null when none is present.
            if (this.HasObject(BoardObjectType.Color))
                return this.GetObject(BoardObjectType.Color).Cell;
            if (this.HasObject(BoardObjectType.Rocket))
                return this.GetObject(BoardObjectType.Rocket).Cell;
            if (this.HasObject(BoardObjectType.Missile))
                return this.GetObject(BoardObjectType.Missile).Cell;
            if (this.HasObject(BoardObjectType.Bomb))
                return this.GetObject(BoardObjectType.Bomb).Cell;

            return null;
        }
    }

    public CellMatch Expand()
    {
        var list = new List<CellMatch>();
        foreach (var cell in this)
        {
            var match = cell.Board.FindMatch(cell, null, true, null);
            if (match != null)
                list.Add(match);
        }

        CellMatch cellMatchMax = null;

        // The strict less-than keeps the earliest of equally large matches; the result is null
        // when no cell yields a match.
        foreach (CellMatch cellMatch in list)
            if (cellMatchMax == null || cellMatchMax.Count < cellMatch.Count)
                cellMatchMax = cellMatch;

        return cellMatchMax;
    }

    /// <summary>
    /// True when a fresh search from the source gives different cells, or finds no match at all.
    /// </summary>
    public bool IsPending => !Equals(Source.Board.FindMatch(Source, null, false, null));

    public bool HasCover
    {
        get
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].HasCover)
                    return true;
            }

            return false;
        }
    }

    public override bool Equals(object obj)
    {
        if (obj is CellMatch cm)
        {
            if (cm.Count != Count)
                return false;

            // Equal counts and no cells of obj missing here mean the same cells in any order.
            return cm.Except(this).Count() == 0;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Sorting the distinct cell hashes makes the code independent of cell order, in line with
        // Equals.
        var hashes = (from c in this.Distinct() select c.GetHashCode()).OrderBy(c => c);
        var hashCode = 17;
        foreach (int i in hashes)
        {
            hashCode = hashCode * 23 + i;
        }

        return hashCode;
    }
}
