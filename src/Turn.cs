/// <summary>
/// Bundles one cell with a cell match as an immutable pair.
/// </summary>
public class Turn {
    public readonly Cell Cell ;
    public readonly CellMatch Match ;

    public Turn(Cell cell, CellMatch cellMatch)
    {
        Cell = cell;
        Match = cellMatch;
    }
}
