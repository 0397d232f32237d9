/*
 * Rocket booster. On touch or activation it may take a neighbouring Missile, Bomb or Rocket as
 * cargo, then explodes at its source, spawns clones, flies each rocket to the top-scoring cell and
 * delivers the cargo there. DoDie drives this sequence through FindTarget, DoDie_Fly and
 * DoDie_Explode. Rockets listed in Board.ShareInfoRocket.Active make GetPriority score their
 * targets 0, and Target_Change picks a new target mid-flight when a target's priority shifts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using RandomExtensions;
using DG.Tweening;
using Modules.Board.Scripts;


public class BoardRocket : BoardObject
{
	[Space(10)]
	[Header("VFX")]
	public ParticleSystem Explode;
	public ParticleSystem VFX;

	// Vars
	private Cell source;
	private Cell target;
	private BoardObject targetObject;
	private int targetPriority;

	private CellMatch Match = null;
	private BoardObject Pair = null;

	/// <summary>
	/// CargoType stays Chip for a lone rocket. A paired booster's type is recreated and activated
	/// at the target, and a Rocket pair yields three rockets.
	/// </summary>
	private bool CargoCover = false;
	private BoardObjectType CargoType = BoardObjectType.Chip;
	private int CargoCouter = 0;

	private float flyAngle = Mathf.PI / 2;
	private float flySign = -1;

	/// <summary>
	/// flyRotate starts the turn once the target is far enough away; flyTune marks the single
	/// re-fit of the turn rate for the final arc.
	/// </summary>
	private bool flyRotate = false;
	private bool flyTune = false;
	private float flyAngular = 0f;

	private const float k = 1.5f;

	private const float flySpeedAngular = 7.0685835f;
	private const float flySpeed = 1200f;

	
	public override void Reset(int counter)
	{
		// Base invoke
		base.Reset(counter);

		// State
		Animator.Play("Idle");

		// Match
		Match = null;
		CargoCover = false;
		CargoType = BoardObjectType.Chip;
		CargoCouter = 0;

		// Pair
		Pair = null;

		// Fly
		transform.rotation = Quaternion.identity;
		flyRotate = false;
		flyTune = false;
		flyAngle = Mathf.PI / 2;
		flyAngular = 0f;
		// A Range result of 0 gives +1; any other result gives -1.
		flySign = Board.Random.Range(0, 2) != 0 ? -1 : 1;

		// Target
		if (target != null)
			target.Change -= Target_Change;

		target = null;
		targetObject = null;
	}

	public override void Touch(TouchArgs args)
	{
		try
		{
			// has died
			if (State == BoardObjectState.Die)
				return;
			
			// has pair
			if (args.match != null && args.match.Count == 2)
			{
				Match = args.match;

				// A two-cell match comes from a swap. The partner cell is the match source, unless
				// the source is this rocket's own cell, in which case it is the second entry.
				var pairCell = args.match.Source != Cell ? args.match.Source : args.match[1];
				if (pairCell.Solid != null)
				{
					if (pairCell.Solid.Type == BoardObjectType.Missile ||
						pairCell.Solid.Type == BoardObjectType.Bomb ||
						pairCell.Solid.Type == BoardObjectType.Rocket)
					{
						// A booster partner is marked dead, triggered, and its cell is touched.
						// DoDie later takes its type and counter as cargo and removes it.
						Pair = pairCell.Solid;
						Pair.State = BoardObjectState.Die;
						Pair.Trigger();
						
						Pair.Cell.Touch(args);
					}
				}
			}

			// Remember cover
			CargoCover = args.cover;

			// Activate
			Activate();

		}
		finally
		{

		}


	}


	public override void Activate()
	{
		try
		{
			// has died
			if (State == BoardObjectState.Die)
				return;

			// Remember cover
			CargoCover |= Cell.HasCover;

			// Die


			Die();

			// Die runs DoDie only up to its first yield, so the board learns of the activation
			// after target selection but before the takeoff explosion.
			Board.OnBoardObjectActivate(this);

		}
		finally
		{
			
		}

		
	}

	public void OnDrawGizmos()
	{
		if (this.target != null)
		{
			Gizmos.color = new Color(1f, 0f, 0f, 0.75F);
			Gizmos.DrawLine(transform.position, this.source.First(x => x.Type == BoardObjectType.Floor).transform.position);

			Gizmos.color = new Color(0f, 0f, 1f, 0.75F);
			Gizmos.DrawLine(transform.position, this.target.First(x => x.Type == BoardObjectType.Floor).transform.position);
		}
	}

	private void Die()
	{
		StartCoroutine(DoDie());
	}

	private IEnumerator DoDie()
	{
		// Find target
		if (Cell != null)
			source = Cell;

		// Clones get source copied from the parent rocket before Die, so they pass this check.
		if (source == null)
			throw new InvalidOperationException("source is null");

		target = FindTarget(out targetPriority);
		target.Change += Target_Change;
		targetObject = target.Solid;

		// State
		transform.DOKill();
		State = BoardObjectState.Die;
		// Membership here makes other rockets' GetPriority score this target 0, which spreads
		// rockets over different cells.
		Board.ShareInfoRocket.Active.Add(this);
		
		// Takeoff, explosion and cloning happen only while the rocket sits on a cell; otherwise it
		// goes straight to flight.
		if (Cell != null)
		{
			transform.localPosition = Cell.Position;

			// Pair
			if (Pair != null)
			{
				source = Match.Source;

				// Tune cargo
				CargoType = Pair.Type;
				CargoCouter = Pair.Counter;

				if (Match.Source != Cell)
					yield return Pair.TweenSwap(Cell, Pair.Cell, false);
				else
					yield return TweenSwap(Pair.Cell, Cell, true);
			}
			
			// Animation takeoff
			Animator.Play("Takeoff");
			App.Audio.PlayShot(Sound.lightning_activate_2, 0.05f, 1f);
			yield return new WaitForSeconds(0.3f);

			// Handle explode
			TouchType explodeType = (CargoType != BoardObjectType.Rocket ? TouchType.Missile : TouchType.Cluster);
			Board.DoExplode(explodeType, source, true);

			// Num rockets
			int numRockets = 1;
			// Example: a Rocket pair with Booster_3 gives 3 × 2 = 6 rockets, so five clones are
			// spawned.
			if (CargoType == BoardObjectType.Rocket)
				numRockets = 3;

			bool hasDoubleRockets = (App.LevelManager.Options.Boosters & OpenLevelOptions.Booster.Booster_3) != 0;
			if (hasDoubleRockets)
				numRockets = numRockets * 2;
			
			// Num clones
			int numClones = numRockets - 1;
			for (int n = 0; n < numClones; n++)
			{
				var rocket = Board.CreateObject(BoardObjectType.Rocket) as BoardRocket;
				rocket.transform.localPosition = transform.localPosition;
				rocket.source = source;
				rocket.CargoCover = CargoCover;
				rocket.CargoType = CargoType;
				rocket.CargoCouter = CargoCouter;
				rocket.Trigger();
				rocket.Die();
			}

			// Remove
			yield return new WaitForSeconds(0.03f);

			if (Pair)
				Pair.Remove(true);

			// Clearing Cell frees the rocket from the grid for flight. The last Trigger argument
			// is -1 for plain or booster cargo and -2 for a Rocket pair.
			Cell = null;
			Trigger(true, true, CargoType != BoardObjectType.Rocket ? -1 : -2);
		}

		yield return DoDie_Fly();

		target.Change -= Target_Change;
		Board.ShareInfoRocket.Active.Remove(this);

		yield return DoDie_Explode();
		Remove(true);
	}


	private void Target_Change()
	{
		// Runs on each Change of the target cell. If the priority differs from the one recorded at
		// selection, a new target is picked and steering is reset so the turn logic starts over.
		if (GetPriority(target) != targetPriority)
		{
			target.Change -= Target_Change;
			target = FindTarget(out targetPriority);
			targetObject = target.Solid;
			target.Change += Target_Change;

			flyRotate = false;
			flyTune = false;
			flyAngular = 0f;
		}
	}

	private IEnumerator DoDie_Fly()
	{
		Animator.Play("Flight");

		while (true)
		{
			Vector2 distance = target.Position - (Vector2)transform.localPosition;
			float desireAngle = Mathf.Atan2(distance.y, distance.x);

			if (desireAngle < 0)
				desireAngle = desireAngle + 2 * Mathf.PI;

			float delta = desireAngle - flyAngle;
			
			// While flyAngular is 0 the heading does not change. The turn starts once, when the
			// target is more than 339.53055 units away.
			if (!flyRotate && !flyTune && distance.magnitude > 339.53055f)
			{
				flyRotate = true;
				flyAngular = flySpeedAngular;
			}

			// This is the remaining turn in the flySign direction, folded into [0, 2π). Example:
			// heading π/2, target at 0 and flySign -1 give total π/2.
			float total = delta * flySign;

			total = total + 2 * Mathf.PI;
			total = total % (2 * Mathf.PI);

			// With less than 45° of turn left, the rate is re-fitted once to 2·total·flySpeed/t,
			// where t is built from distance, sin(total) and total. A t that is not positive keeps
			// the old rate.
			if (flyRotate && !flyTune && total < 45 * Mathf.PI / 180)
			{
				flyTune = true;

				// s = a * t
				float a = distance.magnitude;

				// t = s / a
				float t = a / 2 / Mathf.Sin(total) * 2*total;
				
				if (t > 0)
					flyAngular = total * flySpeed / t * 2;
			}

			// A gap smaller than one step snaps the heading to the target. Otherwise the heading
			// moves flyAngular·fixedDeltaTime in the flySign direction and wraps into [0, 2π).
			if (Mathf.Abs(delta) < flyAngular * Time.fixedDeltaTime)
			{
				flyAngle = desireAngle;
			}
			else
			{
				flyAngle += flySign * flyAngular * Time.fixedDeltaTime;
				flyAngle = flyAngle + 2*Mathf.PI;
				flyAngle = flyAngle % (2 * Mathf.PI);
			}
			
			Vector2 velocity = new Vector2(
				Mathf.Cos(flyAngle),
				Mathf.Sin(flyAngle)
			) * flySpeed;

			transform.rotation = Quaternion.AngleAxis(flyAngle * (180 / Mathf.PI) - 90, Vector3.forward);
			transform.localPosition += (Vector3)velocity * Time.fixedDeltaTime;

			// The check uses the distance measured before this step's move, so the final step is
			// still taken once the rocket is within 28 units.
			if (distance.magnitude < 28f)
				break;

			yield return new WaitForFixedUpdate();
		}
	}

	private IEnumerator DoDie_Explode()
	{
		App.Audio.PlayShot(Sound.bomb_activate_2, 0.05f, 1f);
		

		// Animation Explode
		Animator.Play("Explode");
		Explode.gameObject.SetActive(true);
		Explode.Play();

		// Handle target type
		if (CargoType != BoardObjectType.Chip && CargoType != BoardObjectType.Rocket)
		{
			// Cover
			if (CargoCover)
			{
				if (!target.HasCover && !target.IsBreakCover)
					Board.CreateObject(BoardObjectType.Cover, target);
			}

			// Aims
			var aims = target.Where(x => x.Type == BoardObjectType.RocketAim).ToList();
			foreach (var aim in aims)
				aim.Remove(true);

			var obj = Board.CreateObject(CargoType, target, CargoCouter);
			obj.Activate();
		}
		else
		{
			target.Touch(TouchType.Rocket, source, null, null, CargoCover);
		}
		
		// Move explode
		transform.localPosition = target.Position;

		// Wait explode
		while (Explode.IsAlive())
			yield return null;
	}

	private Cell FindTarget(out int priority)
	{
		try
		{
			if (source == null)
				throw new InvalidOperationException("Can't be finding target if source is null");

			// Candidates are floored cells in the active area other than the source, ordered by
			// GetPriority. First throws when there are none, and the deferred query scores every
			// cell again when buffer is built.
			var orderd = Board.Cells.Where(x => x.InActiveArea).Where(x => x.HasFloor).Where(x=>x != source).Select(x => new {cell = x, priority = GetPriority(x)}).OrderByDescending(x => x.priority);
			var topmostPriority = priority = orderd.First().priority;

			var buffer = orderd.Where(x => x.priority == topmostPriority).Select(x => x.cell).ToList();
			
			// Ties are broken at random; for example, scores 12, 12 and 3 give a random pick
			// between the two 12 cells.
			return buffer[Board.Random.Range(0, buffer.Count)];
		}
		finally
		{
		}
	}

	/// <summary>
	/// Scores a cell: 0 when another active rocket targets it, 1000 for a RocketAim, 0 for a
	/// PotBank. Otherwise it sums small adjustments plus bonuses for open goals, boosters and
	/// runes.
	/// </summary>
	private int GetPriority(Cell cell)
	{
		// Check null
		if (cell == null)
			throw new ArgumentNullException("cell");
	
		if (source == null)
			throw new InvalidOperationException("source cannot be null");

		// Invalidate cell
		if (Board.ShareInfoRocket.Active.Any(x => x != this && x.target == cell))
			return 0;

		// Calc priority
		int priority = 0;

		// Has rocket aim
		if (cell.HasType(BoardObjectType.RocketAim))
			return 1000;

		// Has potbank
	    if (cell.HasType(BoardObjectType.PotBank))
	        return 0;

        // More far, more better
        int distance = Cell.Manhattan(source, cell);

		// Not work far
		if (distance <= 1)
			priority--;

		// If need activate target without cover but has it
		if (CargoCover && !cell.HasCover)
			priority += 10;

		// If NOT need to activate target with cover but has it
		if (!CargoCover && cell.HasCover)
			priority += 1;
		
		// Is current cell destroy
		if (cell.IsBreakTouch || cell.IsBreakFall)
			priority += 1;

		// Not have solid object
		if (cell.Solid == null && !cell.IsBreakFall && !cell.IsBreakMatch)
			priority--;

		// Check targets
		foreach (var target in Board.Targets)
		{
			// Each unfinished goal except Rune, Cover and Color adds 10 when a living object of
			// its type is here. A Chip counts only if its counter equals the goal counter, and
			// newborn Ice loses one point.
			if (target.amount == 0) continue;
			if (target.type == BoardObjectType.Rune) continue;
			if (target.type == BoardObjectType.Cover) continue;
			if (target.type == BoardObjectType.Color) continue;

			BoardObject obj = cell.FirstOrDefault(o => o.Type == target.type && o.State != BoardObjectState.Die);
			if (obj == null)
				continue;

			// Select only target
			if (obj.Type != BoardObjectType.Chip || target.counter == obj.Counter)
				priority += 10;

			if (obj.Type == BoardObjectType.Ice && obj.GetComponent<BoardGrowable>().IsNewborn)
				priority--;
		}

		// Find boosters target
		if (Board.Targets.Any(x => x.type == BoardObjectType.Boosters && x.amount > 0))
		{
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Missile)
				priority += 10;
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Bomb)
				priority += 10;
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Rocket)
				priority += 10;
		}

		// Find rune target
		if (Board.Targets.Any(x => x.type == BoardObjectType.Rune && x.amount > 0))
		{
			// Breadth-first search from the cell along Aback links, stopping at the first hit. A
			// rune elsewhere adds 10; a rune on the cell itself adds 10 only if the cell breaks on
			// match; a rune-producing generator adds 10 only when numRunes is 0. Floorless cells
			// are not expanded.
			int numRunes = Board.CountOf(BoardObjectType.Rune, -1);

			HashSet<Cell> visited = new HashSet<Cell>();
			Queue<Cell> queue = new Queue<Cell>();

			queue.Enqueue(cell);
			visited.Add(cell);

			while (queue.Count > 0)
			{
				Cell item = queue.Dequeue();

				if (!item.HasFloor)
					continue;
	
				foreach (var back in item.Aback)
				{
					if (!visited.Contains(back))
					{
						visited.Add(back);
						queue.Enqueue(back);
					}
				}

				if (item.Any(x=>x.Type == BoardObjectType.Rune))
				{
					if (item == cell)
					{
						if (cell.IsBreakMatch)
						{
							priority += 10;
						}

						break;
					}
					
					priority += 10;
					break;
				}
				
				if (item.Any(x=>x.Type == BoardObjectType.Generator && ((BoardGenerator)x).Picker.Weights.Any(y=>y.type == BoardObjectType.Rune)) &&
					numRunes == 0)
				{
					priority += 10;
					break;
				}
			}
		}

		// Find boosters target
		if (Board.IsCompleted)
		{
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Missile)
				priority += 50;
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Bomb)
				priority += 50;
			if (cell.Solid && cell.Solid.Type == BoardObjectType.Color)
				priority -= 50;
		}
		
		return priority;
	}
}
