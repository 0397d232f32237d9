/*
 * Represents a piece on a board cell: it tracks its cell, a counter and a state, and animates
 * swaps, merges, punches and gravity-driven falling. Assigning Cell moves the object between
 * cells' contents, moves the Change subscription for Neighbors to the new cell, then fires
 * OnCellChange and CellChange. Each State change is reported to the parent Board. UpdateFalling
 * advances one fall step along a two-segment path, then either takes the next cell from
 * Cell.GetFlow or lands, goes idle and asks the Board for a match. Reset returns the object to a
 * fresh idle state, and Remove counts targets through Trigger before handing the object to the
 * Board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class BoardObject : MonoBehaviour
{
    /// <summary>
    /// Raised only when Counter actually takes a different value.
    /// </summary>
    public event Action CounterChange;
    public event Action CellChange;

    [SerializeField] public BoardObjectType Type;
    [SerializeField] public bool IsSolid;
    [SerializeField] public bool IsActivable;

    [SerializeField] public bool TouchByMatch;
    [SerializeField] public bool TouchByDie;

    [SerializeField] public bool IsBreakFall;
    [SerializeField] public bool IsBreakMissile;
    [Header("Блокирует ли матч чипов в ячейке, в которой находится")]
    [SerializeField] public bool IsBreakMatch;
    [SerializeField] public bool IsBreakTouch;
    [SerializeField] public bool IsBreakCover;

    [Header("Анимировать перелёт в панель целей")]
    [SerializeField] public bool IsHidden;
    public Sprite FlyImage;
    public Vector2 FlyPosition;

    /// <summary>
    /// Particle systems switched on by OnVFX; Reset deactivates every one of them.
    /// </summary>
    private List<ParticleSystem> activatedVFX = new List<ParticleSystem>();

    public virtual void Awake()
    {
        // Gives the plain "<Type>" name until a cell is assigned; UpdateName then adds the
        // coordinates.
        name = string.Format("<{0}>", Type);
    }

    private int counter;
    private BoardObjectState state;

    public int Counter
    {
        get
        {
            return counter;
        }

        set
        {
            // Assigning the current value raises no CounterChange.
            if (counter != value)
            {
                counter = value;

                if (CounterChange != null)
                {
                    CounterChange();
                }
            }
        }
    }

    public Board Board
    {
        // Looked up from the parent transform on every access, so the object must be parented
        // under a Board for State, Trigger, Remove and falling to work.
        get { return transform.parent.GetComponent<Board>(); }
    }

    private Cell cell;

    public Cell Cell
    {
        get
        {
            return cell;
        }

        set
        {
            // The old cell is captured before the field is overwritten, so OnCellChange receives
            // both the old and the new cell.
            var prev = Cell;
            var curr = value;

            if (cell != null)
            {
                // Unsubscribing before leaving stops Neighbors from firing on changes to a cell
                // the object no longer occupies.
                cell.Change -= Neighbors;
                cell.Remove(this);
            }

            cell = value;

            if (cell != null)
            {
                cell.Add(this);
                cell.Change += Neighbors;
            }

            // Runs once after every move, including a move to null, so subclasses refresh against
            // their new surroundings without waiting for a cell event.
            Neighbors();
            UpdateName();

            OnCellChange(prev, curr);

            if (CellChange != null)
            {
                CellChange();
            }
        }
    }

    private void UpdateName()
    {
        if (cell != null)
            name = string.Format("<{0}: {1}x{2}>", Type.ToString(), cell.X, cell.Y);
        else
            name = string.Format("<{0}>", Type.ToString());
    }

    public BoardObjectState State
    {
        get
        {
            return state;
        }

        set
        {
            // Only a real change is reported, so repeated Idle calls do not notify the Board
            // again.
            if (state != value)
            {
                state = value;
                Board.OnBoardObjectStateChange(this);
            }
        }
    }

    public void Fall()
    {
        try
        {
            // A piece that is already falling returns early. Otherwise leftover transform tweens
            // such as a punch or scale are killed and the scale is restored, so the fall path
            // writes position unopposed.
            if (State == BoardObjectState.Fall)
                return;
            if (Cell == null)
                Debug.LogError("Fall while Cell == null");
            State = BoardObjectState.Fall;
            transform.DOKill();
            transform.localScale = Vector3.one;
        }
        finally { }
    }

    public virtual void Idle()
    {
        State = BoardObjectState.Idle;
    }

    /// <summary>
    /// Rejects a chip-match splash unless TouchByMatch is set, and a chip-die splash unless
    /// TouchByDie is set. It also rejects the touch when any other object listed in args.self has
    /// IsBreakTouch.
    /// </summary>
    public virtual bool Touchable(TouchArgs args)
    {
        try
        {
            if (args.type == TouchType.SplashChipMatch && !TouchByMatch)
                return false;
            if (args.type == TouchType.SplashChipDie && !TouchByDie)
                return false;
            for (var i = 0; i < args.self.Count; i++)
            {
                var other = args.self[i];
                if (other != this && other.IsBreakTouch)
                    return false;
            }
            return true;
        }
        finally { }
    }

    public virtual void Touch(TouchArgs args) { }

    public virtual void Activate() { }

    public virtual void Output(BoardGenerator generator)
    {
        // Fades every sprite in from transparent. Falling with HasBox gives a 0.2 s fade after
        // 0.05 s; not falling with HasBox gives a 0.1 s fade after 0.15 s; without a box there is
        // no delay.
        var fall = velocity != 0;
        foreach (var r in Sprites)
        {
            r.color = new Color(1, 1, 1, 0);
            r.DOFade(1, fall ? 0.2f : 0.1f).SetDelay(generator.HasBox ? fall ? 0.05f : 0.15f : 0f);
        }
    }

    public virtual void Neighbors() { }

    /// <summary>
    /// Pops from half scale to full with an overshoot ease, and uses From to flash brightness from
    /// 1.2 back to its current value.
    /// </summary>
    public virtual void Merged(CellMatch match)
    {
        try
        {
            App.Audio.Play(Sound.bomb_spawn, 0.1f);
            transform.localScale = 0.5f * Vector3.one;
            transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            if (ColorMatrix)
            {
                DOTween
                .To(() =>
                {
                    return ColorMatrix.Brightness;
                }, x =>
                {
                    ColorMatrix.Brightness = x;
                }, 1.2f, 0.3f)
                .From();
            }
        }
        finally { }
    }

    /// <summary>
    /// Once a call with finish true has run, later calls do nothing. Calls with finish false let
    /// the Board count a delta again and again, as the apples obstacle does on each touch.
    /// </summary>
    public void Trigger(bool finish = true, bool countTargets = true, int delta = -1)
    {
        try
        {
            if (!triggered)
            {
                if (finish)
                    triggered = true;
                if (countTargets)
                    Board.OnBoardObjectTriggered(this, delta);
            }
        }
        finally { }
    }

    /// <summary>
    /// Cleared again by Reset.
    /// </summary>
    private bool triggered;

    public void Punch(Vector2 vector)
    {
        StartCoroutine(PunchCoroutine(vector));
    }

    IEnumerator PunchCoroutine(Vector2 vector)
    {
        // A NaN component would write NaN into the position, so such punches are dropped.
        var hasNaN = float.IsNaN(vector.x) || float.IsNaN(vector.y);
        if (hasNaN)
            yield break;
        if (State != BoardObjectState.Idle)
            yield break;
        // Snapping to the cell centre first makes the punch oscillate around the resting spot
        // rather than any leftover offset.
        if (cell)
            transform.localPosition = cell.Position;
        var tween = transform.DOPunchPosition(vector, 0.4f);
        // The punch is abandoned as soon as the state leaves Idle, so it does not fight the
        // position writes in UpdateFalling.
        while (tween.IsActive() && tween.IsPlaying())
        {
            if (State != BoardObjectState.Idle)
            {
                tween.Kill();
                yield break;
            }
            yield return null;
        }
    }

    public YieldInstruction TweenSwap(Cell from, Cell to, bool upside, BoardObjectState finishState = BoardObjectState.Idle)
    {
        return StartCoroutine(TweenSwapCoroutine(from, to, upside, finishState));
    }

    /// <summary>
    /// Moves in two 0.1 s halves through the midpoint, scaling to 1.2 on the upper side or 0.8 on
    /// the lower. Sorter order 1 or -1 draws one swapped piece over the other. Only Idle becomes
    /// Swap, and finishState is applied only if the state is still Swap, so any state set meanwhile
    /// is kept.
    /// </summary>
    IEnumerator TweenSwapCoroutine(Cell from, Cell to, bool upside, BoardObjectState finishState = BoardObjectState.Idle)
    {
        if (State == BoardObjectState.Idle)
            State = BoardObjectState.Swap;
        var scale = upside ? 1.2f : 0.8f;
        var p0 = from.Position;
        var p2 = to.Position;
        // Midpoint of the two cell centres; for example (0,0) and (100,0) give (50,0).
        var p1 = new Vector2((p0.x + p2.x) / 2, (p0.y + p2.y) / 2);
        var sorter = GetComponent<BoardSorter>();
        if (sorter)
            sorter.Order = upside ? 1 : -1;
        transform.localPosition = p0;
        transform.DOScale(scale, 0.1f).SetEase(Ease.OutSine);
        transform.DOLocalMove(p1, 0.1f).SetEase(Ease.InSine);
        yield return new WaitForSeconds(0.1f);
        transform.DOScale(1, 0.1f).SetEase(Ease.InSine);
        transform.DOLocalMove(p2, 0.1f).SetEase(Ease.OutSine);
        yield return new WaitForSeconds(0.1f);
        // Snaps to the exact end position, since the tweens and the WaitForSeconds are timed
        // independently.
        transform.localPosition = p2;
        if (sorter)
            sorter.Order = 0;
        if (State == BoardObjectState.Swap)
            State = finishState;
    }

    /// <summary>
    /// Marks the object Die at once. With tweenColorMatrix it needs a ColorMatrix child and dims
    /// brightness to 0.7 over 0.2 s. It slides to the target over time and shrinks to half in the
    /// last quarter; for time 0.4 the shrink starts at 0.3 s and lasts 0.1 s. On arrival it removes
    /// itself with target counting.
    /// </summary>
    public void MergeTo(Cell to, float time, bool tweenColorMatrix = true)
    {
        try
        {
            State = BoardObjectState.Die;
            if (tweenColorMatrix)
            {
                DOTween
                .To(() =>
                {
                    return ColorMatrix.Brightness;
                }, x =>
                {
                    ColorMatrix.Brightness = x;
                }, 0.7f, 0.2f);
            }
            transform.DOScale(0.5f, time / 4).SetDelay(time / 4 * 3);
            transform
            .DOLocalMove(to.Position, time)
            .SetEase(Ease.OutSine)
            .OnComplete(() =>
            {
                Remove(true);
            });
        }
        finally { }
    }

    /// <summary>
    /// True only for a Rocket paired with a Rocket, Bomb, Missile or Color; every other pairing and
    /// null return false.
    /// </summary>
    public bool HasMergeAnimation(BoardObject other)
    {
        if (other == null)
            return false;
        switch (Type)
        {
            case BoardObjectType.Rocket: {
                    if (other.Type == BoardObjectType.Rocket)
                        return true;
                    if (other.Type == BoardObjectType.Bomb)
                        return true;
                    if (other.Type == BoardObjectType.Missile)
                        return true;
                    if (other.Type == BoardObjectType.Color)
                        return true;
                    break;
                }
        }
        return false;
    }

    /// <summary>
    /// Stops coroutines and tweens and zeroes the fall speed. It restores the short start timer,
    /// sets Idle and the counter (each notifying only if changed) and clears triggered. It also
    /// resets the transform and colour matrix and hides every activated VFX.
    /// </summary>
    public virtual void Reset(int counter)
    {
        try
        {
            StopAllCoroutines();
            velocity = 0;
            timer = 0.01f;
            State = BoardObjectState.Idle;
            Counter = counter;
            triggered = false;
            transform.DOKill();
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            if (ColorMatrix)
            {
                DOTween.Kill(ColorMatrix);
                ColorMatrix.Brightness = 0;
                ColorMatrix.Saturation = 0;
            }

            foreach (var ps in activatedVFX)
            {
                ps.gameObject.SetActive(false);
            }
        }
        finally { }
    }

    public virtual void OnCellChange(Cell prev, Cell curr) { }

    public virtual void Added() { }

    /// <summary>
    /// Trigger runs before RemoveObject so the target is counted while the object still belongs to
    /// the Board. With countTargets false nothing is counted, but the object still becomes
    /// triggered, so later Trigger calls are ignored.
    /// </summary>
    public virtual void Remove(bool countTargets = true)
    {
        try
        {
            StopAllCoroutines();
            Trigger(true, countTargets);
            Board.RemoveObject(this);
        }
        finally { }
    }

    public virtual void OnVFX(string vfxname)
    {
        // Includes inactive children so disabled effect objects can be found and switched on; the
        // union keeps the list free of duplicates across calls.
        var particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        var named = particleSystems.Where(ps => ps.gameObject.name == vfxname);
        activatedVFX = activatedVFX.Union(named).ToList();
        foreach (var ps in named)
        {
            ps.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// This and the ColorMatrix, Sorter and Sprites lookups run on every access.
    /// </summary>
    public Animator Animator
    {
        get
        {
            return GetComponentInChildren<Animator>();
        }
    }

    public ColorMatrix ColorMatrix
    {
        get
		{
            return GetComponentInChildren<ColorMatrix>();
        }
    }

    public BoardSorter Sorter
    {
        get
		{
            return GetComponent<BoardSorter>();
        }
    }

    public SpriteRenderer[] Sprites
    {
        get
		{
            return GetComponentsInChildren<SpriteRenderer>();
        }
    }

    private BoardFrame boardFrame;
    public BoardFrame BoardFrame
    {
        get
		{
            // Cached after the first lookup that finds a frame; a null result is looked up again
            // next time.
            return boardFrame = boardFrame ?? GetComponentInChildren<BoardFrame>();
        }
    }

    /// <summary>
    /// Needs a Cell.
    /// </summary>
    public virtual BoardObjectInfo GetInfo()
    {
        var info = new BoardObjectInfo();
        info.x = Cell.X;
        info.y = Cell.Y;
        info.type = Type;
        info.counter = counter;
        return info;
    }
    // Fall movement

    private const float ACCELERATION = 3000;
    /// <summary>
    /// In position units per second and per second squared; from rest the cap of 1400 is reached
    /// after about 0.47 s.
    /// </summary>
    private const float MAX_VELOCITY = 1400;

    /// <summary>
    /// Also read by Output, where a non-zero value picks the falling fade timings.
    /// </summary>
    [HideInInspector] public float velocity;

    private Vector2 from;
    /// <summary>
    /// Equal to the midpoint for a straight step. For a portal step they lie half a cell past the
    /// exit and half a cell before the entry, so the piece leaves through one side and comes in
    /// from the other.
    /// </summary>
    private Vector2 middle1, middle2;
    private Vector2 to;
    private float distancePassed;
    private float distanceTotal;

    /// <summary>
    /// Each call runs three phases: advance the current step, stop unless the step is done or the
    /// object is idle, then choose the next cell or land.
    /// </summary>
    public virtual void UpdateFalling(float deltaTime)
    {
        try
        {
            // Only solid objects that occupy a cell fall.
            if (!IsSolid || Cell == null)
                return;
            if (State == BoardObjectState.Fall)
            {
                // Example: at 0.016 s per frame from rest, velocity becomes 48 and the piece
                // covers about 0.77 units.
                velocity += ACCELERATION * deltaTime;
                velocity = Math.Min(velocity, MAX_VELOCITY);
                distancePassed += velocity * deltaTime;
                var proportion = distancePassed / distanceTotal;
                // Zeroing both marks the step as done for the check below (0 >= 0). This frame
                // still uses the proportion computed above, which can exceed 1, so LerpUnclamped
                // can place the piece slightly past the target.
                if (proportion >= 1)
                    distancePassed = distanceTotal = 0;
                // The first half runs from the start to middle1 at double rate and the second from
                // middle2 to the target; for example, proportion 0.75 sits halfway between middle2
                // and the target.
                transform.localPosition = proportion < 0.5f ? Vector2.LerpUnclamped(from, middle1, proportion * 2) : Vector2.LerpUnclamped(middle2, to, (proportion - 0.5f) * 2);
            }
        }
        finally { }
        try
        {
            // Idle objects look for a cell to fall into on every frame; falling objects do so only
            // between steps.
            var stepDone = State == BoardObjectState.Idle || State == BoardObjectState.Fall && distancePassed >= distanceTotal;
            if (!stepDone)
                return;
        }
        finally { }
        try
        {
            var next = Cell.GetFlow();
            if (next)
            {
                // Gives a 0.01 s pause before an idle or freshly landed piece starts falling.
                // Mid-fall the timer is already at or below zero, so steps chain without a pause.
                if (timer > 0)
                {
                    timer -= deltaTime;
                    return;
                }
                try
                {
                    // Portal flag and direction are read from the cell being left, before Cell is
                    // reassigned.
                    var portal = Cell.HasPortalInput;
                    var direction = Cell.Ahead1Direction;
                    Cell = next;
                    // Starting from the current position rather than the old cell centre carries
                    // any overshoot smoothly into the next step.
                    from = transform.localPosition;
                    to = Cell.Position;
                    middle1 = (to + from) / 2;
                    middle2 = middle1;
                    distancePassed = 0;
                    // Every step, portal steps included, covers one cell size of path distance.
                    distanceTotal = Cell.SIZE;
                    if (portal)
                    {
                        middle1 = from + direction / 2 * Cell.SIZE;
                        middle2 = to - direction / 2 * Cell.SIZE;
                        distanceTotal = Cell.SIZE;
                    }
                    // Only an idle piece switches to Fall; mid-fall the state stays Fall and
                    // velocity keeps building across steps.
                    if (State == BoardObjectState.Idle)
                        Fall();
                }
                finally { }
            }
            else
            {
                // No flow target while falling means the piece has landed.
                if (State == BoardObjectState.Fall)
                {
                    try
                    {
                        transform.localPosition = Cell.Position;
                        Idle();
                        velocity = 0;
                        timer = 0.01f;
                        // A match on landing is queued on the Board. Otherwise the piece bounces
                        // with an 8-unit punch along the direction of its last path segment.
                        var match = Board.FindMatch(Cell);
                        if (match != null)
                            Board.Enqueue(match);
                        else
                            Punch(8 * (to - middle2).normalized);
                    }
                    finally { }
                }
            }
        }
        finally { }
    }

    private float timer = 0.01f;
}
