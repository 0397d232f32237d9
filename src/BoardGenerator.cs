/*
 * Spawner on a board cell: while its cell holds no solid and the cell's flow check passes, it
 * creates an object picked at random by its WeightPicker and pushes it out. It also shows a box
 * sprite chosen from the picker's object types. On a timer it plays a wind effect: a path is built
 * once from the cells' Ahead links as successive generations of straight lines. Each generation's
 * lines then animate in parallel, one wind object per line, punching solid objects they pass.
 * Reset clears the cached path and restarts the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Linq;
using UGameTools;
using Utils;

public class BoardGenerator : BoardObject
{
    [Serializable]
    class Graphics
    {
        public Sprite Sprite;
        public List<BoardObjectType> Types = new List<BoardObjectType>();
    }

    [SerializeField]
    private List<Graphics> graphics;
    [SerializeField]
    private GameObject wind;

    private List<GameObject> winds;
    private BoardObject lastEmitted;
    private WeightPicker picker;

    private float windTimeout;
    private const float LINE_TIME = 0.5f;
    private WindPath windPath;
    private bool complete;

    private List<GameObject> Winds
    {
        // The serialized wind object itself is slot 0, and GetWind clones further slots on demand.
        get { return this.winds ?? (this.winds = new List<GameObject>() { this.wind }); }
    }

    [Sirenix.OdinInspector.Button]
    private void Sort()
    {
        // Orders entries by type count, largest first, so OnPickerChange, which takes the first
        // match, tries the most specific entry before broader ones.
        this.graphics.Sort((a, b) => { return b.Types.Count - a.Types.Count; });
    }

    public WeightPicker Picker
    {
        get { return this.picker; }
        set
        {
            this.picker = value;
            this.OnPickerChange();
        }
    }

    public bool HasBox { get; private set; }

    public override void Reset(int counter)
    {
        base.Reset(counter);

        foreach (var w in this.Winds)
        {
            this.ResetWind(w);
        }

        this.windPath = null;
        // The first wind is due 2 seconds after a reset, and the path is rebuilt on that wind.
        this.windTimeout = 2;
        this.wind.transform.position = this.transform.position;
        this.complete = false;
    }

    private void OnPickerChange()
    {
        this.HasBox = false;
        this.GetComponent<SpriteRenderer>().sprite = null;
        this.transform.rotation = this.Cell.Ahead1Rotation;

        // A generator whose row equals any area's yMax keeps no box sprite and is not
        // repositioned.
        foreach (var area in this.Board.Areas)
        {
            if (this.Cell.Y == area.yMax) return;
        }

        if (this.Picker == null) return;

        // Centres it on its cell: cell (2, 5) sits at (2.5, 5.5) times Cell.SIZE.
        this.transform.localPosition = new Vector2(this.Cell.X + 0.5f, this.Cell.Y + 0.5f) * Cell.SIZE;

        foreach (var graphic in this.graphics)
        {
            if (this.IsGenerate(graphic.Types)) 
            {
                this.HasBox = true;
                this.GetComponent<SpriteRenderer>().sprite = graphic.Sprite;
                break;
            }
        }
    }

    private bool IsGenerate(IEnumerable<BoardObjectType> types)
    {
        // True only when every listed type has a weight in the picker; an entry with no types
        // matches any picker.
        bool result = true;
        foreach (var type in types)
        {
            result &= this.Picker.Weights.Any(x => x.type == type);
        }

        return result;
    }

    public override void UpdateFalling(float deltaTime)
    {
        try
        {
            if (this.Cell == null || this.Cell.Solid != null) return;

            // The timer reloads to 3 s while the board is changing or to 8 s when idle, then
            // counts down. A wind fires only if the board is idle when the timer expires; DoWind
            // zeroes the timer so the next call reloads it. If the board is busy at expiry, no
            // wind plays and the timer reloads on the next call.
            if (this.windTimeout <= 0)
                this.windTimeout = this.Board.IsChanging ? 3 : 8;

            this.windTimeout -= deltaTime;

            if (this.windTimeout <= 0 && !this.Board.IsChanging)
            {
                this.DoWind();
            }

            var flowCell = this.Cell.GetFlow();

            if (flowCell)
            {
                var weight = this.Picker.GetRandomObject();
                var instance = this.Board.CreateObject(weight.type, this.Cell, weight.counter);
                if (this.complete)
                {
                    // Only after Complete1 are new objects passed to the board's match-avoidance
                    // reset, together with this cell's flow sequence.
                    this.Board.ResetChipsToAvoidMatch(instance, this.picker, this.Cell.GetFlowSequence());
                }
                instance.UpdateFalling(deltaTime);

                // A new object takes the velocity of the previous one while that one is still
                // falling, so consecutive objects move at the same speed.
                if (this.lastEmitted != null && this.lastEmitted.State == BoardObjectState.Fall)
                {
                    instance.velocity = this.lastEmitted.velocity;
                }

                instance.Output(this);
                this.lastEmitted = instance;
            }
        }
        finally
        {
        }
    }

    public void Complete1()
    {
        this.Picker.Complete1();
        this.complete = true;
    }

    public void Complete2()
    {
        this.Picker.Complete2();
    }

    public override void OnCellChange(Cell prev, Cell curr)
    {
        if (this.Cell != null)
        {
            this.Cell.AddAhead((Cell.Direction) this.Counter);
        }
    }

    public override BoardObjectInfo GetInfo()
    {
        BoardObjectInfo info = base.GetInfo();
        info.weights = this.Picker.Weights;
        info.preset = this.Picker.Preset;
        return info;
    }

    private void ResetWind(GameObject w)
    {
        w.SetActive(false);
        w.transform.position = this.transform.position;
    }

    private GameObject GetWind(int index)
    {
        // Fills every missing slot up to the requested index, each clone parented here and hidden
        // at the generator's position.
        if (index >= this.Winds.Count)
        {
            for (var i = this.Winds.Count; i <= index; i++)
            {
                var w = Instantiate(this.wind, this.transform);
                this.ResetWind(w);
                this.Winds.Add(w);
            }
        }

        return this.Winds[index];
    }

    private void DoWind()
    {
        this.windTimeout = 0;
        if (this.windPath == null)
        {
            this.windPath = this.GetPath();
        }

        // A path of one generation or none plays no wind.
        if (this.windPath.Count <= 1)
        {
            return;
        }

        this.StartCoroutine(this.DoWindCoroutine());
    }

    private IEnumerator DoWindCoroutine()
    {
        // Generations play one after another. Afterwards the coroutine waits until the template's
        // particle system has finished, then hides all wind objects.
        this.wind.GetComponent<ParticleSystem>().Clear();
        foreach (var w in this.Winds)
        {
            this.ResetWind(w);
        }

        for (var i = 0; i < this.windPath.Count; i++)
        {
            var generation = this.windPath[i];
            yield return this.DoWindGenerationCoroutine(generation);
        }

        yield return new WaitWhile(this.wind.GetComponent<ParticleSystem>().IsAlive);

        foreach (var w in this.Winds)
        {
            this.ResetWind(w);
        }
    }

    private IEnumerator DoWindGenerationCoroutine(WindGeneration generation)
    {
        for (var i = 0; i < generation.Count; i++)
        {
            var line = generation[i];
            // Line i of a generation uses wind slot i, and all lines start together. The
            // generation then waits LINE_TIME, so the next one begins as these end.
            this.StartCoroutine(this.DoWindLineCoroutine(line, this.GetWind(i)));
        }

        yield return new WaitForSeconds(LINE_TIME);
    }

    private IEnumerator DoWindLineCoroutine(WindLine line, GameObject lineWind)
    {
        lineWind.SetActive(true);
        // Each line lasts LINE_TIME whatever its length: with 5 cells, cell j is reached at 0.1 s
        // times j, and the move to it tweens over 0.1 s.
        var timePerCell = LINE_TIME / line.Count;
        var direction = line.Direction;
        var timeBegin = Time.time;
        var timeEnd = timeBegin + LINE_TIME;

        for (var j = 0; j < line.Count; j++)
        {
            var cell = line[j];
            var cellTime = timeBegin + (j * timePerCell);
            while (Time.time <= cellTime) yield return null;
            lineWind.transform.DOMove(
                this.Board.transform.TransformPoint(cell.Position),
                timePerCell);
            // Solid objects on cells not flagged IsBreakFall are punched along the line's
            // direction, scaled by 2.
            if (cell.Solid && !cell.IsBreakFall)
            {
                cell.Solid.Punch(direction * 2);
            }
        }

        while (Time.time <= timeEnd) yield return null;
    }

    private WindPath GetPath()
    {
        var path = new WindPath();
        // Breadth-first walk. The first generation starts at the generator's cell without
        // including it, and each later generation starts from every cell of the one before. Each
        // kept later line holds at least one cell not yet in the path, so on a finite board the
        // loop ends when a generation yields no line.
        var sources = this.TryGetGeneration(this.Cell, path, false);
        while (sources.Count > 0)
        {
            path.Add(sources);
            var oldSources = sources;
            sources = new WindGeneration();
            foreach (var line in oldSources)
            {
                foreach (var cell in line)
                {
                    sources.AddRange(this.TryGetGeneration(cell, path, true));
                }
            }
        }

        return path;
    }

    class WindLine : IEnumerable<Cell>
    {
        private readonly WindPath path;
        private readonly List<Cell> cells = new List<Cell>();

        public WindLine(WindPath path)
        {
            this.path = path;
        }

        bool HasInTrail(Cell cell)
        {
            return this.path.ContainsCell(cell);
        }

        public override string ToString()
        {
            if (this.cells.Count > 1)
            {
                return $"({this.cells[0].ToString()}:{this.cells[this.cells.Count - 1].ToString()})";
            }

            return this.cells.Count == 1 ? $"({this.cells[0].ToString()})" : "(empty)";
        }

        public bool TryAdd(Cell cell)
        {
            // True means the cell was added: it has a floor and, unless it is the line's first
            // cell, is not already in the path.
            var added = (this.cells.Count == 0 || !this.HasInTrail(cell)) && cell.HasFloor;

            if (added)
            {
                this.cells.Add(cell);
            }

            return added;
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            return this.cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.cells.GetEnumerator();
        }

        public int Count => this.cells.Count;

        public Cell this[int index] => this.cells[index];

        public Vector2 Direction
        {
            // Unit vector from the first cell to the second; zero for lines shorter than two
            // cells.
            get { return this.cells.Count <= 1 ? Vector2.zero : (this.cells[1].Position -this.cells[0].Position).normalized; }
        }
    }

    class WindGeneration : List<WindLine>
    {
        public bool ContainsCell(Cell cell)
        {
            return this.Any(l => l.Contains(cell));
        }
    }

    class WindPath : List<WindGeneration>
    {
        public bool ContainsCell(Cell cell)
        {
            return this.Any(l => l.ContainsCell(cell));
        }
    }

    private WindGeneration TryGetGeneration(Cell source, WindPath path, bool includeSource)
    {
        var result = new WindGeneration();
        foreach (var direction in this.GetAheadDirecttions(source))
        {
            var line = new WindLine(path);
            // With includeSource, the source must pass TryAdd, that is have a floor, or this
            // direction is skipped.
            if (includeSource && !line.TryAdd(source)) continue;
            var cursor = source;
            // Walks straight until the flow turns, a cell lacks a floor or a cell is already in
            // the path.
            while (this.TryMoveTo(ref cursor, direction) && line.TryAdd(cursor))
            {
            }

            // A line needs at least two cells, so a single-cell line is dropped.
            if (line.Count > 1)
                result.Add(line);
        }

        return result;
    }

    private bool TryMoveTo(ref Cell cursor, Vector2 direction)
    {
        Cell next = null;

        if (direction == Vector2.up)
        {
            next = cursor.Top;
        }

        if (direction == Vector2.right)
        {
            next = cursor.Right;
        }

        if (direction == Vector2.down)
        {
            next = cursor.Bottom;
        }

        if (direction == Vector2.left)
        {
            next = cursor.Left;
        }

        if (next == null) return false;

        // Moves only along the cursor's own Ahead links, so a line stops where the flow changes
        // direction.
        if (cursor.Ahead.Contains(next))
        {
            cursor = next;
            return true;
        }

        return false;
    }

    private IEnumerable<Vector2> GetAheadDirecttions(Cell cell)
    {
        // Directions come out in the fixed order up, right, down, left, as exact unit vectors that
        // TryMoveTo compares against.
        if (cell.Ahead.Contains(cell.Top))
        {
            yield return Vector2.up;
        }

        if (cell.Ahead.Contains(cell.Right))
        {
            yield return Vector2.right;
        }

        if (cell.Ahead.Contains(cell.Bottom))
        {
            yield return Vector2.down;
        }

        if (cell.Ahead.Contains(cell.Left))
        {
            yield return Vector2.left;
        }
    }
}
