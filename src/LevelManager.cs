/*
 * Runs one level of a match-board game. OpenLevel resets the per-level counters, returns earlier
 * boards to a pool, and builds one Board per BoardInfo from a single seeded random, laid side by
 * side one container width apart; the ShowStart coroutine then plays the intro scroll, the strip
 * panel and the start boosters before input opens. The Board property moves the board event
 * subscriptions onto whichever board is current. Each turn lowers Turns, and OnIdle, reached
 * whenever the board stops changing, chooses between completing the board, losing, scrolling to a
 * changed area, shuffling, or signalling idle. Lock and Unlock share one counter that decides
 * whether the panels and the board accept input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Management = App;
using DG.Tweening;

public class LevelManager : MonoBehaviour
{
	/// <summary>
	/// Instantiated by GetBoard only when BoardPool is empty.
	/// </summary>
	public GameObject BoardPrefab;
	public GameObject Container;
	public RectTransform Mask;
	/// <summary>
	/// An all-zero rect means the mask has not been measured yet; OpenLevel computes it once and
	/// then keeps it for later levels.
	/// </summary>
	public Rect MaskRect;
	[HideInInspector]
	public Guid GameGUID;
	[HideInInspector]
	public LevelInfo Info;
	[HideInInspector]
	public OpenLevelOptions Options;
	[HideInInspector]
	public Stack<Board> BoardPool = new Stack<Board>();
	[HideInInspector]
	public List<Board> Boards = new List<Board>();
	[HideInInspector]
	public CloseMode Mode;
	public int Seed;
	/// <summary>
	/// Remaining moves. OnTurn lowers it, continue purchases raise it, and the super game spends
	/// what is left.
	/// </summary>
	public int Turns;
	/// <summary>
	/// Counts moves made; the first one starts the LevelOpenTask.
	/// </summary>
	public int TurnsTotal;
	/// <summary>
	/// Snapshot of Turns taken at completion, before the super game spends them.
	/// </summary>
	public int TurnsRest;
	/// <summary>
	/// Matches since the board last went idle; it picks the match sound and OnIdle resets it.
	/// </summary>
	public int MatchCombo;
	public int CoinsReward;
	/// <summary>
	/// Number of times the lose flow has run; it indexes the continue product list.
	/// </summary>
	public int LoseCounter;
	/// <summary>
	/// True only while DoComplete converts leftover turns into boosters.
	/// </summary>
	public bool SuperGame;

	public int CoinsSpent;
	public int BoostUsages;
	public int TurnsPurchased;
	
	private Board board;
	/// <summary>
	/// Incremented by Lock and decremented by Unlock; input is on only while it is exactly zero.
	/// </summary>
	private float lockCounter = 0f;
	/// <summary>
	/// Non-null while a hint is playing, which stops the hint loop from starting a second one.
	/// </summary>
	private Turn highlightTurn;
    private List<Sequence> highlightSequences = new List<Sequence>();

    public enum CloseMode
    {
        None,
        Exit,
        Win,
        Lose
    }

	/// <summary>
	/// The settings panel exit runs the confirmation flow, and every purchase adds its coins to
	/// CoinsSpent.
	/// </summary>
	public void Start()
	{
		Management.UI.Get<SettingsPanel>().OnExit += () => { StartCoroutine(OnExitClick()); };
		Management.OnPurchase += OnPurchase;
    }
	public void Exit()
    {
        StartCoroutine(OnExitClick());
    }
	
	/// <summary>
	/// The confirmation popup appears only while a level is open; a false result cancels the exit,
	/// otherwise the level closes with the Exit mode.
	/// </summary>
	private IEnumerator OnExitClick()
	{
		if (Management.User.LevelOpened)
		{
			yield return Management.UI.Get<ExitPopup>().Open(invokeCallback: false);
			bool exit = Management.UI.Get<ExitPopup>().Result;

			if(!exit)
			{
				yield break;
			}
		}

		yield return Close(CloseMode.Exit);
	}

	private void OnPurchase(AppProduct product)
	{
		CoinsSpent += product.Coins;
	}


	/// <summary>
	/// Returns null for a null level, and otherwise the coroutine that plays the start sequence.
	/// The state is reset before any board is built, so the handlers of the new level never see
	/// counters left from the last one.
	/// </summary>
	public YieldInstruction OpenLevel(LevelInfo level, OpenLevelOptions options)
	{
		Management.Log(this, "OpenLevel...");

		if(level == null)
		{
			Management.LogException(this, "level is null");
			return null;
		}

		Management.Audio.PlayMusic(Music.music_level_loop_long);

		Camera.main.orthographicSize = 5;

		Container.transform.parent.parent.gameObject.SetActive(true);

		GameGUID = Guid.NewGuid();
		Mode = CloseMode.None;

		CoinsSpent = 0;
		BoostUsages = 0;
		TurnsPurchased = 0;

		Options = options;
		Info = level;

		Turns = Info.turns;
		TurnsTotal = 0;
		CoinsReward = 0;
		MatchCombo = 0;
		LoseCounter = 0;

		// Clears any lock left by the previous level, for example from running out of turns, so
		// the new level starts with a counter of zero.
		Unlock(total: true);
		IsCompleting = false;

		// Empties Boards into the pool before the loop below adds the new boards.
		RechargeBoardPool();

        if(MaskRect.x == 0 && MaskRect.y == 0 && MaskRect.width == 0 && MaskRect.height == 0)
        {
            MaskRect = GetMaskRect();
            Mask.anchoredPosition = MaskRect.position;
            Mask.sizeDelta = MaskRect.size;
        }

        // A failure while building boards is logged, and the level still opens with the boards
        // that were added before it.
        try
		{
			// An explicit options.Seed wins over the level's generated seed. All boards draw from
			// one System.Random in list order, so what each board gets depends on the boards
			// loaded before it.
			this.Seed = options.Seed ?? level.GenerateSeed();

			System.Random random = new System.Random(this.Seed);

			Management.Log(this, "OpenLevel#LoadBoard Seed: {0} {1}", this.Seed, options.Seed == null ? string.Empty : "(pre-determined)");

			foreach (BoardInfo boardInfo in level.boards)
			{
				// LoadBoard receives a Clone() of the BoardInfo rather than the instance held by
				// the level.
				BoardInfo copy = boardInfo.Clone();
				Board newBoard = this.GetBoard();
				newBoard.LoadBoard(copy, random);
				// The board size is its cell extent times Cell.SIZE; a rect whose max is (9, 11)
				// gives a board 9 × Cell.SIZE wide and 11 × Cell.SIZE tall.
				newBoard.GetComponent<RectTransform>().sizeDelta = copy.GetRect().max * Cell.SIZE;
				// Each board is placed on its last area, because ShowAllBoard opens on the last
				// area of the last board.
				newBoard.transform.localPosition = this.GetBoardPosition(newBoard, this.Boards.Count, newBoard.Areas.Length - 1);
				this.Boards.Add(newBoard);
			}
		}
		catch (Exception ex)
		{
			Management.LogException(this, ex);
		}

		Management.UI.Get<SettingsPanel>().Require(this, 1);
		Management.UI.Get<SettingsPanel>().MaximizeOnClick = true;
		
		Management.UI.Get<LevelPanel>().Require(this, 1);
		Management.UI.Get<LevelPanel>().SetLevel(Info);
		
		Management.UI.Get<FastUIPanel>().Require(this, value: options.FastUI ? 1 : 0);
		Management.UI.Get<LoadPanel>().Close(1f);
		Management.UI.Get<DailyPanel>().Require(this, -2);
		// Forces a generation-0 collection once loading is done.
		GC.Collect(0, GCCollectionMode.Forced);

		Management.Log(this, "OpenLevel#ShowStart");
		return StartCoroutine(ShowStart());
	}

	/// <summary>
	/// Uses TransformVector rather than TransformPoint, so it maps a direction or offset between
	/// the two spaces and ignores translation.
	/// </summary>
	private Vector2 GetPoint(Vector2 point, Transform from, Transform to)
	{
		return to.InverseTransformVector(from.TransformVector(point));
	}

	/// <summary>
	/// After the close task finishes, a Win also awaits the strongbox step and the win popup. Every
	/// mode then returns to the map.
	/// </summary>
	private IEnumerator Close(CloseMode mode)
	{
        Mode = mode;

        Management.UI.Get<SettingsPanel>().Require(this, -1);

        yield return Management.Do(task: new LevelCloseTask());

        if (Mode == CloseMode.Win)
        {
            yield return Management.StrongboxManager.WinLevel();
            yield return Management.UI.Get<WinPopup>().Open(invokeCallback: false);
        }

        Management.UI.Get<SettingsPanel>().Require(this, 0);
        this.OpenMap();
    }

	/// <summary>
	/// Centres one area of a board in the slot for boardIndex, shifted by half the difference
	/// between the right panel gap and 1.5 times the settings panel width. For example, with a
	/// container width of 1200, Cell.SIZE taken as 100, area x = 1 and width = 8, rightGap = 200
	/// and leftGap = 100: -100 + (1200 - 800) / 2 + 50 = 150 at index 0, and 1350 at index 1.
	/// </summary>
	private Vector2 GetBoardPosition(Board board, int boardIndex, int areaIndex = 0)
	{
		float containerWidth = Size.x;
        float containerHeight = Size.y;
		float rightGap = GetWidth(Management.UI.Get<LevelPanel>().transform.GetChild(0).GetComponent<RectTransform>());
		float leftGap = GetWidth(Management.UI.Get<SettingsPanel>().rectTransform) * 1.5f;
        Rect boardArea = board.Areas[areaIndex];
        float boardLocalX = boardArea.x * Cell.SIZE;
        float boardLocalY = boardArea.y * Cell.SIZE;
        float boardLocalWidth = boardArea.width * Cell.SIZE;
        float boardLocalHeight = boardArea.height * Cell.SIZE;

        return new Vector2(
            -boardLocalX + (containerWidth - boardLocalWidth) / 2 + (rightGap - leftGap) / 2 + containerWidth * boardIndex,  
            -boardLocalY + (containerHeight - boardLocalHeight) / 2
        );
    }

    /// <summary>
    /// Same centring as GetBoardPosition, for a plain cell size with no area offset or board index.
    /// The only use is the 11 by 9 mask.
    /// </summary>
    private Vector2 GetBoardBasis(int cellWidth, int cellHeight)
    {
        float containerWidth = Size.x;
        float containerHeight = Size.y;
		float rightGap = GetWidth(Management.UI.Get<LevelPanel>().transform.GetChild(0).GetComponent<RectTransform>());
		float leftGap = GetWidth(Management.UI.Get<SettingsPanel>().rectTransform) * 1.5f;
        int boardWidth = cellWidth * Cell.SIZE;
        int boardHeight = cellHeight * Cell.SIZE;

        return new Vector2(
            (containerWidth - boardWidth) / 2 + (rightGap - leftGap) / 2,
            (containerHeight - boardHeight) / 2
        );
    }

    /// <summary>
    /// Builds a temporary RectTransform covering 11 × 9 cells in the container's space. It
    /// reparents it with worldPositionStays so its anchoredPosition is read in the mask parent's
    /// space. The size gets one extra cell of padding and is scaled by the ratio of the two lossy
    /// scales, so the width is 12 × Cell.SIZE × ratio. The helper object is destroyed afterwards.
    /// </summary>
    private Rect GetMaskRect()
    {
        Vector2 a = GetBoardBasis(11, 9);
        Vector2 b = a + new Vector2(11, 9) * Cell.SIZE;
        Vector2 p = (a + b) / 2;
        Vector2 size = b - a;

        GameObject go = new GameObject();
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(Container.transform);
        rect.anchoredPosition = p;
        rect.sizeDelta = size;
		rect.SetParent(Mask.parent, true);

		float scaleRatio = Container.transform.lossyScale.x / Mask.parent.lossyScale.x;
        Rect r = new Rect();
        r.position = rect.anchoredPosition;
        r.size = (rect.sizeDelta + Cell.SIZE * Vector2.one) * scaleRatio;
        Destroy(rect.gameObject);

        return r;
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left at index 0 and bottom-right at index 3. Converting both
    /// into container space gives the width in container units, whatever scale the panel has.
    /// </summary>
    private float GetWidth(RectTransform rect)
    {
        Vector3[] v = new Vector3[4];
        rect.GetWorldCorners(v);

        Vector3 p1 = Container.transform.InverseTransformPoint(v[3]);
        Vector3 p0 = Container.transform.InverseTransformPoint(v[0]);

        return (p1 - p0).x;
    }

    /// <summary>
    /// Input stays locked through the intro scroll, the strip panel, the boosters and any panel
    /// transit. Only after that does Unlock reopen it and the hint loop start.
    /// </summary>
    private IEnumerator ShowStart()
	{
		Management.OnLevelOpening.Invoke();
		Lock();

		yield return ShowAllBoard();
		yield return ShowStripPanel();
		yield return ShowStartBooster();

		while (Management.UI.Get<LevelPanel>().IsTransit)
		{
			yield return null;
		}

		this.Unlock();
        StartCoroutine(this.HightligtCoroutine());

		Management.OnLevelOpened.Invoke();
    }

    /// <summary>
    /// Needs at least one board. It jumps without animation to the last area of the last board,
    /// pans to that board's first area, then pans back board by board to index 0. Only the final
    /// scroll asks for OnIdle. With 3 boards and 2 areas on the last: jump (2,1), wait 1s, scroll
    /// (2,0), then (1,0), then (0,0) with idle.
    /// </summary>
    private IEnumerator ShowAllBoard()
    {
        int lastBoardIndex = this.Boards.Count - 1;
        bool hasBoardScroll = this.Boards.Count > 1;
        bool hasAreaScroll = this.Boards[lastBoardIndex].Areas.Length > 1;

        yield return ScrollTo(lastBoardIndex, this.Boards[lastBoardIndex].Areas.Length - 1, animate: false, invokeIdleOnCompletion: !hasBoardScroll && !hasAreaScroll);

        // Board is the last board here, because the jump above set it.
        if (this.Board.Areas.Length > 1)
        {
            yield return new WaitForSeconds(1f);
            yield return ScrollTo(lastBoardIndex, 0, animate: true, invokeIdleOnCompletion: !hasBoardScroll);
        }

        if (this.Boards.Count > 1)
        {
            // Adds the one-second pause only when the area pan above did not already wait.
            if (this.Board.Areas.Length == 1)
            {
                yield return new WaitForSeconds(1f);
            }

            for (int i = this.Boards.Count - 2; i >= 0; i--)
            {
                yield return ScrollTo(i, 0, animate: true, invokeIdleOnCompletion: i == 0);
            }
        }
    }

    private IEnumerator ShowStripPanel()
    {
        Management.UI.Get<StripPanel>().Show(this.Info);

        while (Management.UI.Get<StripPanel>().IsTransit)
        {
            yield return null;
        }
    }

	/// <summary>
	/// Runs after ShowAllBoard, so the boosters land on board 0, which the intro leaves current.
	/// Booster_3 does not inject anything; it only shows the rocket icon after a 2.5-second delay.
	/// </summary>
	private IEnumerator ShowStartBooster()
	{
        bool bomb_rocket = (this.Options.Boosters & OpenLevelOptions.Booster.Booster_1) != 0;

        if (bomb_rocket)
        {
            InjectBooster(BoardObjectType.Bomb);
            InjectBooster(BoardObjectType.Missile);
        }

        bool color = (this.Options.Boosters & OpenLevelOptions.Booster.Booster_2) != 0;

        if (color)
        {
            InjectBooster(BoardObjectType.Color);
        }

        bool rocket = (this.Options.Boosters & OpenLevelOptions.Booster.Booster_3) != 0;

        Management.UI.Get<LevelPanel>().SetActivateRocketIcon(rocket, delay: 2.5f);
        yield break;
    }

    /// <summary>
    /// Replaces one random chip in an active-area cell that is not IsBreakTouch with a booster in
    /// the same cell. It needs at least one such chip. It uses UnityEngine.Random, so the Seed does
    /// not reproduce this choice.
    /// </summary>
    private void InjectBooster(BoardObjectType type)
    {
        List<BoardObject> objectCandidates = this.Board.Objects.Where(x => x.Type == BoardObjectType.Chip && !x.Cell.IsBreakTouch && x.Cell.InActiveArea).ToList();
        int objectCandidateIndex = UnityEngine.Random.Range(0, objectCandidates.Count);
        BoardObject objectCandidate = objectCandidates[objectCandidateIndex];
        Cell cell = objectCandidate.Cell;
        // Color keeps the replaced chip's Counter, Missile gets 0 or 1 because the integer Range
        // excludes its maximum, and every other type gets 0.
        int counter = type != BoardObjectType.Color ? (type == BoardObjectType.Missile ? UnityEngine.Random.Range(0, 2) : 0) : objectCandidate.Counter;
        objectCandidate.Remove(false);
        this.Board.CreateObject(type, cell, counter);
    }

    /// <summary>
    /// Only the target board is marked active, and setting Board moves the event subscriptions onto
    /// it. The container first slides to -width × boardIndex, then the board slides to the chosen
    /// area. The speed is width / 1.7 per second, so a one-board pan takes 1.7s and a non-animated
    /// call uses zero-length tweens.
    /// </summary>
    private IEnumerator ScrollTo(int boardIndex, int areaIndex, bool animate, bool invokeIdleOnCompletion)
    {
        for (int i = 0; i < this.Boards.Count; i++)
        {
            this.Boards[i].IsActive = boardIndex == i;
        }

        float speed = this.Size.x / 1.7f;
        this.Board = this.Boards[boardIndex];
        RectTransform host = this.Container.GetComponent<RectTransform>();
        Vector2 hostPosition = host.anchoredPosition;
        float hostX = -this.Size.x * boardIndex;
        float hostTime = animate ? Mathf.Abs(hostX - hostPosition.x) / speed : 0f;
        // Kills any tween still running on the container so overlapping scrolls do not fight over
        // its position.
        host.DOKill();
        yield return host.DOAnchorPosX(hostX, hostTime).SetEase(Ease.InOutSine).WaitForCompletion();

        RectTransform boardRect = this.Board.GetComponent<RectTransform>();
        Vector2 boardPosition = boardRect.anchoredPosition;
        Vector2 boardPos = this.GetBoardPosition(this.Board, boardIndex, areaIndex);
        float boardTime = animate ? Vector2.Distance(boardPosition, boardPos) / speed : 0f;

        boardRect.DOKill();
        yield return boardRect.DOAnchorPos(boardPos, boardTime).SetEase(Ease.InOutQuad).WaitForCompletion();

        if (invokeIdleOnCompletion)
        {
            // Passes false so this idle pass cannot start another scroll and loop.
            this.OnIdle(scrollIfAreaChanged: false);
        }
    }

    /// <summary>
    /// A pooled board is reactivated and keeps the parent it had; a new one is parented to the
    /// container without keeping its world position. The name uses Boards.Count before the Add, so
    /// it matches the index the board will get.
    /// </summary>
    private Board GetBoard()
	{
		Board result;
		
		if(this.BoardPool.Count > 0)
		{
			result = this.BoardPool.Pop();
			result.gameObject.SetActive(true);
		}
		else
		{
			result = UnityEngine.Object.Instantiate(this.BoardPrefab).GetComponent<Board>();
			result.gameObject.transform.SetParent(this.Container.transform, false);
		}
		
		result.name = "Board_" + this.Boards.Count;
		return result;
	}
	
	/// <summary>
	/// Each board is purged, renamed and hidden before it is pushed. Boards is cleared only after
	/// the loop, because the loop iterates it.
	/// </summary>
	private void RechargeBoardPool()
	{
		foreach (Board board in this.Boards)
		{
			board.Purge();
			board.name = "Board";
			board.gameObject.SetActive(false);
			this.BoardPool.Push(board);
		}
		
		this.Boards.Clear();
	}

	/// <summary>
	/// StopAllCoroutines also ends the endless hint loop and any pending scroll. Setting Board to
	/// null first unhooks its events before the boards go back to the pool. The lock counter is
	/// left alone here; the next OpenLevel clears it.
	/// </summary>
	public void Hide()
	{
		this.StopAllCoroutines();
		this.Board = null;
		this.RechargeBoardPool();
		this.Container.transform.parent.parent.gameObject.SetActive(false);
		Management.UI.ResetAll(this);
        this.IsInteractable = true;
	}

	private void OpenMap()
	{
		Management.UI.Get<LoadPanel>().Open(0).Then(()=> {
			Management.OpenMap(null);
		});
	}

	/// <summary>
	/// Acts only while the hammer booster is armed and the clicked cell holds a Floor object. It
	/// then flies the hammer, spends one Booster_Hammer, saves, and counts a boost usage.
	/// </summary>
	public void OnBoardClick(Cell cell)
	{
		LevelPanel levelPanel = Management.UI.Get<LevelPanel>();

		if(levelPanel.LevelPanelBooster.IsReadyToFly)
		{
			BoardObject flyObject = cell.FirstOrDefault(x => x.Type == BoardObjectType.Floor);

			if(flyObject)
			{
				levelPanel.LevelPanelBooster.Fly(flyObject.transform, cell);
				Management.User.GetItem("Booster_Hammer").Amount -= 1;
				Management.Do(new SaveTask());
				Management.OnLevelHammerUsed.Invoke(); 
				this.BoostUsages++;
			}
		}
	}

	/// <summary>
	/// Returns the two panel counts in the order Target1, Target2.
	/// </summary>
	public List<int> GetTargetConditionFromLevelPanel()
	{
		List<int> ret = new List<int>();
		LevelPanel levelPanel = Management.UI.Get<LevelPanel>();
		ret.Add(levelPanel.Target1.Count);
		ret.Add(levelPanel.Target2.Count);
		return ret; 
	}

	private void OnTargetChange(BoardTarget target, BoardObject obj, int delta)
	{
		Management.UI.Get<LevelPanel>().ShootChips(obj, delta);
		
		// Once the board reports completion, input is locked; DoCompleteBoard later releases it.
		if(this.Board.IsCompleted)
		{
			Lock();	
		}

		Management.OnLevelTargetChanging.Invoke(target, delta); 
	}

	/// <summary>
	/// An activation and a successful swipe each count as one turn through OnTurn.
	/// </summary>
	private void OnActivate(Cell cell)
	{
		OnTurn();
		Management.OnLevelTurnActivate.Invoke(cell);
	}

	private void OnSwipeBegin()
	{
		Management.Audio.Play(Sound.gems_swap, 0.1f);
	}
	private void OnSwipeSuccess(Cell c1, Cell c2, CellMatch m1, CellMatch m2)
	{
		OnTurn(); 
		Management.OnLevelTurnSwap.Invoke(c1, c2, m1, m2);
	}

	private void OnSwipeFail()
	{
		Management.Audio.Play(Sound.gems_swap_canceled, 0.05f);
	}

	private void OnCoinObtain(BoardObject obj)
	{
		this.CoinsReward++;
		Management.UI.Get<LevelPanel>().ShootCoin(obj.transform.TransformPoint(obj.FlyPosition));
	}

	/// <summary>
	/// The combo is raised before the sound is chosen, so the first match after idle plays
	/// gems_match_1.
	/// </summary>
	private void OnMatch(CellMatch match)
	{
		try
		{
			this.MatchCombo++;
			Management.Audio.Play(GetMatchComboAudio(), 0.05f);
			App.OnLevelMatch.Invoke(match);
		}
		finally
		{

		}
	}

    /// <summary>
    /// Combos 1 to 5 each get their own sound, and 6 or more share gems_match_6.
    /// </summary>
    private string GetMatchComboAudio()
    {
        try
        {
            switch (this.MatchCombo)
            {
                case 1:
                    return "gems_match_1";
                case 2:
                    return "gems_match_2";
                case 3:
                    return "gems_match_3";
                case 4:
                    return "gems_match_4";
                case 5:
                    return "gems_match_5";
                default:
                    return "gems_match_6";
            }
        }
        finally
        {

        }
	}

	private void OnObjectActivate(BoardObject obj)
	{
		Management.OnLevelObjectActivate.Invoke(obj);
	}

	/// <summary>
	/// Any board change clears the current hint. When the change ends, the idle check runs, which
	/// may scroll to a new area.
	/// </summary>
	private void OnChanging()
	{
		try
		{
			this.HightlightClear();

			if (!this.Board.IsChanging)
			{
				OnIdle(scrollIfAreaChanged: true);
			}
		}
		finally
		{

		}
	}

	/// <summary>
	/// Checks in priority order: a completed board, then no turns left, then a changed area (which
	/// scrolls and runs idle again), then no possible move (which shuffles). Only when none of
	/// these apply does it raise OnLevelCooled.
	/// </summary>
	private void OnIdle(bool scrollIfAreaChanged)
	{
		this.MatchCombo = 0;

		if (this.Board.IsCompleted)
		{
			StartCoroutine(DoCompleteBoard());
		}
		else if (this.Turns <= 0)
		{
			StartCoroutine(DoLose());
		}
		else if(scrollIfAreaChanged && this.Board.IsAreaChanged)
		{
			StartCoroutine(ScrollTo(this.CurrentBoardIndex, this.CurrentBoardAreaIndex, animate: true, invokeIdleOnCompletion: true));
		}
		else
		{
			Turn turn = GetPossibleTurn();
			
			if (turn == null)
			{
				StartCoroutine(DoShuffle());
			}
			else
			{
				Management.OnLevelCooled.Invoke();
            }
        }
    }
    
    /// <summary>
    /// Reaching zero turns locks input until the lose flow ends; a continue releases it with
    /// Unlock(true). The LevelOpenTask starts on the first move, not when the level opens.
    /// </summary>
    private void OnTurn()
    {
		this.Turns--;
		this.TurnsTotal++;
		Management.UI.Get<LevelPanel>().SetTurns(this.Turns);

		if(this.Turns <= 0)
		{
			Lock();
		}

		if(this.TurnsTotal == 1)
		{
			Management.Do<LevelOpenTask>().SetOptions(this.Options).Begin();
		}
    }

    /// <summary>
    /// Logs progress for each target as 100 - remaining × 100 / start, so 5 left of 20 logs 75.0%.
    /// It then waits for the level panel to stop animating before showing the lose popup.
    /// </summary>
    private IEnumerator DoLose()
    {
        List<BoardTarget> startTargets = this.Info.GetTargets();
        List<BoardTarget> currentTargets = GetTargetRest();
		StringBuilder loseStats = new StringBuilder();
		int startAmountTotal = 0;
		int curAmountTotal = 0;

		foreach (BoardTarget startTarget in startTargets)
        {
            BoardTarget curTarget = currentTargets.FirstOrDefault(t => t.IsMatch(startTarget));
            
            if(curTarget == null)
            {
                Management.LogException(this, "can't match target {0}", startTarget);
                continue;
            }

			BoardObjectType type = startTarget.type;
			string targetLabel = type.ToString()+":"+ startTarget.counter;
			int startAmount = startTarget.amount;
			int curAmount = curTarget.amount;
			startAmountTotal += startAmount;
			curAmountTotal += curAmount;
			loseStats.AppendFormat("{0}: {1} / {2} ({3:0.0}%) ", targetLabel, curAmount, startAmount, 100f - curAmount * 100f / startAmount);
		}
		loseStats.AppendFormat("Total: {0} / {1} ({2:0.0}%)", curAmountTotal, startAmountTotal, 100f - curAmountTotal * 100f / startAmountTotal);
		Management.Log(this, loseStats.ToString());
		
		yield return new WaitForSeconds(0.3f);

        while (Management.UI.Get<LevelPanel>().IsAnimating)
        {
            yield return null;
        }

        // Continue products are sorted by coin price, and LoseCounter is post-incremented, so
        // successive losses with three products use indices 0, 1, 2, 2. The popup's second
        // argument is true only on the first loss.
        List<AppProduct> products = Management.Data.Products.Where(p => p.ID.StartsWith(AppProduct.PRODUCT_CONTINUE_PREFIX)).OrderBy(p => p.Coins).ToList();
        int productIndex = Mathf.Clamp(this.LoseCounter++, 0, products.Count - 1);
        AppProduct product = products[productIndex];

		// With no move on the board, no continue product is offered.
		if (GetPossibleTurn()==null)
        {
            product = null;
        }
        yield return Management.UI.Get<LosePopup>().Open(product, LoseCounter == 1);
        LosePopup.LosePopupResult losePopupResult = Management.UI.Get<LosePopup>().Result;

        // Turn items add moves and count them as purchased. Booster_Hammer items change nothing
        // here, and the other booster items are injected onto the board. Unlock(true) then clears
        // the lock taken when turns ran out, and OnIdle re-checks the board.
        if (LosePopup.LosePopupResult.Continue == losePopupResult)
        {
            foreach (Quantity quantity in product.Items)
            {
                switch (quantity.ID)
                {
                    case"Turn":
                        Turns += quantity.Amount;
                        this.TurnsPurchased += quantity.Amount;
                        break;
                    case "Booster_Hammer":
                        break;
                    case "Rocket":
                        InjectBooster(BoardObjectType.Rocket);
                        break;
                    case "Bomb":
                        InjectBooster(BoardObjectType.Bomb);
                        break;
                    case "Missile":
                        InjectBooster(BoardObjectType.Missile);
                        break;
                    case "Color":
                        InjectBooster(BoardObjectType.Color);
                        break;
                    default:
                        Management.LogException(this, "Unknown purchase: {0}", quantity.ID);
                        break;
                }
            }

            Management.UI.Get<LevelPanel>().SetTurns(Turns);
            Unlock(true);
            OnIdle(true);
        }
        else if(LosePopup.LosePopupResult.Exit == losePopupResult)
        {
            // With lives left, the level closes without returning to the map and the start popup
            // opens for a retry; with none, the full Close returns to the map.
            if (Management.User.NumLifes > 0 || Management.User.NumLifesUnlim > 0)
            {
                this.Mode = CloseMode.Lose;
                yield return Management.Do(new LevelCloseTask());
                yield return Management.UI.Get<StartPopup>().Open(StartPopup.SourceEnum.LosePopup);
            }
            else
            {
                yield return this.Close(CloseMode.Lose);
            }
        }
        else
        {
            yield return Close(CloseMode.Lose);
        }
        yield break;
    }

    /// <summary>
    /// The shuffle sound plays before the check. A successful shuffle waits 1.21s for the panel,
    /// then re-runs idle, which can shuffle again if there is still no move. If no shuffle is
    /// possible it goes to DoLose, where GetPossibleTurn is null and no continue is offered.
    /// </summary>
    private IEnumerator DoShuffle()
    {   
        yield return new WaitForSeconds(0.5f);
        Management.Audio.Play(Sound.gems_shuffle, 0.1f);
        bool canShuffle = this.Board.ShuffleIsPosible(null);

        if(canShuffle)
        {
            Management.UI.Get<ShufflePanel>().Show();
            yield return new WaitForSeconds(1.21f);
            this.Board.DoShuffle(null, true);
            OnIdle(false);
            Management.OnLevelShuffle.Invoke();
        }
        else 
        {
            yield return DoLose(); 
        }
    }
    
	/// <summary>
	/// Runs until StopAllCoroutines stops it. Each round waits for the board to settle, then counts
	/// down 3.5s and restarts the wait if the board changes. A hint is shown only if the board is
	/// idle, not completed, and not already hinting.
	/// </summary>
	private IEnumerator HightligtCoroutine()
	{
		while(true)
		{
			float time = 3.5f;
			
			while(this.Board.IsChanging)
			{
				yield return null;
			}
			
			while((time -= Time.deltaTime) >= 0)
			{
				if(this.Board.IsChanging)
				{
					break;
				}
				
				yield return null;
			}
			
			if (!this.Board.IsCompleted && !this.Board.IsChanging)
			{
				if(this.highlightTurn == null)
				{
					Hightligt();
				}
			}
			else
			{
				HightlightClear();
			}
		}
    }

	/// <summary>
	/// Killing the sequences fires their OnKill callbacks, which tween brightness, position and
	/// scale back over 0.1s.
	/// </summary>
	private void HightlightClear()
	{
		if(this.highlightTurn != null)
		{
            foreach (Sequence sequence in highlightSequences)
            {
                sequence.Kill();
            }

            highlightSequences.Clear();
            this.highlightTurn = null;
		}
	}

	/// <summary>
	/// Shows the given turn, or else the best one from GetPossibleTurn. The turn's own cell nudges
	/// toward match.Source; the matched cells pulse brightness and rock between 0 and 3 degrees.
	/// </summary>
	private void Hightligt(Turn turn = null)
	{
		HightlightClear();
		this.highlightTurn = turn ?? GetPossibleTurn();
        highlightSequences.Clear();

        if (this.highlightTurn == null)
        {
			return;
		}
		
		Vector3 up = new Vector3(0, 0, 3);
		Vector3 down = new Vector3(0, 0, 0);
		Vector3 initialScaleVector = new Vector3(1, 1, 1);
		Vector3 out1ScaleValue = new Vector3(1.05f, 1.05f, 0);
		Vector3 in2ScaleValue = new Vector3(1, 1, 0);
		float scaleAnimationDuration = 0.2f;

        CellMatch match = highlightTurn.Match;
		List<Cell> list = highlightTurn.Match.ToList();
		list.Add(highlightTurn.Cell);

		foreach (Cell cell in list)
		{
			ColorMatrix color = cell.Solid.GetComponent<ColorMatrix>();
			Quaternion initialRotation = cell.Solid.transform.rotation;
            Sequence seq = DOTween.Sequence();
            seq.target = cell.Solid.transform;
            highlightSequences.Add(seq);

            if (cell == highlightTurn.Cell)
			{
				if (cell.Solid == null || cell.Solid.Type != BoardObjectType.Chip)
				{
					continue;
				}

				// The out offset is one fifth of the distance to the source and the in offset one
				// eighth. For a cell at (3,4) and a source at (4,4), out x = 3.2 and in x = 3.125.
				Vector3 initialMoveVectorOut = new Vector3(cell.Position.x, cell.Position.y, 0);
				
				if ((int)match.Source.Position.x != (int)cell.Position.x)
				{
					initialMoveVectorOut.x += (match.Source.Position.x - cell.Position.x)/5;
				}
				
				if ((int)match.Source.Position.y != (int)cell.Position.y)
				{
					initialMoveVectorOut.y += (match.Source.Position.y - cell.Position.y)/5;
				}
				
				Vector3 initialMoveVectorIn = new Vector3(cell.Position.x, cell.Position.y, 0);
				
				if ((int)match.Source.Position.x != (int)cell.Position.x)
				{
					initialMoveVectorIn.x += (match.Source.Position.x - cell.Position.x)/8;
				}
				
				if ((int)match.Source.Position.y != (int)cell.Position.y)
				{
					initialMoveVectorIn.y += (match.Source.Position.y - cell.Position.y)/8;
				}
				
				Vector2 initialPosition = cell.Position;

                seq
                    .SetDelay(0.5f)
                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0.1f, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DOScale(out1ScaleValue, scaleAnimationDuration))
                    
                    .Append(cell.Solid.transform.DOLocalMove(initialMoveVectorIn, scaleAnimationDuration))
                    .Join(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, scaleAnimationDuration))
                    
                    .Append(cell.Solid.transform.DOLocalMove(initialMoveVectorOut, scaleAnimationDuration))
                    .Join(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0.1f, scaleAnimationDuration))
                    
					.Append(cell.Solid.transform.DOLocalMove(initialPosition, 0.5f))
					.Join(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, 0.5f))
					.Join(cell.Solid.transform.DOScale(in2ScaleValue, 0.5f))
					.SetLoops(-1, LoopType.Restart)
					.Insert(scaleAnimationDuration, cell.Solid.transform.DOLocalMove(initialMoveVectorOut, 0.5f))
						.OnKill(delegate 
						{
							DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, 0.1f);

							cell.Solid.transform.DOLocalMove(initialPosition, 0.1f);

							cell.Solid.transform.DOScale(initialScaleVector, 0.1f);
						});
			}
			else
			{
                seq
                    .SetDelay(0.5f)
                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0.1f, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DORotate(up, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DOScale(out1ScaleValue, scaleAnimationDuration))

                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DORotate(down, scaleAnimationDuration))

                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0.1f, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DORotate(up, scaleAnimationDuration))

                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DORotate(down, scaleAnimationDuration))
                    .Join(cell.Solid.transform.DOScale(in2ScaleValue, scaleAnimationDuration))

                    .Append(DOTween.To(() => color.Brightness, x => color.Brightness = x, 0f, 0.3f))

                    .SetLoops(-1, LoopType.Restart)
						.OnKill(() =>
						{
							DOTween.To(() => color.Brightness, x => color.Brightness = x, 0, 0.1f);
							cell.Solid.transform.rotation = initialRotation;
							cell.Solid.transform.DOScale(initialScaleVector, 0.1f);
						});
			}
		}
	}

	/// <summary>
	/// Returns the possible turn with the largest match, or null when there is none; match counts
	/// 3, 5, 4 return the 5.
	/// </summary>
	private Turn GetPossibleTurn()
	{
		try
		{
			List<Turn> list = this.Board.FindPossibleTurns().ToList();
			list.Sort((x, y) => y.Match.Count - x.Match.Count);
			
			if (list.Count == 0)
			{
				return null;
			}
			
			return list[0];
		}
		finally
		{

		}
	}
	
	/// <summary>
	/// Restricts input to a scripted move and hints the first turn whose match source is one of the
	/// given cells. With no to cells, from can be activated and its orthogonal neighbours can
	/// swipe; with to cells, only the listed cells can swipe. The first swipe or activation unhooks
	/// both handlers and sets every cell's input to !locker.
	/// </summary>
	public void SetMandatoryTurn(bool locker, Cell from, params Cell[] to)
	{
		Cell[] cells = new Cell[to.Length + 1];
		cells[0] = from;
		to.CopyTo(cells, 1);
		 
		Turn[] turns = this.Board.FindPossibleTurns(cells).Where(t => Array.IndexOf(cells, t.Match.Source) != -1).ToArray();
		
		if(turns.Length == 0)
		{
			Management.LogWarning(this, "There is no possible turns for {0} -> {1}", from, to);
			return;
		}
		
		this.Hightligt(turns[0]);
		bool firstCell = to.Length == 0;
		
		foreach(Cell cell in this.Board.Cells)
        {
            bool isTargetCell = Array.IndexOf(cells, cell) != -1;
            cell.CanInputSwipe = isTargetCell || (firstCell && Cell.Manhattan(from, cell) == 1);
            cell.CanInputActivate = isTargetCell && firstCell;
        }
        
        // action is declared null first so that the lambda can refer to itself when it
        // unsubscribes.
        Action action = null;
        
        Action<Cell> actionWrapper = (Cell c) =>
        {
            action();
        };
        
        action = () =>
        {
            this.Board.OnSwipeBegin -= action;
            this.Board.OnActivate -= actionWrapper;
            
			foreach(Cell cell in this.Board.Cells)
            {
                cell.CanInputSwipe = !locker;
                cell.CanInputActivate = !locker;
            }
        };
        
        this.Board.OnSwipeBegin += action;
        this.Board.OnActivate += actionWrapper;
    }

	/// <summary>
	/// Guards DoCompleteBoard against re-entry while a completion is already running.
	/// </summary>
	public bool IsCompleting { get; private set; }

	public void CompleteBoard()
	{
		this.StartCoroutine(this.DoCompleteBoard());
	}

	/// <summary>
	/// The final board runs the win sequence; any other board scrolls to the next one. After a
	/// scroll Unlock(total) clears every lock, while after the final board the counter is only
	/// lowered by one.
	/// </summary>
	private IEnumerator DoCompleteBoard()
	{
		if(this.IsCompleting)
		{
			yield break;
		}

		this.IsCompleting = true;
		this.Lock();
		bool finish = this.Board == this.Boards[this.Boards.Count - 1];

		if(finish)
		{
			yield return this.DoComplete();
		}
		else
		{
			yield return DoBoardScroll();
		}

		this.Unlock(total: !finish);
		this.IsCompleting = false;
	}

	/// <summary>
	/// Never reached for the last board, because DoCompleteBoard handles that case first. The idle
	/// pass after the scroll evaluates the new board.
	/// </summary>
	private IEnumerator DoBoardScroll()
	{
		int currIndex = this.Boards.IndexOf(this.Board);
		int nextIndex = currIndex + 1;
		yield return ScrollTo(nextIndex, 0, animate: true, invokeIdleOnCompletion: true);
	}

	/// <summary>
	/// Adds the base reward (the danger reward if the level is danger), records TurnsRest, then
	/// runs the super game unless options disable it, releases any pot bank, and closes with a win.
	/// </summary>
	private IEnumerator DoComplete()
	{
		this.CoinsReward += !this.Info.IsDanger ? Management.Data.Setting.RewardCoins : Management.Data.Setting.RewardCoinsDanger;
		this.TurnsRest = this.Turns;

		while (Management.UI.Get<LevelPanel>().IsAnimating)
		{
			yield return null;
		}
		
		Management.UI.Get<LevelPanel>().ToCoinState(this.CoinsReward);
		yield return new WaitForSeconds(0.3f);

		if (!this.Options.DisableSuperGame)
		{
			this.SuperGame = true;
			// While this is subscribed, every object activation pays one coin through
			// DoComplete_OnObjectActivate.
			this.Board.OnObjectActivate += this.DoComplete_OnObjectActivate;
			yield return this.DoComplete_Explode(final: false);

            List<Cell> queue = this.Board.Cells.Where(x => x.InActiveArea).Where(x => x.Solid && x.Solid.Type == BoardObjectType.Chip).OrderBy(x => UnityEngine.Random.value).ToList();
			
			// Each remaining turn converts one random active-area chip, cycling Rocket, Missile,
			// Bomb. With 5 turns and 20 chips the types are R, M, B, R, M.
			int count = Mathf.Min(this.Turns, queue.Count);
			BoardObjectType[] cycle = new BoardObjectType[]
			{
				BoardObjectType.Rocket,
				BoardObjectType.Missile,
				BoardObjectType.Bomb
			};

			for (int i = 0; i < count; i++)
			{
				if (queue[i] == null || queue[i].Solid == null)
				{
					continue;
				}

				// Copies i so that each delayed callback keeps its own index.
				int index = i;
				Management.UI.Get<LevelPanel>().ShootBoost(queue[i].Solid.transform.position, () =>
				{
					// The callback runs when the shot lands; if the chip is already gone, the turn
					// is not spent.
					if(queue[index].Solid == null)
					{
						return;
					}

					this.Turns--;
					Management.UI.Get<LevelPanel>().SetTurns(this.Turns);
					
					queue[index].Solid.Remove(true);

					BoardObjectType boardObjectType = cycle[index % cycle.Length];

					int counter = boardObjectType != BoardObjectType.Missile ? 0 : UnityEngine.Random.Range(0, 2);

					this.Board.CreateObject(boardObjectType, queue[index], counter);
				});

				yield return new WaitForSeconds(0.25f);
			}

			yield return new WaitForSeconds(0.35f);
			yield return DoComplete_Explode(final: false);
			this.Board.OnObjectActivate -= this.DoComplete_OnObjectActivate;
			this.SuperGame = false;
		}

		// pot
		BoardPotBank bank = this.Board.Objects.FirstOrDefault(x => x.Type == BoardObjectType.PotBank) as BoardPotBank;
		
		if(bank != null)
		{
			yield return new WaitForSeconds(0.25f);
			yield return bank.ReleaseCoins();
		}

		yield return Close(CloseMode.Win);
	}

	
    /// <summary>
    /// Activates every rocket, missile and bomb in the active area type by type, then each Color
    /// one at a time, and waits for the board to settle after each. It repeats while any of the
    /// four types still sits in an active-area cell, and calls the generators' Complete1 once at
    /// the start and Complete2 after each round.
    /// </summary>
    private IEnumerator DoComplete_Explode(bool final = false)
	{
		List<BoardGenerator> generators = this.Board.Objects.Where(x => x.Type == BoardObjectType.Generator).Cast<BoardGenerator>().ToList();

		generators.ForEach(x => x.Complete1());

		BoardObjectType[] explosionTypes = new BoardObjectType[] { BoardObjectType.Rocket, BoardObjectType.Missile, BoardObjectType.Bomb };
		IEnumerable<BoardObjectType> activateTypes = explosionTypes.Union(new BoardObjectType[] { BoardObjectType.Color });

        Func<BoardObjectType, Func<BoardObject, bool>> typeSelectorMaker = type => (obj => obj.Type == type && obj.Cell && obj.Cell.InActiveArea);

        do
		{
			foreach (BoardObjectType type in explosionTypes)
			{
				IEnumerable<BoardObject> objects = this.Board.Objects.Where(typeSelectorMaker(type));

				this.Board.DoActivate(objects);
				yield return new WaitWhile(() => this.Board.IsChanging);
			}

			foreach (BoardObject color in this.Board.Objects.Where(typeSelectorMaker(BoardObjectType.Color)))
			{
				color.Activate();
				yield return new WaitWhile(() => this.Board.IsChanging);
			}

			generators.ForEach(x => x.Complete2());
		}
		while(activateTypes.Any(type => this.Board.Objects.Any(typeSelectorMaker(type))));
	}

	private void DoComplete_OnObjectActivate(BoardObject obj)
	{
		this.CoinsReward++;
		Management.UI.Get<LevelPanel>().ShootCoin(obj.transform.TransformPoint(obj.FlyPosition));

	}

	/// <summary>
	/// The LevelPanel holds the current value. The setter pushes a change to both panels and the
	/// current board only when the value actually differs.
	/// </summary>
	private bool IsInteractable
	{
		get
		{
			return Management.UI.Get<LevelPanel>().interactable;
		}
		set
		{
			if (this.IsInteractable != value)
			{
				Management.UI.Get<LevelPanel>().interactable = value;
				Management.UI.Get<SettingsPanel>().interactable = value;

				if(this.Board)
				{
					Board.IsInteractable = value;
				}
			}
		}
	}

	/// <summary>
	/// Locks nest: two Locks and one Unlock leave the counter at 1, so input stays off.
	/// </summary>
	public void Lock()
	{
		Management.Log(this, "Lock");
		this.lockCounter++;
		IsInteractable = false; 
	}

	/// <summary>
	/// total forces the counter to zero regardless of how many Locks are outstanding.
	/// </summary>
	public void Unlock(bool total = false)
	{
		Management.Log(this, "Unlock");
        this.lockCounter--;

        if (total)
		{
			this.lockCounter = 0;
		}

        this.IsInteractable = this.lockCounter == 0;
    }

    /// <summary>
    /// The size of the container's parent; one board slot is this wide.
    /// </summary>
    private Vector2 Size { get { return Container.transform.parent.GetComponent<RectTransform>().sizeDelta; } }
	/// <summary>
	/// The setter unhooks every handler from the old board before hooking the new one, so setting
	/// the same board again does not double its subscriptions. null is allowed. OnLevelBoardChanged
	/// fires on every set.
	/// </summary>
	public Board Board
	{
		get
		{
			return this.board;
		}
		set
		{
			if(this.board != null)
			{
				this.board.OnTargetChange -= this.OnTargetChange;
				this.board.OnClick -= this.OnBoardClick;
				this.board.OnSwipe -= this.OnSwipeBegin;
				this.board.OnSwipeSuccess -= this.OnSwipeSuccess;
				this.board.OnSwipeFail -= this.OnSwipeFail;
				this.board.OnActivate -= this.OnActivate;
				this.board.OnCoinObtain -= this.OnCoinObtain;
				this.board.OnChanging -= this.OnChanging;
				this.board.OnMatch -= this.OnMatch;
				this.board.OnObjectActivate -= this.OnObjectActivate;
			}

			this.board = value;

			if(this.board)
			{
				this.board.IsInteractable = this.IsInteractable;
			}

			if (this.board != null)
			{
				this.board.OnTargetChange += this.OnTargetChange;
				this.board.OnClick += this.OnBoardClick;
				this.board.OnSwipe += this.OnSwipeBegin;
				this.board.OnSwipeSuccess += this.OnSwipeSuccess;
				this.board.OnSwipeFail += this.OnSwipeFail;
				this.board.OnActivate += this.OnActivate;
				this.board.OnCoinObtain += this.OnCoinObtain;
				this.board.OnChanging += this.OnChanging;
				this.board.OnMatch += this.OnMatch;
				this.board.OnObjectActivate += this.OnObjectActivate;
			}

            Management.OnLevelBoardChanged.Invoke();
        }
	}

	/// <summary>
	/// Returns -1 when Board is null or not in Boards.
	/// </summary>
	public int CurrentBoardIndex { get { return this.Boards.IndexOf(this.Board); } }
	public int CurrentBoardAreaIndex { get { return this.Board.CurrentAreaIndex; } }

	/// <summary>
	/// Merges the targets of all boards by IsMatch, summing amounts into the entries created by
	/// Clone(); a bomb target of 5 on one board and 3 on another gives one entry of 8.
	/// </summary>
	public List<BoardTarget> GetTargetRest()
	{
		try
		{
			List<BoardTarget> ret = new List<BoardTarget>();
		
			foreach (Board board in this.Boards)
			{
				foreach(BoardTarget target in board.Targets)
				{
					BoardTarget exist = ret.Find(x => x.IsMatch(target));
					
					if(exist != null)
					{
						exist.amount += target.amount;
					}
					else
					{
						ret.Add(target.Clone());	
					}
				}
			}
			
			return ret;
		}
		finally
		{

		}
	}
	
	#region debug

	public void Update()
	{
	}

	/// <summary>
	/// Zeroes the current board's targets and completes it. On the final board it also zeroes
	/// Turns, so the super game has nothing to convert.
	/// </summary>
	public void DebugPass()
	{
		if(this.Board.IsChanging)
		{
			Management.LogWarning(this, "Can't DebugPass while Board.IsChanging");
			return;
		}

        bool finish = this.Board == this.Boards[this.Boards.Count - 1];

        if(finish)
        {
            this.Turns = 0;
        }

        foreach (BoardTarget target in this.Board.Targets)
		{
			target.amount = 0;
		}

		this.CompleteBoard();
	}

	public void DebugLose()
	{
		if(this.Board.IsChanging)
		{
			Management.LogWarning(this, "Can't DebugLose while Board.IsChanging");
			return;
		}

		// OnIdle still checks completion first, so a completed board wins rather than loses.
		this.Turns = 0;
		OnIdle(false);
	}

	#endregion
}
