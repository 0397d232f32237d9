/*
 * Models one board square that holds a stack of board objects and exposes the flow, fall, swap,
 * match and touch rules that depend on what it holds. Each cell links to other cells through
 * ahead/aback lists built by AddAhead, and those lists drive GetFlow, IsStableCeil and the fence
 * checks in CanTransit. Adding or removing objects through Add, Remove or Clear raises Change and
 * bumps generation counters. The cached queries and transit checks compare their stored
 * generations against these counters. Purge resets a cell to its empty, fully-enabled state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Acts as a list of BoardObjects and can be sorted row by row; enumerating a cell yields its
/// objects from last to first.
/// </summary>
public class Cell : IComparable<Cell>, IList<BoardObject>
{
	public event Action Change;
	public Board Board {get; private set;}
	public int X { get; private set; }
	public int Y { get; private set; }
	public Vector2 Position { get; private set; }
	public bool CanInputSwipe { get; set; } = true;
	public bool CanInputActivate { get; set; } = true;

	public Cell Top => this.Board.GetCell(this.X, this.Y + 1);
	public Cell Bottom => this.Board.GetCell(this.X, this.Y - 1);
	public Cell Left => this.Board.GetCell(this.X - 1, this.Y);
	public Cell Right => this.Board.GetCell(this.X + 1, this.Y);

	public bool InArea(Rect area)
	{
		return area.Contains(new Vector2(this.X, this.Y));
	}

    public bool InActiveArea
    {
        get { return this.InArea(Board.Area); }
    }

    /// <summary>
    /// Bumped only by content changes that can alter passability (non-solid, non-highlight objects)
    /// and by Clear; transit cache entries record it for both ends of a move.
    /// </summary>
    private int transitCacheGeneration = 1;
    private Dictionary<Cell, CanTransitCacheEntry> transitCache =
        new Dictionary<Cell, CanTransitCacheEntry>();

    /// <summary>
    /// Width of a cell in position units; Position places each cell at its center, so x = 2 gives 2
    /// * 112 + 56 = 280.
    /// </summary>
    public const int SIZE = 112;

    public Cell(Board board, int x, int y)
    {
        this.Board = board;
        X = x;
        Y = y;

        Position = new Vector2(x * SIZE + 56, y * SIZE + 56);

        // Prepare cache
        this.solidCache = new CachedProperty<BoardObject>(this, () =>
            {
                for (int j = 0; j < this.objects.Count; j++)
                {
                    BoardObject obj = this.objects[j];
                    if (obj.IsSolid) return obj;
                }
                return null;
            });

        this.hasTypeCache = new CachedFunc<bool, BoardObjectType>(this, (type) =>
            {
                for (int j = 0; j < this.objects.Count; j++)
                {
                    BoardObject obj = this.objects[j];
                    if (obj.Type == type) return true;
                }
                return false;
            });

        this.hasPortalInputCache = new AnyObjCachedProperty(this,
            o => o.Type == BoardObjectType.Portal && o.Counter > 0);

        this.hasPortalOutputCache = new AnyObjCachedProperty(this,
            o => o.Type == BoardObjectType.Portal && o.Counter < 0);

        this.isBreakFallCache = new AnyObjCachedProperty(this,
            o => o.IsBreakFall);

        this.isBreakMatchCache = new AnyObjCachedProperty(this,
            o => o.IsBreakMatch);

        this.isBreakMatchUndyingCache = new AnyObjCachedProperty(this,
            o => o.IsBreakMatch && o.State != BoardObjectState.Die);

        this.isBreakMissileCache = new AnyObjCachedProperty(this,
            o => o.IsBreakMissile);

        this.isBreakTouchCache = new AnyObjCachedProperty(this,
            o => o.IsBreakTouch);

        this.isBreakCoverCache = new AnyObjCachedProperty(this,
            o => o.IsBreakCover);

        // Must run after every cache field above is assigned, because Purge calls Purge on each of
        // them.
        Purge();
    }

    /// <summary>
    /// Sum of axis distances, for example (1,2) and (4,0) give 3 + 2 = 5.
    /// </summary>
    public static int Manhattan(Cell c1, Cell c2)
    {
        return Mathf.Abs(c1.X - c2.X) + Mathf.Abs(c1.Y - c2.Y);
    }

    /// <summary>
    /// Returns the cell to its initial state: no objects, no flow links, generations reset to 1,
    /// empty caches and both input flags enabled. Clear runs first so objects are unsubscribed and
    /// Change is raised before the links are dropped.
    /// </summary>
    public void Purge()
    {
        Clear();

        ahead.Clear();
        aback.Clear();

        aheadDiag.Clear();
        abackDiag.Clear();

        cacheGeneration = 1;
        transitCacheGeneration = 1;
        transitCache.Clear();
        solidCache.Purge();
        hasTypeCache.Purge();
        this.hasPortalInputCache.Purge();
        this.hasPortalOutputCache.Purge();
        this.isBreakFallCache.Purge();
        this.isBreakMatchCache.Purge();
        this.isBreakMatchUndyingCache.Purge();
        this.isBreakMissileCache.Purge();
        this.isBreakTouchCache.Purge();
        this.isBreakCoverCache.Purge();
        
        CanInputSwipe = true;
        CanInputActivate = true;
    }

    /// <summary>
    /// Wraps a parameterless query over the cell's objects; Get runs the getter when its own
    /// generation is not above the cell's cacheGeneration.
    /// </summary>
    private class CachedProperty<T>
    {
        private readonly Cell cell;
        private readonly Func<T> getter;

        private int cacheGeneration = 0; // 비교 대상인 내부 cacheGeneration
        private T cache = default(T); // 결과 캐시

        public CachedProperty(Cell cell, Func<T> getter)
        {
            this.cell = cell;
            this.getter = getter;
        }

        public T Get()
        {
            if (this.cacheGeneration <= this.cell.cacheGeneration)
            {
                cache = this.getter();
            }

            return cache;
        }

        public void Purge()
        {
            this.cacheGeneration = 0;
        }
    }

    /// <summary>
    /// Boolean query that is true as soon as any object in the cell satisfies the checker, scanning
    /// in list order.
    /// </summary>
    private class AnyObjCachedProperty : CachedProperty<bool>
    {
        public AnyObjCachedProperty(Cell cell, Func<BoardObject, bool> checker)
            : base(cell, () =>
                {
                    for (int j = 0; j < cell.objects.Count; j++)
                    {
                        BoardObject obj = cell.objects[j];
                        if (checker(obj)) return true;
                    }
                    return false;
                })
        {
        }
    }

    /// <summary>
    /// Per-argument query whose entries are tagged with the cell's cacheGeneration; a stored result
    /// is returned only when its tag equals the current generation.
    /// </summary>
    private class CachedFunc<TResult, TArg>
    {
        private readonly Cell cell;
        private readonly Func<TArg, TResult> func;

        private struct CacheEntry
        {
            public int generation;
            public TResult result;
        }
        private Dictionary<TArg, CacheEntry> resultCache =
            new Dictionary<TArg, CacheEntry>();

        public CachedFunc(Cell cell, Func<TArg, TResult> func)
        {
            this.cell = cell;
            this.func = func;
        }

        public TResult Get(TArg arg)
        {
            CacheEntry entry;
            if (this.resultCache.TryGetValue(arg, out entry))
            {
                if (entry.generation == this.cell.cacheGeneration)
                {
                    return entry.result;
                }
            }
            else
            {
                entry = default(CacheEntry);
                this.resultCache[arg] = entry;
            }

            TResult result = this.func(arg);
            entry.result = result;
            entry.generation = this.cell.cacheGeneration;
            return result;
        }

        public void Purge()
        {
            this.resultCache.Clear();
        }
    }

    /// <summary>
    /// Flags can be combined, so one cell can flow in several directions at once, for example
    /// Bottom | Left.
    /// </summary>
    [Flags]
	public enum Direction
	{
		None = 0,
		Top = 1 << 0,
		Right = 1 << 1,
		Bottom = 1 << 2,
		Left = 1 << 3,
	}

    /// <summary>
    /// Bumped on every content change and on counter changes of contained objects, because portal
    /// input and output depend on Counter.
    /// </summary>
    private int cacheGeneration = 1;
    private List<BoardObject> tmpList = new List<BoardObject>();
	private List<Cell> ahead = new List<Cell>();
	private List<Cell> aback = new List<Cell>();

	private List<Cell> aheadDiag = new List<Cell>();
	private List<Cell> abackDiag = new List<Cell>();

    private CachedProperty<BoardObject> solidCache;
    private CachedFunc<bool, BoardObjectType> hasTypeCache;
    private CachedProperty<bool> hasPortalInputCache;
    private CachedProperty<bool> hasPortalOutputCache;
    private CachedProperty<bool> isBreakFallCache;
    private CachedProperty<bool> isBreakMatchCache;
    private CachedProperty<bool> isBreakMatchUndyingCache;
    private CachedProperty<bool> isBreakMissileCache;
    private CachedProperty<bool> isBreakTouchCache;
    private CachedProperty<bool> isBreakCoverCache;

	/// <summary>
	/// Last value passed to AddAhead(Direction); only Ahead1Direction reads it.
	/// </summary>
	private Direction direction;

	/// <summary>
	/// Step from this cell to its first ahead cell. The default (0, -1) means downward flow until
	/// AddAhead sets it.
	/// </summary>
	private int dx;
	private int dy = -1;


    /**
	 * 입력할 수 있는 블럭이 있는 지
	 */
	public BoardObject Solid
	{
		get
		{
            return solidCache.Get();
		}
	}

    /**
	 * 해당 타입 오브젝트가 하나라도 있는 지
	 */
	public bool HasType(BoardObjectType type)
	{
        return hasTypeCache.Get(type);
	}

	/**
	 * 바닥이 있는 지
	 */
	public bool HasFloor => HasType(BoardObjectType.Floor);
	public bool HasGenerator => HasType(BoardObjectType.Generator);
	public bool HasCover => HasType(BoardObjectType.Cover);
    public bool HasPortal => HasType(BoardObjectType.Portal);
    public bool HasPortalInput => hasPortalInputCache.Get();
    public bool HasPortalOutput => hasPortalOutputCache.Get();


    /**
	 * 입력할 수 있는 블럭이 있는 지, 입력 가능 여부와 관련없이.
	 */
	public bool HasActivable
	{
		get { return this.Solid && this.Solid.IsActivable; }
	}

    public bool IsBreakFall => isBreakFallCache.Get();
    public bool IsBreakMatch => isBreakMatchCache.Get();
    public bool IsBreakMatchUndying => isBreakMatchUndyingCache.Get();
    public bool IsBreakMissile => isBreakMissileCache.Get();
    public bool IsBreakTouch => isBreakTouchCache.Get();
    public bool IsBreakCover => isBreakCoverCache.Get();

    /**
     * 룬이 낙하하도록 설정된 셀
     */
    public bool IsRuneCatcher
	{
		// True for a floored cell whose first ahead cell has no floor, so pieces stop here, unless
		// the cell feeds a portal.
		get { return HasFloor && !Ahead1.HasFloor && !HasPortalInput; }
	}

    /**
     * other위에 사이에 펜스가 있는 지를 확인한다.
     */
    public bool HasFence(Cell other)
    {
        // A fence object is shared by the two cells it separates, so finding one of this cell's
        // fences inside other means a fence lies between them.
        for (int j = 0; j < objects.Count; j++)
        {
            BoardObject obj = objects[j];
            if (obj.Type != BoardObjectType.Fence) continue;
            if (other.Contains(obj)) return true;
        }
        return false;
    }

	/// <summary>
	/// Adds neighbours in the fixed order Top, Right, Bottom, Left, so with Bottom | Left the first
	/// ahead (Ahead1) is the bottom cell.
	/// </summary>
	public void AddAhead(Direction direction)
	{
		this.direction = direction;
		AddAheadIf(direction, Direction.Top, this.Top);
		AddAheadIf(direction, Direction.Right, this.Right);
		AddAheadIf(direction, Direction.Bottom, this.Bottom);
		AddAheadIf(direction, Direction.Left, this.Left);
	}

	private void AddAheadIf(Direction direction, Direction dir, Cell cell)
	{
		if ((direction & dir) != 0) AddAhead(cell);
	}

	public void AddAhead(Cell cell)
	{
		// Ignores duplicates, so the aback list of the other cell also never gains this cell
		// twice.
		if (this.ahead.Contains(cell)) return;

		this.ahead.Add(cell);
		cell.aback.Add(this);

		int dx = cell.X - this.X;
		int dy = cell.Y - this.Y;
		// Only the first ahead cell defines dx/dy, which the Flow* properties use as the local
		// down direction.
		if (this.ahead.Count == 1)
		{
			this.dx = dx;
			this.dy = dy;
		}

		// 일직선이었을 때, 대각선으로 얻을 경우가 있다.
		if (dx == 0 || dy == 0)
		{
			// For a straight step the two cells flanking the target are diagonal candidates. From
			// (3,5) flowing to (3,4), dx = 0 and dy = -1, giving diag1 = (2,4) and diag2 = (4,4).
			Cell diag1 = this.Board.GetCell(cell.X + dy, cell.Y + dx); // 시계
			Cell diag2 = this.Board.GetCell(cell.X - dy, cell.Y - dx); // 반시계

			if (!aheadDiag.Contains(diag1))
			{
				aheadDiag.Add(diag1);
				diag1.abackDiag.Add(this);
			}
			if (!aheadDiag.Contains(diag2))
			{
				aheadDiag.Add(diag2);
				diag2.abackDiag.Add(this);
			}
		}
	}

    public Cell Ahead1 =>
        this.ahead.Count > 0 ? this.ahead[0] : null;

	public Quaternion Ahead1Rotation {
		get {
			float angle = 0f;
			// Angle follows the first ahead cell; a cell whose Ahead1 matches no neighbour
			// inherits the rotation of its first aback cell, or gets 0 if it has none.
			if (this.Ahead1 == this.Bottom) angle = 0f;
			else if(this.Ahead1 == this.Top) angle = 180f;
			else if(this.Ahead1 == this.Left) angle = 270f;
			else if(this.Ahead1 == this.Right) angle = 90f;
			else {
				if(this.aback.Count > 0) {
					return this.aback[0].Ahead1Rotation;
				}
			}
			return Quaternion.Euler(0f, 0f, angle);
		}
	}
	
	public Vector2 Ahead1Direction {
		get {
			// Only a single flag maps to a vector; combined flags or None give Vector2.zero.
			if(this.direction == Direction.Bottom) return Vector2.down;
			if(this.direction == Direction.Top) return Vector2.up;
			if(this.direction == Direction.Right) return Vector2.right;
			if(this.direction == Direction.Left) return Vector2.left;
			return Vector2.zero;
		}
	}

	public IEnumerable<Cell> Ahead
	{
		get { return this.ahead; }
	}

	public IEnumerable<Cell> Aback
	{
		get { return this.aback; }
	}

	public Cell FlowLeft
	{
		// Side cell relative to flow; for downward flow (dx 0, dy -1) FlowLeft is (X+1, Y) and
		// FlowRight is (X-1, Y).
		get { return this.Board.GetCell(this.X - this.dy, this.Y + this.dx); }
	}

	public Cell FlowRight
	{
		get { return this.Board.GetCell(this.X + this.dy, this.Y - this.dx); }
	}

	public Cell FlowDownLeft
	{
		// Diagonal below-side cells; for downward flow FlowDownLeft is (X+1, Y-1) and
		// FlowDownRight is (X-1, Y-1).
		get { return this.Board.GetCell(this.X + this.dx - this.dy, this.Y + this.dy + this.dx); }
	}

	public Cell FlowDownRight
	{
		get { return this.Board.GetCell(this.X + this.dx + this.dy, this.Y + this.dy - this.dx); }
	}
	
	static bool CanTransit(Cell from, Cell to)
	{
		// The target needs a floor, and neither end may block falling.
		if (!to.HasFloor) return false;
        if (from.IsBreakFall || to.IsBreakFall) return false;
		// Generators and portal inputs feed only straight ahead, never diagonally.
		if((from.HasGenerator || from.HasPortalInput) && from.aheadDiag.Contains(to)) return false;
		// With a fence at either end, a diagonal move is allowed when one of the two L-shaped
		// routes is open: via the flow-side cell or via Ahead1. Any other move is blocked when a
		// fence is shared between the cells.
		if (from.HasType(BoardObjectType.Fence) || to.HasType(BoardObjectType.Fence))
		{
			if (to == from.FlowDownLeft)
			{
				return
					from.CanTransitTo(from.FlowLeft) && from.FlowLeft.CanTransitTo(from.FlowDownLeft) ||
					from.CanTransitTo(from.Ahead1) && from.Ahead1.CanTransitTo(from.FlowDownLeft);
			}
			if (to == from.FlowDownRight)
			{
				return
					from.CanTransitTo(from.FlowRight) && from.FlowRight.CanTransitTo(from.FlowDownRight) ||
					from.CanTransitTo(from.Ahead1) && from.Ahead1.CanTransitTo(from.FlowDownRight);
			}
			return !from.HasFence(to);
		}
		return true;
	}

    /// <summary>
    /// Records the transitCacheGeneration of both cells at the time the result was computed; Actual
    /// is true only if neither has changed since.
    /// </summary>
    private struct CanTransitCacheEntry
    {
        public int cacheGenerationFrom;
        public int cacheGenerationTo;
        public bool cacheResult;

        public CanTransitCacheEntry(int cacheGenerationFrom, int cacheGenerationTo, bool cacheResult)
        {
            this.cacheGenerationFrom = cacheGenerationFrom;
            this.cacheGenerationTo = cacheGenerationTo;
            this.cacheResult = cacheResult;
        }

        public bool Actual(Cell from, Cell to)
        {
            return this.cacheGenerationFrom == from.transitCacheGeneration
                && this.cacheGenerationTo == to.transitCacheGeneration;
        }
    }

    private bool CanTransitTo(Cell destination)
    {
        CanTransitCacheEntry entry;

        bool hasEntry = this.transitCache.ContainsKey(destination);
        if (hasEntry)
        {
            entry = this.transitCache[destination];
            if (entry.Actual(this, destination))
                return entry.cacheResult;
        }
        else
        {
            entry = new CanTransitCacheEntry();
            this.transitCache[destination] = entry;
        }

        // 캐시가 없으면,
        bool result = CanTransit(this, destination);
        entry.cacheGenerationFrom = this.transitCacheGeneration;
        entry.cacheGenerationTo = destination.transitCacheGeneration;
        entry.cacheResult = result;

        return CanTransit(this, destination);
    }

    private void OnContentChange(BoardObject item)
    {
        // Solid pieces and highlights do not affect passability, so only other objects invalidate
        // transit results. Every change bumps cacheGeneration and notifies listeners.
        if (!item.IsSolid && item.Type != BoardObjectType.Highlight)
        {
            ++this.transitCacheGeneration;
        }
        ++cacheGeneration;
        if (Change != null) Change();
    }

	public bool CanSwap(Cell cell)
	{
        // Both cells must be connected, floored and inside the active area, and any solid in
        // either must be Idle; an empty cell counts as swappable.
        return
            CanTransitTo(cell) &&
            this.HasFloor && cell.HasFloor &&
            this.InActiveArea && cell.InActiveArea &&
            (this.Solid == null || this.Solid.State == BoardObjectState.Idle) &&
            (cell.Solid == null || cell.Solid.State == BoardObjectState.Idle);
	}

	public bool CanActivate()
	{
		return HasFloor && this.InActiveArea && !IsBreakFall && !IsBreakMatch;
	}
	
	/// <summary>
	/// A piece can fall only into an existing, floored, empty cell it can transit to.
	/// </summary>
	bool CanFall(Cell cell)
	{
        return
            cell != null &&
            cell.Solid == null &&
            cell.HasFloor &&
            CanTransitTo(cell);
	}

	public Cell GetFlow()
	{
		// Straight ahead cells are tried first in insertion order; a diagonal is taken only if
		// every straight option fails and the diagonal target is a stable ceiling.
		for (int j = 0; j < this.ahead.Count; j++)
		{
			var ahead = this.ahead[j];
			if (this.CanFall(ahead)) return ahead;
		}
		for (int j = 0; j < this.aheadDiag.Count; j++)
		{
			var ahead = this.aheadDiag[j];
			if (this.CanFall(ahead))
			{
				if (ahead.IsStableCeil(this))
				{
					return ahead;
				}
			}
		}

		return null;
	}

    /// <summary>
    /// Lazily yields this cell, then each next flow target, until GetFlow returns null.
    /// </summary>
    public IEnumerable<Cell> GetFlowSequence()
    {
        Cell cursor = this;

        while(cursor != null)
        {
            yield return cursor;
            cursor = cursor.GetFlow();
        }
    }

	/// <summary>
	/// Checks that no other source will fill this cell before self does. A straight or diagonal
	/// feeder that can reach it and holds a solid, has a generator, or is itself unstable makes it
	/// unstable. Meeting self among the diagonal feeders ends the check with true, because straight
	/// feeders were already cleared.
	/// </summary>
	private bool IsStableCeil(Cell self)
	{
		for (int j = 0; j < this.aback.Count; j++)
		{
			var aback = this.aback[j];
			if (! aback.CanTransitTo(this)) continue;
			if (aback.Solid || aback.HasGenerator || !aback.IsStableCeil(self)) return false;
		}
		for (int j = 0; j < this.abackDiag.Count; j++)
		{
			var aback = this.abackDiag[j];
			if (! aback.CanTransitTo(this)) continue;
			if (aback == self) return true;
			if (aback.Solid || aback.HasGenerator || !aback.IsStableCeil(self)) return false;
		}
		return true;
	}

	public bool IsMatch(Cell cell, bool pending)
	{
		if (this == cell) return false;
        if (this.Solid == null) return false;

        return IsMatch(cell, pending, this.Solid.GetInfo());
	}

    /// <summary>
    /// The solid's info is passed separately so the source can be tested as if Idle. Its type, area
    /// and break flags still apply. The target is checked with its real state, and then the
    /// counters must be equal.
    /// </summary>
    public bool IsMatch(Cell cell, bool pending, BoardObjectInfo solid)
    {
        if (this == cell) return false;
        if (solid == null) return false;

        if (!this.IsMatchable(pending, solid.type, BoardObjectState.Idle))
            return false;
        if (!cell.IsMatchable(pending)) return false;
        // 뒤 검사가 Cell인데, solid는 write에 대해 보호하지 않는다. 때문에 최선의 검증이다.
        return solid.counter == cell.Solid.Counter;
    }

    /**
     * 래퍼 연산자로 일단 캐시를 보호한다.
     */
    private bool IsMatchable(bool pending)
    {
        BoardObject solid = this.Solid;
        if (solid == null) return false;
        return IsMatchable(pending, solid.Type, solid.State);
    }

	/// <summary>
	/// Only chips inside the active area match. With pending, a falling chip also counts, and only
	/// non-dying match breakers block; otherwise any match breaker blocks.
	/// </summary>
	private bool IsMatchable(bool pending, BoardObjectType solidType, BoardObjectState solidState)
	{
		if (!this.InActiveArea) return false;
		if (solidType != BoardObjectType.Chip) return false;
		if (solidState != BoardObjectState.Idle)
		{
			if (!pending || solidState != BoardObjectState.Fall) return false;
		}

        if (pending)
        {
            if (this.IsBreakMatchUndying) return false;
        }
        else
        {
            if (this.IsBreakMatch) return false;
        }

        return true;
	}

	public void Touch(TouchArgs args)
	{
		this.Touch(args.type, args.source, args.match, args.splash, cover: args.cover);
	}

	public void Touch(TouchType type, Cell source = null, CellMatch match = null, HashSet<Cell> splash = null, bool cover = false)
	{
		if (!this.InActiveArea) return;

		// A touch coming from a covered cell is treated as covered.
		if (source) cover |= source.HasCover;
		var args = new TouchArgs() { type = type, source = source, match = match, self = this, splash = splash, cover = cover };
		
        // Reuses tmpList when it is free; a nested Touch while it is still in use gets its own
        // list. Objects are snapshotted before touching so Touch handlers can add or remove
        // objects safely.
        List<BoardObject> tmpObjects
            = this.tmpList.Count == 0 ? this.tmpList : new List<BoardObject>();

        var items = this.objects.Where(o => o.Touchable(args));
        tmpObjects.AddRange(items);

        for (int k = 0; k < tmpObjects.Count; k++)
            tmpObjects[k].Touch(args);
        tmpObjects.Clear();
	}


    public bool IsReadOnly => false;

	/// <summary>
	/// Orders by row, then column: (1,2) versus (3,2) gives -2, so (1,2) sorts first.
	/// </summary>
	int IComparable<Cell>.CompareTo(Cell other)
	{
		if(this.Y != other.Y) return this.Y - other.Y;
		return this.X - other.X;
	}
	
	private List<BoardObject> objects = new List<BoardObject>();

    public int Count => this.objects.Count;


    public BoardObject this[int index] { get => this.objects[index]; set => this.objects[index] = value; }

    public void Clear()
	{
		// Handlers must be detached before the list is emptied, or removed objects would keep
		// bumping this cell's generation.
		foreach(var o in this.objects)
		{
			o.CounterChange -= Item_CounterChange;
		}
		this.objects.Clear();
        // Wrapping on overflow is acceptable here, because generations are compared only for
        // equality.
        unchecked { ++transitCacheGeneration; }
        if (Change != null) Change();
	}

	public bool Contains(BoardObject item)
	{
		return this.objects.Contains(item);
    }

	public void CopyTo(BoardObject[] array, int arrayIndex)
	{
		this.objects.CopyTo(array, arrayIndex);
	}

	public void Add(BoardObject item)
	{
		this.objects.Add(item);
        // Subscribes so counter changes refresh counter-dependent queries such as portal input and
        // output.
        item.CounterChange += Item_CounterChange;
        this.OnContentChange(item);
	}

    private void Item_CounterChange()
    {
        ++this.cacheGeneration;
    }

    public bool Remove(BoardObject item)
	{
		bool result = this.objects.Remove(item);
        if (result)
        {
            this.OnContentChange(item);
        }
        item.CounterChange -= Item_CounterChange;
		return result;
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return this.GetEnumerator();
	}

	public IEnumerator<BoardObject> GetEnumerator()
	{
		// Walks from last to first and rechecks the bounds each step, so removing the current item
		// during enumeration does not skip items or index past the end.
		int i = this.objects.Count - 1;
		while(i >= 0 && i < this.objects.Count)
		{
			yield return this.objects[i--];
		}
    }


	/// <summary>
	/// Lets a cell be tested like a bool, as in "if (source)", true whenever the reference is
	/// non-null.
	/// </summary>
	public static implicit operator bool(Cell cell) { return !(cell == null); }

	public override string ToString()
	{
		return $"<Cell x:{X}, y:{Y}>";
	}

    public string DebugContents()
    {
        // Object names, one per line, in enumeration order (last added first).
        return string.Join("\n", this.Select(o => o.gameObject.name).ToArray());
    }

    public int IndexOf(BoardObject item)
    {
        return objects.IndexOf(item);
    }

    public void Insert(int index, BoardObject item)
    {
        objects.Insert(index, item);
    }

    public void RemoveAt(int index)
    {
        objects.RemoveAt(index);
    }
}
