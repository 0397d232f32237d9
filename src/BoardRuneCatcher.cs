/*
 * Rune catcher that, on each cell change, sets its rotation to Cell.Ahead1.Ahead1Rotation.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BoardRuneCatcher : BoardObject
{
	public override void OnCellChange(Cell prev, Cell curr)
	{
		if (Cell != null)
			transform.localRotation = Cell.Ahead1.Ahead1Rotation;
	}

}
