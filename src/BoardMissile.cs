/*
 * A missile piece that, when touched or activated, dies, explodes and fires bullet lines. Its
 * counter selects a 1x1 or 3x3 blast, and Touch may change that: a missile hit picks vertical or
 * horizontal, and a two-cell match with a missile or bomb absorbs that piece. Activate starts
 * DoExplode, which touches the missile's cell, asks the board for lines and starts one DoBullet
 * per line. Bullets come from a reusable pool, and the piece removes itself once the explosion and
 * every bullet have finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoardMissile : BoardObject
{
	public GameObject Fuse;
	public ParticleSystem Explode;
	public GameObject Bullet;

	/// <summary>
	/// Pool of bullet animators reused by DoBullet; an inactive one counts as free.
	/// </summary>
	private List<Animator> bullets;
	private TouchType missileType;
	/// <summary>
	/// The cell the missile exploded from, kept because Cell is cleared during DoExplode while
	/// bullets still use it to size their paths.
	/// </summary>
	private Cell source;

	public BoardMissile()
	{
		this.bullets = new List<Animator>();
		this.CounterChange += this.OnCounterChange;
	}

	public override void Reset(int counter)
	{
		base.Reset(counter);

		foreach (var bullet in this.bullets)
			bullet.gameObject.SetActive(false);

		this.OnCounterChange();
	}
	private void OnCounterChange()
	{
		this.Animator.SetInteger("Type", this.Counter);
		this.Animator.Play("Idle");
		// A counter of 0 gives a 1x1 blast, and any other value gives a 3x3 blast.
		this.missileType = this.Counter == 0 ? TouchType.Missile1x1 : TouchType.Missile3x3;
	}

	public override void Neighbors()
	{
		// The fuse shows only while the missile is alive and its cell, if any, lacks IsBreakFall.
		this.IsFusing = State != BoardObjectState.Die && (this.Cell == null || !this.Cell.IsBreakFall);
	}
	public override void Touch(TouchArgs args)
	{
		try
		{
			if (this.Cell.IsBreakFall)
				return;

			if (State == BoardObjectState.Die)
				return;

			if (args.type == TouchType.Missile)
			{
				int dx = Mathf.Abs(this.Cell.X - args.source.X);
				int dy = Mathf.Abs(this.Cell.Y - args.source.Y);

				// Being farther apart in X than in Y (dx > dy) selects MissileVertical, farther in
				// Y selects MissileHorizontal, and equal distances keep the current type.
				if (dx > dy)
					this.missileType = TouchType.MissileVertical;

				else if (dx < dy)
					this.missileType = TouchType.MissileHorizontal;
			}

			if (args.type == TouchType.Match && args.match.Count == 2)
			{
				var mate = args.match[0] != this.Cell ? args.match[0] : args.match[1];
				if (mate.Solid)
				{
					if (mate.Solid.Type == BoardObjectType.Missile || mate.Solid.Type == BoardObjectType.Bomb)
					{
						// Pairing with a missile gives 1x1 and with a bomb gives 3x3; the partner
						// is removed and this missile moves to the match source before the splash.
						if (mate.Solid.Type == BoardObjectType.Missile)
							this.missileType = TouchType.Missile1x1;
						else if (mate.Solid.Type == BoardObjectType.Bomb)
							this.missileType = TouchType.Missile3x3;

						mate.Solid.Remove(true);
						this.Cell = args.match.Source;
						transform.localPosition = this.Cell.Position;
						this.Board.DoSplashTouch(args.match, TouchType.SplashChipMatch, null);
					}
				}
			}

			this.Activate();
		}
		finally
		{
		}
	}
	public override void Activate()
	{
		try
		{
			if (State == BoardObjectState.Die)
				return;

			// Setting Die first makes repeated Touch or Activate calls return early, so the
			// explosion starts only once.
			this.State = BoardObjectState.Die;

			StartCoroutine(this.DoExplode());
			this.Board.OnBoardObjectActivate(this);
			this.Trigger(true, true, -1);
		}
		finally
		{
		}
	}
	private IEnumerator DoExplode()
	{
		source = this.Cell;
		App.Audio.PlayShot(Sound.bomb_activate_1, 0.05f, 0.5f);
		Animator.Play("Explode");
		yield return new WaitForSeconds(0.35f);

		var splash = new HashSet<Cell>();
		splash.Add(this.Cell);
		this.Cell.Touch(TouchType.Missile, this.Cell, null, splash, false);

		var lines = this.Board.DoMissiles(this.Cell, missileType, splash);
		for (int index = 0; index < lines.Count; index++)
		{
			var current = lines[index];

			var first = current.Path[0];
			// Infinite lines pass null as last, which DoBullet treats as a 15-cell flight lasting
			// 0.8 s.
			var last = current.Infinite ? null : current.Path[current.Path.Count - 1];
			StartCoroutine(this.DoBullet(first, last, current.Direction, this.Cell));
		}

		yield return new WaitForSeconds(0f);
		this.Cell = null;

		while (Explode.IsAlive(true))
			yield return null;

		while (bullets.Any(x => x.gameObject.activeSelf))			// wait all missiles die
			yield return null;

		Explode.transform.eulerAngles = Vector3.zero;
		this.Remove(true);
	}

	private IEnumerator DoBullet(Cell first, Cell last, Vector2 direction, Cell origin)
	{
		var bullet = bullets.FirstOrDefault(x => !x.gameObject.activeSelf);
		if (bullet == null && Bullet != null)
		{
			bullet = Instantiate(Bullet).GetComponent<Animator>();
			bullet.transform.SetParent(transform, false);
			bullets.Add(bullet);
		}

		bullet.gameObject.SetActive(true);
		bullet.transform.localPosition = first.Position - origin.Position;

		if (direction == Vector2.left)
		{
			bullet.transform.localScale = new Vector3(-1, 1, 1);
			bullet.transform.localEulerAngles = new Vector3(0, 0, 0);
		}
		else if (direction == Vector2.right)
		{
			bullet.transform.localScale = new Vector3(1, 1, 1);
			bullet.transform.localEulerAngles = new Vector3(0, 0, 0);
		}
		else if (direction == Vector2.down)
		{
			bullet.transform.localScale = new Vector3(1, 1, 1);
			bullet.transform.localEulerAngles = new Vector3(0, 0, 270);
		}
		else if (direction == Vector2.up)
		{
			bullet.transform.localScale = new Vector3(-1, 1, 1);
			bullet.transform.localEulerAngles = new Vector3(0, 0, 270);
		}

		// Flight time is 0.06 s per cell between origin and last, less one. For a last cell three
		// away, numCells is 2 and the time is 0.12 s; an adjacent last cell also gives 0.8 s.
		int numCells = last == null ? 0 : Mathf.Max(Mathf.Abs(origin.X - last.X), Mathf.Abs(origin.Y - last.Y)) - 1;
		float time = (numCells == 0) ? 0.8f : numCells * 0.06f;

		var newScale = new Vector3(15, 1);
		var mask = bullet.GetComponentInChildren<SpriteMask>();

		if (last)
		{
			// The line counts as horizontal when source and last share a row; the mask length is
			// then the X distance, otherwise the Y distance.
			var horizontMissile = this.source.Y == last.Y;
			if (!horizontMissile)
				newScale = new Vector3(Mathf.Abs(this.source.Y - last.Y), 1);
			else
				newScale = new Vector3(Mathf.Abs(this.source.X - last.X), 1);
		}

		// The mask is stretched over the path length in cells (15 when the line is infinite), one
		// Cell.SIZE per cell, and -168 is the starting x.
		mask.transform.localScale = newScale * 100;
		mask.transform.localPosition = mask.transform.localPosition.WithNewX(-168 + (newScale.x / 2 * Cell.SIZE));
		
		yield return new WaitForSeconds(time);

		if (last)
		{
			var splashGO = mask.transform.parent.Find("Splash FX").gameObject;
			splashGO.SetActive(true);
			splashGO.GetComponent<Animator>().Play(0);
			// The impact effect is placed at the last cell, (length - 2) cells along the bullet.
			splashGO.transform.localPosition = splashGO.transform.localPosition.WithNewX((newScale.x - 2) * Cell.SIZE);
			yield return new WaitForSeconds(1f);
			splashGO.SetActive(false);
		}

		// The bullet stays visible one more second before returning to the pool, and DoExplode
		// waits for that.
		yield return new WaitForSeconds(1f);
		bullet.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds world-space axis-aligned bounds: each transformed extent axis adds its absolute
	/// components, so a rotated box is fully enclosed.
	/// </summary>
	public Bounds TransformBounds(Transform _transform, Bounds _localBounds)
	{
		var center = _transform.TransformPoint(_localBounds.center);

		var extents = _localBounds.extents;
		var axisX = _transform.TransformVector(extents.x, 0, 0);
		var axisY = _transform.TransformVector(0, extents.y, 0);
		var axisZ = _transform.TransformVector(0, 0, extents.z);

		extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
		extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
		extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

		return new Bounds { center = center, extents = extents };
	}

	private bool IsFusing
	{
		get { return this.Fuse.activeSelf; }
		set { this.Fuse.SetActive(value); }
	}
}
