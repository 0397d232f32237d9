using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The match-3 board: holds the cells and the pieces parented under it, plays swipes, matches and
/// specials, drives falling and refilling each frame, counts the targets and reads the player's
/// press, drag and tap through Camera.main.
/// </summary>
public class Board : MonoBehaviour
{
	/// <summary>
	/// One bullet way of a missile: Path starts beside the origin; Infinite when it ran off the board.
	/// </summary>
	public class MissileLine
	{
		public List<Cell> Path = new List<Cell>();
		public bool Infinite;
		public Vector2 Direction;
	}

	// Piece prefabs, one per type; the scene sets them.
	public List<BoardObject> Prefabs = new List<BoardObject>();

	public event Action<BoardTarget, BoardObject, int> OnTargetChange;
	public event Action<Cell> OnClick;
	public event Action OnSwipe;
	public event Action OnSwipeBegin;
	public event Action<Cell, Cell, CellMatch, CellMatch> OnSwipeSuccess;
	public event Action OnSwipeFail;
	public event Action<Cell> OnActivate;
	public event Action<BoardObject> OnCoinObtain;
	public event Action OnChanging;
	public event Action<CellMatch> OnMatch;
	public event Action<BoardObject> OnObjectActivate;

	public System.Random Random { get; private set; }
	public WeightPicker Picker { get; private set; }
	public List<BoardTarget> Targets { get; private set; } = new List<BoardTarget>();
	public List<BoardObject> Objects => objects.ToList(); // a copy: callers (LevelManager's bonus round) activate objects while they walk it
	readonly List<BoardObject> objects = new List<BoardObject>();
	public List<Cell> Cells { get; private set; } = new List<Cell>();
	public Rect[] Areas { get; private set; } = new Rect[0];
	public int CurrentAreaIndex { get; private set; }
	public bool IsAreaChanged { get; private set; }
	// While loading, the whole grid counts, so random chips are rolled free of matches everywhere.
	public Rect Area => IsLoading ? new Rect(0, 0, grid.GetLength(0), grid.GetLength(1)) : Areas.Length > 0 ? Areas[CurrentAreaIndex] : new Rect();
	public bool IsLoading { get; private set; }
	public bool IsActive { get; set; }
	public bool IsInteractable { get; set; }
	public ShareInfoRocket ShareInfoRocket { get; private set; } = new ShareInfoRocket();
	public ShareInfoGrowable ShareInfoIce { get; private set; } = new ShareInfoGrowable();
	public ShareInfoGrowable ShareInfoSand { get; private set; } = new ShareInfoGrowable();

	/// <summary>
	/// True while a swipe plays, a match waits, a piece is not idle or a piece or generator still
	/// has somewhere to drop.
	/// </summary>
	public bool IsChanging => busy > 0 || queue.Count > 0 || changing;
	public bool IsCompleted => Targets.All(t => t.amount <= 0);

	private Cell[,] grid = new Cell[0, 0];
	private BoardInfo info;
	private int busy;
	private bool changing;
	private bool changingRaised;
	private readonly Queue<CellMatch> queue = new Queue<CellMatch>();
	private Cell pressCell;
	private Vector2 pressPoint;

