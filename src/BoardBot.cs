/*
 * Picks and plays a move on a match board each time Update is called. The constructor snapshots
 * the board's targets, FindBestTurns asks the board for its possible turns and orders them by
 * score, and Update plays the top one. It either activates a cell's solid in place or swipes
 * between two cells. A turn's score is the sum of GetPriority over the cells in its match, plus a
 * reward for the piece the match creates, with every weight taken from Config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoardBot
{
  private readonly Board board;
  private readonly Config config;
  /// <summary>
  /// Clones of the board's targets taken at construction, later compared with the live targets to
  /// rank them by progress.
  /// </summary>
  private readonly List<BoardTarget> boardTargets;

  public BoardBot( Board board, Config config )
  {
    this.board = board;
    this.config = config;
    boardTargets = board.Targets.Select(t=>t.Clone() ).ToList();
  }

  public void Update()
  {
    if( !config.runBot )
    {
        return;
    }
    
    if( !board.IsInteractable )
    {
        return;
    }

    // Waiting for pieces to settle happens only when waitChanges is set; otherwise the bot plans
    // on a board that is still changing.
    if( board.IsChanging && config.waitChanges )
    {
        return;
    }
    
    var bestTurns = FindBestTurns();
    if( !bestTurns.Any() )
    {
      App.Log( this, "bot found no matches" );
      return;
    }

    var best = bestTurns.First();
    var origin = best.Cell;
    var target = best.Match.Source;
    // A turn whose cell is also its match source is a single-cell action, so the solid there is
    // activated rather than swiped.
    if( origin == target )
    {
      App.Log( this, "bot activating {0}", origin );
      origin.Solid.Activate();
    }
    else
    {
      App.Log( this, "bot matching from {0} to {1}", origin, target );
      board.DoSwipe( origin, target );
    }
  }

  public IEnumerable<Turn> FindBestTurns()
  {
    // The board needs at least one target, and every snapshot needs a live target matching it
    // through IsMatch, because both [0] and First throw otherwise.
    var copyOfTargets = boardTargets.OrderByDescending( target =>
    {
      BoardTarget boardTarget = board.Targets.First( t => t.IsMatch( target ) );
      return boardTarget.amount / target.amount;
    } ).ToList();

    var topTarget = copyOfTargets[0];
    // The ordering is deferred and runs when the caller enumerates the result. For example, with
    // default Config and randomValue 0, three plain cells with solids score 2 each and a Bomb
    // result adds 30, giving 36.
    return board.FindPossibleTurns( null ).OrderByDescending( t =>
    {
      int priority = t.Match.Sum( GetPriority );

      if( t.Match.Result != null )
      {
        switch( t.Match.Result.Value )
        {
          case BoardObjectType.Color:
              priority += config.resultColorReward;
              break;
          case BoardObjectType.Bomb:
              priority += config.resultBombReward;
              break;
          case BoardObjectType.Missile:
              priority += config.resultMissileReward;
              break;
          case BoardObjectType.Rocket:
              priority += config.resultRocketReward;
              break;
          default:
              priority += config.resultDefaultReward;
              break;
        }
      }

      return priority;
    } );
  }

  /// <summary>
  /// Scores one cell: a base value and a random jitter below randomValue, then rewards and
  /// penalties for breakable features, unfinished targets, boosters and rune reachability.
  /// </summary>
  private int GetPriority( Cell cell )
  {
    int priority = config.defaultCellValue;

    priority += UnityEngine.Random.Range( 0, config.randomValue );

    if( cell.IsBreakTouch ) priority += config.breakTouchReward;
    if( cell.IsBreakFall ) priority += config.breakWallReward;

    // An empty cell loses points unless IsBreakFall or IsBreakMatch is set.
    if( cell.Solid == null && !cell.IsBreakFall && !cell.IsBreakMatch ) priority -= config.noSolidPenalty;

    foreach( var target in board.Targets )
    {
      // Only unfinished targets count here; Rune targets are handled by the search below, and
      // Cover and Color targets add nothing in this method.
      if( target.amount == 0 ) continue;
      if( target.type == BoardObjectType.Rune ) continue;
      if( target.type == BoardObjectType.Cover ) continue;
      if( target.type == BoardObjectType.Color ) continue;

      var object_ = cell.FirstOrDefault( o => o.Type == target.type && o.State != BoardObjectState.Die );
      if( object_ == null ) continue;
      
      // A Chip earns the reward only when its Counter equals the target's counter; any other
      // matching type always earns it.
      if( object_.Type != BoardObjectType.Chip || target.counter == object_.Counter )
      {
        priority += config.targetMatchReward;
      }

      if( object_.Type == BoardObjectType.Ice && object_.GetComponent<BoardGrowable>().IsNewborn )
      {
        priority -= config.newbornIcePenalty;
      }
    }

    bool hasBooster = board.Targets.Any( x => x.type == BoardObjectType.Boosters && x.amount > 0 );
    // Booster pieces in the cell are rewarded when a Boosters target remains or
    // alwaysBoosterReward is set.
    if( hasBooster || config.alwaysBoosterReward )
    {
      if( cell.Solid && cell.Solid.Type == BoardObjectType.Missile )
      {
        priority += config.missileReward;
      }

      if( cell.Solid && cell.Solid.Type == BoardObjectType.Bomb )
      {
        priority += config.bombReward;
      }

      if( cell.Solid && cell.Solid.Type == BoardObjectType.Rocket )
      {
        priority += config.rocketReward;
      }

      if( cell.Solid && cell.Solid.Type == BoardObjectType.Color )
      {
        priority += config.colorReward;
      }
    }

    bool hasRuneTarget = board.Targets.Any(x => x.type == BoardObjectType.Rune && x.amount > 0);
    if (hasRuneTarget)
    {
      int numRunesOnBoard = board.CountOf(BoardObjectType.Rune, -1);

      // Breadth-first search from this cell through Aback neighbours; a cell without floor is
      // neither expanded nor scored. The first hit ends the search: a rune on the start cell gives
      // runeBreakMatchReward only if IsBreakMatch is set. A rune further on, or a rune-producing
      // generator while the board holds no runes, gives runeReward.
      var visited = new HashSet<Cell>();
      var queue = new Queue<Cell>();
      queue.Enqueue(cell);
      visited.Add(cell);
      while (queue.Count > 0)
      {
        var c = queue.Dequeue();
        if (!c.HasFloor)
        {
          //no floor -> no rune activation & destroy
          continue;
        };
        foreach (var aback in c.Aback)
        {
          if (!visited.Contains(aback))
          {
            visited.Add(aback);
            queue.Enqueue(aback);
          }
        }

        bool hasRune = c.Any(x => x.Type == BoardObjectType.Rune);
        bool hasRuneGenerator = c.Any(x => x.Type == BoardObjectType.Generator && ((BoardGenerator)x).Picker.Weights.Any(y => y.type == BoardObjectType.Rune));
        if(hasRune && c == cell)
        {
          if (cell.IsBreakMatch)
          {
            priority += config.runeBreakMatchReward;
          }
          break;
        }

        if (hasRune || (hasRuneGenerator && numRunesOnBoard == 0))
        {
          priority += config.runeReward;
          break;
        }
      }
    }
    return priority;
  }

  /// <summary>
  /// Serializable so Unity can store these weights; each one is added to or subtracted from an
  /// integer score.
  /// </summary>
  [Serializable]
  public class Config
  {
    public bool runBot;
    public bool waitChanges;
    public int randomValue;
    public int defaultCellValue = 2;
    public int breakTouchReward = 1;
    public int breakWallReward = 1;
    public int noSolidPenalty = 1;
    public int targetMatchReward = 10;
    public int newbornIcePenalty = 1;
    public bool alwaysBoosterReward = true;
    public int missileReward = 10;
    public int bombReward = 10;
    public int rocketReward = 10;
    public int colorReward = 100;
    public int runeReward = 10;
    public int runeBreakMatchReward = 10;

    public int resultColorReward = 50;
    public int resultMissileReward = 30;
    public int resultBombReward = 30;
    public int resultRocketReward = 30;
    public int resultDefaultReward = 5;

    public override string ToString()
    {
      return string.Format( "waitChanges: {0}", waitChanges );
    }
  }
}
