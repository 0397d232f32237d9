/*
 * Pot that breaks on its first touch only. With counter 0 while a matching board target is open,
 * it counts through Trigger; otherwise its coin goes to the pot bank, or to the board when there
 * is no bank.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Modules.Board.Scripts;

public class BoardPot : BoardObject
{
	public override void Reset(int counter)
	{
		// A counter of -1 requests a random counter from Board.Random.Next(0, 2).
		if (counter == -1)
			counter = Board.Random.Next(0, 2);

		base.Reset(counter);
	}

	public override void Touch(TouchArgs args)
	{
		Die();
	}

	public void Die()
	{
		// Touches after death do nothing, so the pot never breaks twice.
		if (State == BoardObjectState.Die)
			return;

		State = BoardObjectState.Die;

		StartCoroutine(DieCoroutine());
	}


	private IEnumerator DieCoroutine()
	{
		App.Audio.PlayShot(Sound.cracked_pot_destroy_3, 0f, 1.2f);

		Break();
		yield break;
	}


	private void Break()
	{
		bool hasTarget = Board.Targets.Any(x => x.type == Type && x.amount > 0);
		if (hasTarget && Counter == 0)
			this.Trigger(true, true);
		else
		{
			this.Trigger(true, false);
			// add coin to potbank
			var potBank = Board.Objects.FirstOrDefault(x => x.Type == BoardObjectType.PotBank) as BoardPotBank;
			if (potBank != null)
				potBank.AddCoin(this);
		    else
		        Board.OnBoardCoinObtain(this);
		}
	}
}