	private static readonly int[][] Sides = { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 0, -1 }, new[] { -1, 0 } };

	public void LoadBoard(BoardInfo info, System.Random random)
	{
		Purge();
		IsLoading = true;
		this.info = info;
		Random = random;
		Areas = info.GetRects();
		// The grid takes the generators' row above the floors, and a ring of empty cells round it.
		int w = Math.Max(info.width, info.objects.Select(o => o.x + 1).DefaultIfEmpty(0).Max());
		int h = Math.Max(info.height + 1, info.objects.Select(o => o.y + 1).DefaultIfEmpty(0).Max());
		grid = new Cell[w + 2, h + 2];
		for (int x = -1; x <= w; x++)
			for (int y = -1; y <= h; y++)
			{
				var cell = grid[x + 1, y + 1] = new Cell(this, x, y);
				if (x >= 0 && y >= 0 && x < w && y < h)
					Cells.Add(cell);
			}
		Picker = WeightPicker.FromWeights(Clone(info.weights), null, this);
		// Amounts of -1 are counted on the board, as the level's own target list does.
		Targets = new LevelInfo { boards = new List<BoardInfo> { info } }.GetTargets();

		// Floors first, since they link the flow the other pieces read; random slots last, so they
		// are rolled against every fixed piece.
		foreach (var o in info.objects.OrderBy(o => o.type == BoardObjectType.Floor ? 0 : IsRandomSlot(o) ? 2 : 1).ToList())
		{
			if (o.type == BoardObjectType.Floor && o.counter < 0)
				continue;
			var cell = GetCell(o.x, o.y);
			var type = o.type;
			var counter = o.counter;
			if (type == BoardObjectType.Random)
			{
				var weight = Picker.GetRandomObject();
				type = weight.type;
				counter = weight.counter;
			}
			if (type == BoardObjectType.Chip && IsRandomSlot(o))
				counter = RollChip(cell, Picker, Picker.GetRandomChipCounter());
			var generator = CreateObject(type, cell, counter) as BoardGenerator;
			if (generator != null && (o.weights != null && o.weights.Count > 0 || o.preset != null && o.preset.Count > 0))
				generator.Picker = WeightPicker.FromWeights(Clone(o.weights != null && o.weights.Count > 0 ? o.weights : info.weights), Clone(o.preset), this);
		}
		IsLoading = false;
	}

	private static bool IsRandomSlot(BoardObjectInfo o)
	{
		return o.type == BoardObjectType.Random || o.type == BoardObjectType.Chip && o.counter < 0;
	}

	private static List<BoardObjectWeight> Clone(List<BoardObjectWeight> list)
	{
		return list == null ? new List<BoardObjectWeight>() : list.Select(w => w.Clone()).ToList();
	}

	/// <summary>
	/// Rerolls a chip colour a few times until it makes no ready match in the cell.
	/// </summary>
	private int RollChip(Cell cell, WeightPicker picker, int counter)
	{
		for (int i = 0; i < 20 && FindMatch(cell, new BoardObjectInfo { type = BoardObjectType.Chip, counter = counter }) != null; i++)
			counter = picker.GetRandomChipCounter();
		return counter;
	}

	public void ResetChipsToAvoidMatch(BoardObject instance, WeightPicker picker, IEnumerable<Cell> flow)
	{
		// The chip is rolled against the cell where its fall ends.
		if (instance.Type != BoardObjectType.Chip)
			return;
		var counter = RollChip(flow.Last(), picker, instance.Counter);
		if (counter != instance.Counter)
			instance.Reset(counter);
	}

	public void Purge()
	{
		StopAllCoroutines();
		foreach (var obj in Objects.ToList())
			RemoveObject(obj);
		foreach (var cell in grid)
			cell.Purge();
		grid = new Cell[0, 0];
		Cells.Clear();
		Targets = new List<BoardTarget>();
		queue.Clear();
		busy = 0;
		changing = changingRaised = false;
		Areas = new Rect[0];
		CurrentAreaIndex = 0;
		IsAreaChanged = false;
		pressCell = null;
		ShareInfoRocket = new ShareInfoRocket();
		ShareInfoIce = new ShareInfoGrowable();
		ShareInfoSand = new ShareInfoGrowable();
	}

	/// <summary>
	/// Null outside the grid and its ring.
	/// </summary>
	public Cell GetCell(int x, int y)
	{
		x++;
		y++;
		return x >= 0 && y >= 0 && x < grid.GetLength(0) && y < grid.GetLength(1) ? grid[x, y] : null;
	}

	public BoardObject CreateObject(BoardObjectType type, Cell cell = null, int counter = 0)
	{
		var prefab = Prefabs.FirstOrDefault(p => p != null && p.Type == type);
		if (prefab == null)
			throw new ArgumentException("no prefab for " + type);
		var obj = Instantiate(prefab, transform);
		obj.gameObject.SetActive(true);
		objects.Add(obj);
		obj.Reset(counter);
		if (cell != null)
		{
			obj.transform.localPosition = cell.Position;
			obj.Cell = cell;
			var generator = obj as BoardGenerator;
			if (generator != null)
				generator.Picker = WeightPicker.FromWeights(Clone(info != null ? info.weights : null), null, this);
		}
		obj.Added();
		return obj;
	}

	public void RemoveObject(BoardObject obj)
	{
		if (!objects.Remove(obj))
			return;
		obj.Cell = null;
		obj.gameObject.SetActive(false);
		Destroy(obj.gameObject);
	}

	public int CountOf(BoardObjectType type, int counter)
	{
		return Objects.Count(o => o.Type == type && (counter == -1 || o.Counter == counter));
	}

	/// <summary>
	/// Chip targets count their own colour only.
	/// </summary>
	public BoardTarget GetTargetFor(BoardObject obj)
	{
		return Targets.FirstOrDefault(t => t.IsMatch(obj) && (t.type != BoardObjectType.Chip || t.counter == obj.Counter));
	}

	private static bool IsSpecial(BoardObject obj)
	{
		return obj != null && (obj.Type == BoardObjectType.Bomb || obj.Type == BoardObjectType.Missile || obj.Type == BoardObjectType.Rocket || obj.Type == BoardObjectType.Color);
	}

	private void Update()
	{
		if (grid.Length == 0)
			return;
		UpdateInput();
		// Lower rows step first, so a whole column starts falling in one frame.
		foreach (var obj in Objects.Where(o => o.Cell != null).OrderBy(o => o.Cell).ToList())
			if (obj && obj.Cell != null)
				obj.UpdateFalling(Time.deltaTime);
		while (queue.Count > 0)
		{
			var match = FindMatch(queue.Dequeue().Source);
			if (match != null)
				DoMatch(match);
		}
		changing = Objects.Any(o => o.State != BoardObjectState.Idle || o.Cell != null && (o.IsSolid || o.Type == BoardObjectType.Generator && o.Cell.Solid == null) && o.Cell.GetFlow() != null);
		var now = IsChanging;
		if (!now && changingRaised && CurrentAreaIndex + 1 < Areas.Length && IsAreaDone())
		{
			CurrentAreaIndex++;
			IsAreaChanged = true;
			// Pieces waiting in the new area may stand in a match already.
			foreach (var cell in Cells.Where(c => c.InActiveArea))
			{
				var match = FindMatch(cell);
				if (match != null)
					Enqueue(match);
			}
			now = IsChanging;
		}
		if (now != changingRaised)
		{
			changingRaised = now;
			if (OnChanging != null)
				OnChanging();
		}
	}

	/// <summary>
	/// An area is done when none of its cells holds anything a remaining target asks for.
	/// </summary>
	private bool IsAreaDone()
	{
		var next = Areas[CurrentAreaIndex + 1];
		return !Cells.Any(c => c.InActiveArea && Targets.Any(t => t.amount > 0 && t.IsMatchCell(c, next)));
	}

	private void UpdateInput()
	{
		if (!IsActive || !IsInteractable || Camera.main == null)
		{
			pressCell = null;
			return;
		}
		Vector2 point = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
		if (Input.GetMouseButtonDown(0))
		{
			pressCell = GetCell(Mathf.FloorToInt(point.x / Cell.SIZE), Mathf.FloorToInt(point.y / Cell.SIZE));
			pressPoint = point;
			if (pressCell != null && !pressCell.HasFloor)
				pressCell = null;
			return;
		}
		if (pressCell == null)
			return;
		var delta = point - pressPoint;
		var up = !Input.GetMouseButton(0);
		// A drag of half a cell is a swipe to the neighbour along the longer axis; a release short
		// of it is a tap.
		if (delta.magnitude >= Cell.SIZE / 2f)
		{
			var from = pressCell;
			pressCell = null;
			if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
				DoSwipe(from, GetCell(from.X + (delta.x > 0 ? 1 : -1), from.Y));
			else
				DoSwipe(from, GetCell(from.X, from.Y + (delta.y > 0 ? 1 : -1)));
		}
		else if (up)
		{
			var cell = pressCell;
			pressCell = null;
			DoTap(cell);
		}
	}

	/// <summary>
	/// A tap is a click (the hammer takes it when it waits for a cell), else it sets off a special.
	/// </summary>
	private void DoTap(Cell cell)
	{
		var hammer = App.UI.Get<LevelPanel>().LevelPanelBooster.IsReadyToFly;
		if (OnClick != null)
			OnClick(cell);
		var solid = cell.Solid;
		if (hammer || !IsSpecial(solid) || solid.State != BoardObjectState.Idle || !cell.CanInputActivate || !cell.CanActivate())
			return;
		IsAreaChanged = false;
		if (OnActivate != null)
			OnActivate(cell);
		solid.Activate();
	}

	/// <summary>
	/// Swaps the pieces of two neighbour cells. It counts as a turn when a special takes part or
	/// either piece lands in a match; otherwise both go back and OnSwipeFail is raised.
	/// </summary>
	public void DoSwipe(Cell from, Cell to)
	{
		if (from == null || to == null || Cell.Manhattan(from, to) != 1 || !from.CanInputSwipe || !to.CanInputSwipe || !from.CanSwap(to) || from.Solid == null && to.Solid == null)
		{
			if (OnSwipeFail != null)
				OnSwipeFail();
			return;
		}
		var a = from.Solid;
		var b = to.Solid;
		var special = a != null && b != null && (IsSpecial(a) || IsSpecial(b));
		var success = special
			|| a != null && FindMatch(to, a.GetInfo(), false, from) != null
			|| b != null && FindMatch(from, b.GetInfo(), false, to) != null;
		if (success)
		{
			IsAreaChanged = false;
			if (OnSwipeBegin != null)
				OnSwipeBegin();
		}
		busy++;
		if (OnSwipe != null)
			OnSwipe();
		StartCoroutine(DoSwipeCoroutine(from, to, a, b, success, special));
	}

	private IEnumerator DoSwipeCoroutine(Cell from, Cell to, BoardObject a, BoardObject b, bool success, bool special)
	{
		if (success)
		{
			if (a)
				a.Cell = to;
			if (b)
				b.Cell = from;
		}
		Func<bool> swapping = () => a && a.State == BoardObjectState.Swap || b && b.State == BoardObjectState.Swap;
		if (a)
			a.TweenSwap(from, to, true);
		if (b)
			b.TweenSwap(to, from, false);
		yield return new WaitWhile(swapping);
		if (!success)
		{
			if (a)
				a.TweenSwap(to, from, true);
			if (b)
				b.TweenSwap(from, to, false);
			yield return new WaitWhile(swapping);
			if (OnSwipeFail != null)
				OnSwipeFail();
		}
		else if (special)
		{
			// Both cells are touched by a two-cell match, the stronger special first (Color,
			// Rocket, Missile, Bomb), so it decides the combination.
			var match = new CellMatch(to, from);
			if (OnSwipeSuccess != null)
				OnSwipeSuccess(from, to, match, null);
			var main = match.Main ?? to;
			var splash = new HashSet<Cell>(match);
			main.Touch(TouchType.Match, to, match, splash);
			(main == to ? from : to).Touch(TouchType.Match, to, match, splash);
		}
		else
		{
			var m1 = FindMatch(to);
			var m2 = FindMatch(from);
			if (OnSwipeSuccess != null)
				OnSwipeSuccess(from, to, m1, m2);
			if (m1 != null)
				DoMatch(m1);
			if (m2 != null)
				DoMatch(m2);
		}
		busy--;
	}

	public void Enqueue(CellMatch match)
	{
		queue.Enqueue(match);
	}

	/// <summary>
	/// Touches every cell of the largest match found through its cells; chips die or merge into
	/// the special the shape makes.
	/// </summary>
	private void DoMatch(CellMatch match)
	{
		foreach (var cell in match.ToList())
		{
			var other = cell == match.Source ? null : FindMatch(cell);
			if (other != null && other.Count > match.Count)
				match = other;
		}
		if (OnMatch != null)
			OnMatch(match);
		var splash = new HashSet<Cell>(match);
		foreach (var cell in match.ToList())
			cell.Touch(TouchType.Match, match.Source, match, splash, match.HasCover);
	}

	/// <summary>
	/// The match the piece in cell stands in, or would stand in as solid (ignore then counts as
	/// holding another piece): runs of three and more through the cell, or a 2x2 square. Five in a
	/// line make a Color, crossing lines a Bomb, four a Missile (counter 0 along a row, 1 along a
	/// column), a square a Rocket.
	/// </summary>
	public CellMatch FindMatch(Cell cell, BoardObjectInfo solid = null, bool pending = false, Cell ignore = null)
	{
		if (cell == null)
			return null;
		if (solid == null)
		{
			var own = cell.Solid;
			if (own == null || own.State != BoardObjectState.Idle && !(pending && own.State == BoardObjectState.Fall))
				return null;
			solid = own.GetInfo();
		}
		Func<int, int, bool> same = (dx, dy) =>
		{
			var n = GetCell(cell.X + dx, cell.Y + dy);
			return n != null && n != ignore && cell.IsMatch(n, pending, solid);
		};
		var h = Line(cell, 1, 0, same);
		var v = Line(cell, 0, 1, same);
		var cells = new List<Cell>();
		if (h.Count >= 2)
			cells.AddRange(h);
		if (v.Count >= 2)
			cells.AddRange(v);
		var square = false;
		if (h.Count < 3 && v.Count < 3)
			foreach (var sx in new[] { -1, 1 })
				foreach (var sy in new[] { -1, 1 })
					if (!square && same(sx, 0) && same(0, sy) && same(sx, sy))
					{
						square = true;
						cells.AddRange(new[] { GetCell(cell.X + sx, cell.Y), GetCell(cell.X, cell.Y + sy), GetCell(cell.X + sx, cell.Y + sy) });
					}
		if (cells.Count < 2)
			return null;
		var match = new CellMatch(cell, cells.Distinct().ToArray());
		if (h.Count >= 4 || v.Count >= 4)
		{
			match.Result = BoardObjectType.Color;
			match.ResultCounter = solid.counter;
		}
		else if (h.Count >= 2 && v.Count >= 2)
			match.Result = BoardObjectType.Bomb;
		else if (h.Count == 3 || v.Count == 3)
		{
			match.Result = BoardObjectType.Missile;
			match.ResultCounter = h.Count == 3 ? 0 : 1;
		}
		else if (square)
			match.Result = BoardObjectType.Rocket;
		return match;
	}

	private List<Cell> Line(Cell cell, int dx, int dy, Func<int, int, bool> same)
	{
		var result = new List<Cell>();
		for (int s = -1; s <= 1; s += 2)
			for (int i = 1; same(s * dx * i, s * dy * i); i++)
				result.Add(GetCell(cell.X + s * dx * i, cell.Y + s * dy * i));
		return result;
	}

	/// <summary>
	/// Swipes that make a match or move a special, and taps on specials (their match is the cell
	/// alone). cells limits the moving cells.
	/// </summary>
	public IEnumerable<Turn> FindPossibleTurns(Cell[] cells = null)
	{
		var result = new List<Turn>();
		foreach (var cell in cells ?? Cells.ToArray())
		{
			var solid = cell == null ? null : cell.Solid;
			if (solid == null || solid.State != BoardObjectState.Idle)
				continue;
			if (IsSpecial(solid) && cell.CanInputActivate && cell.CanActivate())
				result.Add(new Turn(cell, new CellMatch(cell)));
			if (!cell.CanInputSwipe)
				continue;
			foreach (var side in Sides)
			{
				var n = GetCell(cell.X + side[0], cell.Y + side[1]);
				if (n == null || n.Solid == null || !n.CanInputSwipe || !cell.CanSwap(n))
					continue;
				var match = IsSpecial(solid) || IsSpecial(n.Solid) ? new CellMatch(n, cell) : FindMatch(n, solid.GetInfo(), false, cell);
				if (match != null)
					result.Add(new Turn(cell, match));
			}
		}
		return result;
	}

	private List<BoardObject> ShuffleChips(IEnumerable<Cell> cells)
	{
		return (cells ?? Cells).Where(c => c.InActiveArea && !c.IsBreakFall && !c.IsBreakMatch && c.Solid != null && c.Solid.Type == BoardObjectType.Chip && c.Solid.State == BoardObjectState.Idle).Select(c => c.Solid).ToList();
	}

	/// <summary>
	/// A shuffle can help only when some colour has three chips to line up.
	/// </summary>
	public bool ShuffleIsPosible(IEnumerable<Cell> cells)
	{
		return ShuffleChips(cells).GroupBy(o => o.Counter).Any(g => g.Count() >= 3);
	}

	/// <summary>
	/// Deals the chips' colours anew until no match stands ready and a turn exists (the last deal
	/// stays if none does).
	/// </summary>
	public void DoShuffle(IEnumerable<Cell> cells, bool animate)
	{
		var chips = ShuffleChips(cells);
		var counters = chips.Select(o => o.Counter).ToList();
		for (int attempt = 0; attempt < 50; attempt++)
		{
			for (int i = counters.Count - 1; i > 0; i--)
			{
				int j = Random.Next(i + 1);
				var t = counters[i];
				counters[i] = counters[j];
				counters[j] = t;
			}
			for (int i = 0; i < chips.Count; i++)
				chips[i].Counter = counters[i];
			if (chips.All(o => FindMatch(o.Cell) == null) && FindPossibleTurns().Any())
				break;
		}
		foreach (var chip in chips)
		{
			chip.Reset(chip.Counter);
			chip.transform.localPosition = chip.Cell.Position;
			if (animate)
				chip.transform.DOScale(0.5f, 0.3f).From();
		}
	}

	public void DoActivate(IEnumerable<BoardObject> objects)
	{
		foreach (var obj in objects.ToList())
			if (obj && obj.State != BoardObjectState.Die)
				obj.Activate();
	}

	/// <summary>
	/// Touches the square of cells round cell (3x3 for Explode and Cluster, 5x5, 7x7, or all), or
	/// the cell and its four sides for a rocket's Missile; self says whether cell itself is hit.
	/// </summary>
	public void DoExplode(TouchType type, Cell cell, bool self)
	{
		int r = type == TouchType.Explode5x5 ? 2 : type == TouchType.Explode7x7 ? 3 : type == TouchType.ExplodeAll ? int.MaxValue / 2 : 1;
		var cells = Cells
			.Where(c => Math.Abs(c.X - cell.X) <= r && Math.Abs(c.Y - cell.Y) <= r)
			.Where(c => type != TouchType.Missile || Cell.Manhattan(c, cell) <= 1)
			.Where(c => self || c != cell)
			.OrderBy(c => Cell.Manhattan(c, cell)).ToList();
		var splash = new HashSet<Cell>(cells);
		foreach (var c in cells)
			c.Touch(type == TouchType.Missile ? TouchType.Missile : TouchType.Explode, cell, null, splash);
	}

	/// <summary>
	/// Fires missile lines from cell: a cross (Missile1x1), three rows and three columns
	/// (Missile3x3) or one row or column; each line runs to the board's edge or into a cell that
	/// stops missiles, touching each cell once.
	/// </summary>
	public List<MissileLine> DoMissiles(Cell cell, TouchType type, HashSet<Cell> splash)
	{
		var lines = new List<MissileLine>();
		// Every way is laid out before anything is touched, so a dying chip's splash cannot take a
		// cell the missile still has to hit.
		var hits = new List<KeyValuePair<Cell, Cell>>();
		var wide = type == TouchType.Missile3x3 ? 1 : 0;
		foreach (var side in Sides)
		{
			if (type == TouchType.MissileHorizontal && side[0] == 0 || type == TouchType.MissileVertical && side[1] == 0)
				continue;
			for (int k = -wide; k <= wide; k++)
			{
				var start = GetCell(cell.X + k * side[1], cell.Y + k * side[0]);
				if (start == null)
					continue;
				if (splash.Add(start))
					hits.Add(new KeyValuePair<Cell, Cell>(start, start));
				var line = new MissileLine { Direction = new Vector2(side[0], side[1]) };
				for (var c = GetCell(start.X + side[0], start.Y + side[1]); ; c = GetCell(c.X + side[0], c.Y + side[1]))
				{
					if (c == null)
					{
						line.Infinite = true;
						break;
					}
					line.Path.Add(c);
					if (splash.Add(c))
						hits.Add(new KeyValuePair<Cell, Cell>(c, start));
					if (c.IsBreakMissile)
						break;
				}
				if (line.Path.Count > 0)
					lines.Add(line);
			}
		}
		foreach (var hit in hits)
			hit.Key.Touch(TouchType.Missile, hit.Value, null, splash);
		return lines;
	}

	public void DoSplashTouch(Cell cell, TouchType type, HashSet<Cell> splash)
	{
		DoSplashTouch(new List<Cell> { cell }, type, splash);
	}

	/// <summary>
	/// Touches the side neighbours of cells that no blow of this splash hit yet, reaching only the
	/// pieces that take splashes (TouchByMatch or TouchByDie), so chips never die of a splash.
	/// </summary>
	public void DoSplashTouch(List<Cell> cells, TouchType type, HashSet<Cell> splash = null)
	{
		splash = splash ?? new HashSet<Cell>();
		splash.UnionWith(cells);
		foreach (var cell in cells.ToList())
			foreach (var side in Sides)
			{
				var n = GetCell(cell.X + side[0], cell.Y + side[1]);
				if (n == null || !n.InActiveArea || cell.HasFence(n) || !splash.Add(n))
					continue;
				var args = new TouchArgs { type = type, source = cell, self = n, splash = splash };
				foreach (var o in n.ToList())
					if ((o.TouchByMatch || o.TouchByDie) && o.Touchable(args))
						o.Touch(args);
			}
	}

	public void OnBoardObjectStateChange(BoardObject obj)
	{
		if (obj.State != BoardObjectState.Idle)
			changing = true;
		// A bomb or a pot runs nothing that takes it off once it broke, so the board does.
		if (obj.State == BoardObjectState.Die && (obj is BoardBomb || obj is BoardPot))
			StartCoroutine(RemoveLater(obj));
	}

	/// <summary>
	/// Counts a piece to its target: delta -1 takes one off (never below zero), +1 gives one back.
	/// </summary>
	public void OnBoardObjectTriggered(BoardObject obj, int delta)
	{
		var target = GetTargetFor(obj);
		if (target == null || delta < 0 && target.amount <= 0)
			return;
		delta = Math.Max(delta, -target.amount);
		target.amount += delta;
		try
		{
			if (OnTargetChange != null)
				OnTargetChange(target, obj, delta);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void OnBoardObjectActivate(BoardObject obj)
	{
		if (OnObjectActivate != null)
			OnObjectActivate(obj);
	}

	private IEnumerator RemoveLater(BoardObject obj)
	{
		yield return new WaitForSeconds(0.3f);
		if (obj)
			obj.Remove(true);
	}

	public void OnBoardCoinObtain(BoardObject obj)
	{
		if (OnCoinObtain != null)
			OnCoinObtain(obj);
	}
}
