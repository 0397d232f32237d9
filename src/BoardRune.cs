/*
 * Rune that, 0.1 s after each cell change, waits for Idle state and then, if its cell is a rune
 * catcher, plays a sound and removes itself.
 */
using System.Collections;

public class BoardRune : BoardObject
{

	public override void OnCellChange(Cell prev, Cell curr)
	{
		Invoke("Finish", 0.1f);
	}

	private void Finish()
	{
		if (gameObject.activeSelf)
		{
			StopAllCoroutines();
			StartCoroutine(DoFinish());
		}
	}

	private IEnumerator DoFinish()
	{
		while (State != BoardObjectState.Idle)
			yield return null;

		if (Cell != null && Cell.IsRuneCatcher)
		{
			App.Audio.Play(Sound.rune_complete_1);
			Remove(true);
		}
	}

}
