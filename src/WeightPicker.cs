/*
 * Picks which board object to spawn. The first draws return Preset entries in order, and later
 * draws are weighted random over Weights. Limits and rune targets make weights depend on the board
 * count, so the total is cached only when neither is used. Complete1 and Complete2 change the
 * table in place to remove specials and add chip colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeightPicker
{
	int totalWeight = 0;

	/// <summary>
	/// Taken once in FromWeights; chip counters added later by InjectColor are not in it.
	/// </summary>
	int[] colors;
	int totalCalls;

	public List<BoardObjectWeight> Weights { get; private set; }
	public List<BoardObjectWeight> Preset { get; private set; }
	public Board Board { get; private set; }

	public static WeightPicker FromWeights(List<BoardObjectWeight> weights, List<BoardObjectWeight> preset, Board board)
	{
		var result = new WeightPicker();
		result.Weights = weights;
		result.Preset = preset ?? new List<BoardObjectWeight>();
		result.Board = board;
		result.totalCalls = 0;
		result.colors = weights.Where(x => x.type == BoardObjectType.Chip).Select(x => x.counter).ToArray();

		// -1 means the total must be summed again on every draw, because getWeight depends on the
		// board.
		bool useLimit = weights.Any(x => x.limit >= 0);
		bool haveRune = weights.Any(x => x.type == BoardObjectType.Rune);
		if (!useLimit && !haveRune)
        {
			result.totalWeight = weights.Select(x => x.weight).Sum();
		}
		else
        {
			result.totalWeight = -1;
        }

		return result;
	}
	public BoardObjectWeight GetRandomObject()
	{
		totalCalls++;

		// With 2 preset entries, calls 1 and 2 return them and call 3 is the first weighted draw.
		if (totalCalls <= Preset.Count)
		{
			return Preset[totalCalls - 1];
		}

		var totalWeight = this.totalWeight == -1 ? Weights.Select(w => getWeight(w)).Sum() : this.totalWeight;

		int n = Board.Random.Next(totalWeight);

		int index = 0;
		int sum = 0;
		// Walks the running sum until it passes n. For weights 3, 0, 5 and n = 3 the sum goes 3,
		// 3, 8, so index ends at 3 and Weights[2] is returned; zero weights are never chosen.
		while (sum <= n)
		{
			sum += getWeight(Weights[index++]);
		}
		return Weights[index - 1];
	}

	public int GetRandomChipCounter()
	{
		if (colors.Length == 0)
			throw new Exception("List of available Chips is empty, see Level Weight Table");
		int r = Board.Random.Next(colors.Length);
		return colors[r];
	}

	private int getWeight(BoardObjectWeight weight)
	{
		if (weight.type == BoardObjectType.Rune)
        {
			// Rune weight drops to 0 once the board holds at least the rune target amount.
			var t = Board.Targets.Find(x => x.type == BoardObjectType.Rune);
			if (t != null && t.amount <= Board.CountOf(BoardObjectType.Rune, -1))
            {
				return 0;
            }
		}
		if (weight.limit == -1)
			return weight.weight;
		// Chips are counted by their own counter and other types by -1. With limit 2 and 2 already
		// on the board, the weight is 0.
		if (weight.limit > Board.CountOf(weight.type, weight.type != BoardObjectType.Chip ? -1 : weight.counter))
			return weight.weight;
		return 0;
	}

	/// <summary>
	/// Clears the preset, zeroes special weights and adds missing chip counters 0 to 4; Complete2
	/// extends this to 5.
	/// </summary>
	public void Complete1()
	{
		Preset.Clear();
		RemoveSuper();
		InjectColor(5);
	}

	public void Complete2()
	{
		InjectColor(6);
	}

	void RemoveSuper()
	{
		totalWeight = -1;
		foreach (var w in Weights)
		{
			var remove = false;
			remove |= w.type == BoardObjectType.Rocket;
			remove |= w.type == BoardObjectType.Missile;
			remove |= w.type == BoardObjectType.Color;
			remove |= w.type == BoardObjectType.Bomb;
			if (remove)
				w.weight = 0;
		}
	}
	void InjectColor(int numColors)
	{
		totalWeight = -1;
		var weights = Weights.Where(w => w.type == BoardObjectType.Chip).Select(w => w.weight).ToList();
		if (weights.Count > 0)
		{
			// The average is truncated to an integer: chip weights 10 and 15 give 12. With no chip
			// entries nothing is added.
			var weight = (int)weights.Average();

			for (int i = 0; i < numColors; i++)
			{
				var exist = Weights.Any(w => w.type == BoardObjectType.Chip && w.counter == i);
				if (!exist)
				{
					Weights.Add(new BoardObjectWeight()
					{
						type = BoardObjectType.Chip,
						counter = i,
						weight = weight,
						limit = -1,
					});
				}
			}
		}
	}
}
