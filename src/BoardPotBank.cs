/*
 * Bank that spans a 2x2 block of cells and collects coins from broken pots, showing the count as
 * text and as a sprite chosen by count. AddCoin flies a pooled coin from the pot to the bank and
 * adds to the count only when the flight ends. ReleaseCoins later pays the coins out to the
 * board's coin handler one every 0.15 s.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class BoardPotBank : BoardObject
{
	[SerializeField] private Sprite[] sprites;
	[SerializeField] private SpriteRenderer spriteRenderer;
	[SerializeField] private TextMeshPro text;

	private int numCoins;
	/// <summary>
	/// Slot 0 holds the anchor cell; slots 1-3 hold the extra cells the bank registers itself in.
	/// </summary>
	private Cell[] bounds = new Cell[4];

	public int NumCoins
	{
		get { return numCoins; }
		set
		{
			numCoins = value;
			// Counts beyond the last sprite reuse the final sprite: 7 coins with 4 sprites shows
			// sprites[3], while the text still shows 7.
			var n = Mathf.Clamp(value, 0, sprites.Length - 1);
			spriteRenderer.sprite = sprites[n];
			text.text = value.ToString();
		}
	}

	public override void OnCellChange(Cell prev, Cell curr)
	{
		// Clear old cells
		for (int i = 1; i < bounds.Length; i++)
		{
			if (bounds[i] != null)
			{
				bounds[i].Remove(this);
				bounds[i] = null;
			}
		}

		// Fill new cells
		if (Cell != null)
		{
			bounds[0] = Cell;
			bounds[1] = Cell.Top;
			bounds[2] = Cell.Right;
			bounds[3] = Cell.Top.Right;

			for (int i = 1; i < bounds.Length; i++)
				bounds[i].Add(this);
		}
	}


	public override void Reset(int counter)
	{
		base.Reset(counter);

		NumCoins = 0;
	}

	public YieldInstruction AddCoin(BoardObject pot)
	{
		var coin = App.UI.Get<LevelPanel>()._VFXCoinPool.GetFromPool();
        var fromPoint = pot.transform.position;
        // The coin lands 56 units right of and above the anchor cell position, converted to world
        // space.
        var toPoint = Board.transform.TransformPoint(new Vector3(Cell.Position.x + 56f, Cell.Position.y + 56f));
	    return StartCoroutine(AddCoinCoroutine(coin.gameObject,fromPoint,toPoint));
    }

    private IEnumerator AddCoinCoroutine(GameObject coin, Vector3 fromPoint, Vector3 toPoint)
    {
        var coinImage = coin.GetComponent<Image>();
        coinImage.DOKill();
        coinImage.color = Color.white;
        coin.transform.position = fromPoint;
        coin.transform.localScale = Vector3.one;
        
        coinImage.DOFade(0.2f, 0.35f).From();
        coin.transform.DOScale(Vector3.one * 0.35f, 0.65f).From();

        yield return coin.transform.DOPath(LevelPanel.GetPath(coin, fromPoint, toPoint), 1f, PathType.Linear, PathMode.Full3D, 10, Color.cyan)
            .WaitForCompletion();
        
        coin.gameObject.SetActive(false);
        NumCoins += 1;
    }

    public YieldInstruction ReleaseCoins()
	{
		return StartCoroutine(ReleaseCoinsCoroutine());
	}


	private IEnumerator ReleaseCoinsCoroutine()
	{
		while (numCoins > 0)
		{
			NumCoins--;
            Board.OnBoardCoinObtain(this);
			yield return new WaitForSeconds(0.15f);
		}
	}
}
