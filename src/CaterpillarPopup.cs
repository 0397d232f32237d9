/*
 * Popup showing the caterpillar at its current body and lump, with a live timer.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class CaterpillarPopup : BasePopup
{
	public Caterpillar Caterpillar;

	protected override IEnumerator Show()
	{
		Caterpillar.Setup(App.CaterpillerManager.CurrentBodyNumber, App.CaterpillerManager.CurrentLumpIndex);
		yield return PlayAndWaitForComplete("Show");
	}

	void Update()
	{
		if (App.CaterpillerManager.Timeout > 0)
		{
			Caterpillar.SetTimer(App.CaterpillerManager.Timeout);
		}
		else if (IsShow)
		{
			Close();
		}
	}

	protected override IEnumerator Hide()
	{
		yield return PlayAndWaitForComplete("Hide");
	}
}
