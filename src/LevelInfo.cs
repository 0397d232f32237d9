/*
 * Serializable level data read and written with Unity's JsonUtility. LevelInfo holds boards,
 * weighted seeds and a turn count. It parses order, group and a danger flag lazily from its name,
 * hashes its JSON with the name stripped, picks seeds by weight and sums goal targets across
 * boards. BoardInfo computes the floor bounding box and splits tall boards into overlapping views,
 * and BoardTarget decides which objects or cells count towards a goal. Each type's Clone copies
 * nested lists element by element.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.IO;

[Serializable]
public class LevelInfo
{
    public string name;
    bool	processed;
	bool	isDanger;
	int		order;
	int		group;

	public List<BoardInfo>	boards;
	public List<LevelSeed>	seeds;
	public int				turns;

	string					hash;

	public LevelInfo()	{ }

	public bool IsDanger	{ get { ProcessName(); return isDanger; } }
	public int Order		{ get { ProcessName(); return order; } }
	public int Group		{ get { ProcessName(); return group; } }

	/// <summary>
	/// Runs once, cached by processed. For the name 12bh, the digits give order 12, the first
	/// letter gives group b minus a, which is 1, and the trailing h sets isDanger. A name with no
	/// digits makes int.Parse throw; the exception is caught and logged, and the defaults are kept.
	/// </summary>
	void ProcessName()
	{
		if (!processed) {
			processed = true;
			try {
				if (!string.IsNullOrEmpty(name)) {
					Match match = Regex.Match(name, @"([0-9]+)([a-g]+)(h)?");
					order = int.Parse(match.Groups[1].ToString());
					group = match.Groups[2].ToString()[0] - 'a';
					isDanger = match.Groups[3].ToString() == "h";
				}
			}
			catch (Exception e) {
				App.LogException(this, e);
				App.LogException(this, "Can't parse LevelId: " + name);
			}
		}
	}

	public string ToJson()
	{
		// Removes the name field and every empty array field (such as ,"areas":[]) from the JSON,
		// so renaming a level leaves its JSON and hash unchanged.
		string json = JsonUtility.ToJson(this);
		json = Regex.Replace(json, "\"name\":[^,]*,", string.Empty);
		json = Regex.Replace(json, ",?\"\\w*\":\\[\\]", string.Empty);
		return json;
	}

	/// <summary>
	/// Picks a seed with probability proportional to its weight; with no seeds, any random int is
	/// returned. For weights 3 and 1, weightSum is 4 and seedWeight is 0 to 3. Values 0 to 2 stop
	/// at index 0 once checkSum reaches 3, and 3 goes on to index 1.
	/// </summary>
	public int GenerateSeed()
	{
		if (seeds == null || seeds.Count == 0)
			return new System.Random().Next();

		int weightSum = seeds.Aggregate(0, (sum, w) => sum += w.weight);
		int seedWeight = new System.Random().Next(weightSum);
		int seedIndex = -1, checkSum = 0;
		while (checkSum <= seedWeight) {
			seedIndex++;
			checkSum += seeds[seedIndex].weight;
		}
		return seeds[seedIndex].seed;
	}

	/// <summary>
	/// Merges targets from all boards into one entry per type (per type and counter for Random) and
	/// sums their amounts. An amount of -1 means the amount is counted from the board. For Cover,
	/// this is floors minus covers, so 10 floors and 4 covers add 6. For Apples, it is each
	/// object's counter plus one. Otherwise, it is the number of objects that IsMatch accepts.
	/// </summary>
	public List<BoardTarget> GetTargets()
	{
		var allTargets = new List<BoardTarget>();
		foreach (BoardInfo board in boards)
			foreach (BoardTarget target in board.targets) {
				BoardTarget merged = allTargets.FirstOrDefault(x => x.IsMatch(target));
				if (merged == null) {
					merged = new BoardTarget() {
						type = target.type,
						counter = target.counter,
						amount = 0
					};
					allTargets.Add(merged);
				}

				if (target.amount == -1) {
					if (merged.type == BoardObjectType.Cover) {
						int floors = board.objects.Count(x => x.type == BoardObjectType.Floor);
						int covers = board.objects.Count(x => x.type == BoardObjectType.Cover);
						merged.amount += floors - covers;
					}
					else if (merged.type == BoardObjectType.Apples) {
						merged.amount += board.objects.Where(x => x.type == BoardObjectType.Apples).Select(x => x.counter + 1).Sum();
					}
					else {
						merged.amount += board.objects.Count(x => merged.IsMatch(x));
					}
				}
				else
					merged.amount += target.amount;
			}
		return allTargets;
	}

	/// <summary>
	/// The result is cached after the first call and copied by Clone, so later edits to the data do
	/// not change it. Each MD5 byte is written as two lowercase hex digits, giving 32 characters.
	/// </summary>
	public string GetHash()
	{
		if (string.IsNullOrEmpty(hash)) {
			try {
				string json = ToJson();

				var textBytes = new System.Text.UTF8Encoding().GetBytes(json);
				var hashBytes = System.Security.Cryptography.MD5.Create().ComputeHash(textBytes);

				string result = string.Empty;
				for (int i = 0; i < hashBytes.Length; i++)
					result += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
				hash = result.PadLeft(32, '0');
			}
			finally {
			}
		}
		return hash;
	}

	/// <summary>
	/// Logs and returns null when the file cannot be read or parsed.
	/// </summary>
	public static LevelInfo LoadFromFile(string levelPath)
	{
		try {
			string json = File.ReadAllText(levelPath);
			return JsonUtility.FromJson<LevelInfo>(json);
		}
		catch (Exception e) {
			App.LogException(new LevelInfo(), e);
			return null;
		}
	}

	/// <summary>
	/// boards and seeds must be non-null, because Select on null throws.
	/// </summary>
	public LevelInfo Clone()
	{
		return new LevelInfo() {
			name = name,
			processed = processed,
			isDanger = isDanger,
			order = order,
			group = group,
			boards = boards.Select(b => b.Clone()).ToList(),
			seeds = seeds.Select(s => s.Clone()).ToList(),
			turns = turns,
			hash = hash
		};
	}
}

[Serializable]
public class LevelSeed
{
	public int seed;
	public int weight;

	public LevelSeed()	{ }

	public LevelSeed Clone()
	{
		return new LevelSeed() {
			seed = seed,
			weight = weight
		};
	}
}

[Serializable]
public class BoardInfo
{
	public int width;
	public int height;
	public List<BoardObjectInfo> objects;
	public List<BoardObjectWeight> weights;
	public List<BoardTarget> targets;
	public List<BoardArea> areas;

	public BoardInfo()	{ }

	/// <summary>
	/// Bounding box of Floor objects only, in cell units. The +1 makes both ends inclusive, so
	/// floors at x 2 to 5 give a width of 4.
	/// </summary>
	public Rect GetRect()
	{
		var min = Vector2.positiveInfinity;
		var max = Vector2.negativeInfinity;
		foreach (BoardObjectInfo obj in objects) {
			if (obj.type == BoardObjectType.Floor) {
				if (obj.x < min.x)
					min.x = obj.x;
				if (obj.x > max.x)
					max.x = obj.x;
				if (obj.y < min.y)
					min.y = obj.y;
				if (obj.y > max.y)
					max.y = obj.y;
			}
		}
		return new Rect(min.x, min.y, 1 + (max.x - min.x), 1 + (max.y - min.y));
	}

	/// <summary>
	/// Uses the explicit areas when there are any. Otherwise it cuts the floor bounds into rects 9
	/// high, spread so that the first starts at the bottom and the last ends at the top, with
	/// overlaps. For height 20, count is 3 and offset is 3.5, giving rects at y+0, y+6 and y+11. A
	/// height above 9 makes count at least 2, so count - 1 is never zero. The result is reversed so
	/// the highest rect comes first.
	/// </summary>
	public Rect[] GetRects()
	{
		if (areas != null && areas.Count > 0)
			return areas.Select(a => (Rect)a).ToArray();

		var result = new List<Rect>();
		var blockSize = 9;
		var bounds = GetRect();
		if(bounds.height > blockSize)
		{
			var count = Mathf.CeilToInt(bounds.height / blockSize);
			var offset = (count * blockSize - bounds.height) / (count - 1);
			for (int i = 0; i < count; i++)
				result.Add(new Rect(bounds.x, bounds.y + blockSize * i - (int)(i * offset), bounds.width, blockSize));
		}
		else
			result.Add(bounds);
		result.Reverse();

		return result.ToArray();
	}

	/// <summary>
	/// All four lists must be non-null here, unlike in BoardObjectInfo.Clone.
	/// </summary>
	public BoardInfo Clone()
	{
		return new BoardInfo() {
			width = width,
			height = height,
			objects = objects.Select(s => s.Clone()).ToList(),
			weights = weights.Select(w => w.Clone()).ToList(),
			targets = targets.Select(t => t.Clone()).ToList(),
			areas = areas.Select(a => a.Clone()).ToList()
		};
	}
}

[Serializable]
public class BoardArea
{
	public int x;
	public int y;
	public int width;
	public int height;

	public BoardArea(int x, int y, int width, int height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	public BoardArea Clone()
	{
		return new BoardArea(x, y, width, height);
	}

	public static implicit operator RectInt(BoardArea area)
	{
		return new RectInt(area.x, area.y, area.width, area.height);
	}
	public static implicit operator Rect(BoardArea area)
	{
		return new Rect(area.x, area.y, area.width, area.height);
	}
}

[Serializable]
public class BoardObjectInfo
{
	public int x;
	public int y;
	public BoardObjectType type;
	public int counter;
	public List<BoardObjectWeight> weights;
	public List<BoardObjectWeight> preset;

	public override string ToString()
	{
		return string.Format("({0}:{1}) {2} ({3})", x, y, type.ToString(), counter);
	}

	public bool IsRandom()
	{
		return type == BoardObjectType.Random && (counter == -1 || counter == -2 || counter == -3);
	}

	public BoardObjectInfo Clone()
	{
		// weights and preset may be null and stay null in the copy.
		return new BoardObjectInfo() {
			x = x,
			y = y,
			type = type,
			counter = counter,
			weights = weights?.Select(w => w.Clone()).ToList(),
			preset = preset?.Select(w => w.Clone()).ToList()
		};
	}
}

[Serializable]
public class BoardObjectWeight
{
	public BoardObjectType type;
	public int counter;
	public int weight;
	public int limit;

	public BoardObjectWeight Clone()
	{
		return new BoardObjectWeight() {
			type = type,
			counter = counter,
			weight = weight,
			limit = limit
		};
	}

	public override string ToString()
	{
		return string.Format("{0} ({1})", type.ToString(), counter);
	}
}

[Serializable]
public class BoardTarget
{
	public BoardObjectType type;
	public int counter;
	public int amount;

	public BoardTarget Clone()
	{
		return new BoardTarget() {
			type = type,
			counter = counter,
			amount = amount
		};
	}

	/// <summary>
	/// Targets match when their types are equal; Random targets must also have the same counter.
	/// </summary>
	public bool IsMatch(BoardTarget target)
	{
		if (type != target.type)
			return false;

		if (type == BoardObjectType.Random)
			return counter == target.counter;

		return true;
	}

	/// <summary>
	/// A Pot object matches only when its counter is 0. A Boosters target accepts Rocket, Missile,
	/// Bomb and Color objects.
	/// </summary>
	public bool IsMatch(BoardObjectInfo obj)
	{
		if (type == obj.type)
		{
			if (type == BoardObjectType.Random)
				return counter == obj.counter;
			else if (type == BoardObjectType.Pot)
				return obj.counter == 0;
			else
				return true;
		}
		else if (type == BoardObjectType.Boosters)
		{
			if (obj.type == BoardObjectType.Rocket)
				return true;
			if (obj.type == BoardObjectType.Missile)
				return true;
			if (obj.type == BoardObjectType.Bomb)
				return true;
			if (obj.type == BoardObjectType.Color)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Applies the same rules to a live object but without the Pot check; null matches nothing.
	/// </summary>
	public bool IsMatch(BoardObject obj)
	{
		try {
			if (obj == null)
				return false;

			if (type == obj.Type)
			{
				if (type == BoardObjectType.Random)
					return counter == obj.Counter;
				else
					return true;
			}
			else if (type == BoardObjectType.Boosters)
			{
				if (obj.Type == BoardObjectType.Rocket)
					return true;
				if (obj.Type == BoardObjectType.Missile)
					return true;
				if (obj.Type == BoardObjectType.Bomb)
					return true;
				if (obj.Type == BoardObjectType.Color)
					return true;
			}

			return false;
		}
		finally {
		}
	}

    /// <summary>
    /// Cover goals match a floored cell that has no cover. A Rune cell matches when next is absent,
    /// or when it lies outside next. The test uses the cell itself if its board area overlaps next,
    /// and Ahead1 otherwise. A Rune cell that fails this test returns false. Any other cell matches
    /// if one of its objects does.
    /// </summary>
    public bool IsMatchCell(Cell cell, Rect? next)
    {
		if (cell == null)
			return false;

		if (type == BoardObjectType.Cover)
			return cell.HasFloor && !cell.HasCover;

		if (type == BoardObjectType.Rune)
			if (cell.HasType(BoardObjectType.Rune))
				return !next.HasValue || !(!cell.Board.Area.Overlaps(next.Value) ? cell.Ahead1.InArea(next.Value) : cell.InArea(next.Value));

		foreach (var obj in cell)
			if (IsMatch(obj))
				return true;

		return false;
	}
}
