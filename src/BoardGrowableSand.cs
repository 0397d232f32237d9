/// <summary>
/// Sand growable: uses the board's sand shared info and grows only into non-IsBreakFall cells that
/// are empty or hold a chip, rocket, missile, bomb or color piece.
/// </summary>
public class BoardGrowableSand : BoardGrowable
{
	protected override ShareInfoGrowable Share => Board.ShareInfoSand;
	protected override bool IsCanPlaced(Cell cell) => !cell.IsBreakFall && IsChip(cell);
	private bool IsChip(Cell cell)
	{
		return cell.Solid == null || cell.Solid.Type == BoardObjectType.Chip || cell.Solid.Type == BoardObjectType.Rocket || 
			cell.Solid.Type == BoardObjectType.Missile || cell.Solid.Type == BoardObjectType.Bomb || cell.Solid.Type == BoardObjectType.Color;
	}
}
