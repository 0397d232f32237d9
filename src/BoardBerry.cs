/*
 * Kills and removes a berry as soon as its cell stops reporting IsBreakFall, except while the
 * board is loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoardBerry : BoardObject
{
	public override void Neighbors()
	{
		if (State == BoardObjectState.Die)
			return;
		if (Cell == null)
			return;
		if (!Cell.IsBreakFall && !Board.IsLoading)
        {
			State = BoardObjectState.Die;
			Remove(true);
		}
	}
}
