/*
 * Ice growable: uses the board's ice shared info, avoids IsBreakMatch cells and switches between
 * adult and newborn visuals.
 */
using UnityEngine;

public class BoardGrowableIce : BoardGrowable
{
	public GameObject StateAdult;
	public GameObject StateNewborn;

	protected override ShareInfoGrowable Share => Board.ShareInfoIce;
	protected override bool IsCanPlaced(Cell cell) => !cell.IsBreakMatch;
	protected override void OnNewbornChange()
	{
		StateAdult.SetActive(!IsNewborn);
		StateNewborn.SetActive(IsNewborn);
	}
}
