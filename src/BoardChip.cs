/*
 * Plays out the death of a plain chip. Touch marks it dead, splashes its cell and picks one of
 * three endings: chips hit by a color bomb are pulled spiralling into the bomb's cell, chips in a
 * match with a result fly into the source cell, where the source chip creates the merged object,
 * and any other chip shrinks in place or punches. Reset restores the sprite, color and match
 * effect that these endings change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RandomExtensions;
using UnityEngine;

public static class ParticleSystemExtension
{
	public static void SetColor(this ParticleSystem particleSystem, Color color)
	{
		var main = particleSystem.main;
		// Replaces the start color with one constant color, not a gradient.
		main.startColor = new ParticleSystem.MinMaxGradient(color);
	}
}

public class BoardChip : BoardObject
{
	public ParticleSystem MatchFX;
	public ParticleSystem MergeFX;
	public ParticleSystem ColorFX;
	public List<Sprite> Sprites;
	public List<Color> Colors;

	/// <summary>
	/// Looks the component up again on every access.
	/// </summary>
	public SpriteRenderer sprite { get { return GetComponent<SpriteRenderer>(); } }
	public float brightness { get { return GetComponent<ColorMatrix>().Brightness; } set { GetComponent<ColorMatrix>().Brightness = value; } }

	/// <summary>
	/// Stored before the Die check, so a touch on an already dead chip is still recorded.
	/// </summary>
	public TouchArgs LastTouch;
	public override void Reset(int counter)
	{
		base.Reset(counter);
		Sorter.Layer = BoardSorter.BoardLayer.Solid;
		Sorter.Order = 0;
		// counter indexes Sprites, so it must be a valid index into that list.
		sprite.sprite = Sprites[counter];
		sprite.color = Color.white;
		brightness = 0;
		FlyImage = sprite.sprite;
		MatchFX.transform.DOKill();
		// DoDie turns MatchFX on and shrinks it to zero, so its scale and active state are
		// restored here.
		MatchFX.transform.localScale = Vector3.one;
		MatchFX.gameObject.SetActive(false);
		MatchFX.SetColor(Colors[Counter]);

		brightness = 0;
	}
	public override bool Touchable(TouchArgs args)
	{
		// Matches of one or two cells don't touch chips; larger matches and other touch types go
		// to the base check.
		var isMatchTouch = args.type == TouchType.Match && args.match.Count <= 2;
		return base.Touchable(args) && !isMatchTouch;
	}
	public override void Touch(TouchArgs args)
	{
		LastTouch = args;
		if (State == BoardObjectState.Die)
			return;
		State = BoardObjectState.Die;

		// Match and Color touches splash as SplashChipMatch, every other touch type as
		// SplashChipPower.
		var type = args.type == TouchType.Match || args.type == TouchType.Color ? TouchType.SplashChipMatch : TouchType.SplashChipPower;
		Board.DoSplashTouch(Cell, type, args.splash);

		if (args.type == TouchType.Match)
			transform.localPosition = Cell.Position;

		// A Color touch starts the pull, a Match with a merge result starts the merge, and any
		// other touch starts DoDie.
		if (args.type == TouchType.Color)
			StartCoroutine(DOColorDie(args));
		else
		if (args.type == TouchType.Match && args.match.Result != null)
			StartCoroutine(DoMerge(args.match));
		else
		if (args.type != TouchType.Color)
			StartCoroutine(DoDie());
	}

	IEnumerator DoMerge(CellMatch merge)
	{
		// Every chip in the merge removes itself after 0.41 seconds, but only the chip on the
		// source cell creates the result object there.
		var isSource = merge.Source == Cell;
		IsHidden = false;
		if (!isSource)
		{
			MergeTo(merge.Source, 0.41f);
		}

		yield return new WaitForSeconds(0.41f);
		if (isSource)
		{
			Board.CreateObject(merge.Result.Value, merge.Source, merge.ResultCounter).Merged(merge);
		}
		IsHidden = false;
		Remove();
	}

	IEnumerator DoDie()
	{
		// With no target or an amount of 0 or less the chip shrinks in place, and at 3 or more it
		// punches. For 1 or 2 it counts dying chips of its counter, itself included: with amount 2
		// and 3 dying chips, 2 < 3, so it dies in place; with 2 dying it punches.
		var target = Board.GetTargetFor(this);
		var dieInPlace = false;
		if (target == null)
			dieInPlace = true;
		else
		if (target.amount <= 0)
			dieInPlace = true;
		else
		if (target.amount >= 3)
			dieInPlace = false;
		else
        {
			var dieing = Board.Objects.Count(x => x.Type == BoardObjectType.Chip && x.Counter == Counter && x.State == BoardObjectState.Die);
			dieInPlace = target.amount < dieing;
		}
		if (dieInPlace)
        {
			// It grows to 1.1 for 0.075 s, then shrinks to 0.5 and fades over the remaining 0.225
			// s, so the whole animation fits the 0.3 s wait below.
			var wait = 0.075f;
			var scaleDown = 0.3f - wait;
			yield return null;
			MatchFX.gameObject.SetActive(true);
			MatchFX.transform.DOScale(Vector3.zero, scaleDown).SetDelay(wait).SetEase(Ease.OutSine);
			transform.DOScale(Vector3.one*1.1f, wait).SetEase(Ease.InSine);
			transform.DOScale(Vector3.one*0.5f, scaleDown).SetDelay(wait).SetEase(Ease.OutSine);
			sprite.DOFade(0, scaleDown).SetDelay(wait);
		}
		else
        {
			yield return null;
			// The punch's completion isn't yielded; the fixed 0.3 s wait below covers the 0.3 s
			// punch.
			transform.DOPunchScale(0.3f * Vector3.one, 0.3f, 0).WaitForCompletion();
		}
		yield return new WaitForSeconds(0.3f);
		Remove();
	}

	//_______________________________________________________________________________________________________ColorDie
	IEnumerator DOColorDie(TouchArgs args)
	{
		// With Cell cleared and the chip on the overlay layer, it leaves the grid and draws above
		// the other chips while it flies.
		Cell = null;
		Sorter.Layer = BoardSorter.BoardLayer.Overlay;
		Sorter.Order = 0;
		float defaultTime = 2.6f;
		transform.DOKill();

		transform.DOScale(Vector3.one, 0.2f);
		transform.DOLocalMove(transform.localPosition, defaultTime);
		// The target is the Floor object in the source cell; First throws if that cell has none.
		var sourcePosition = args.source.First(x => x.Type == BoardObjectType.Floor).transform.position;
		var dist = (sourcePosition - transform.position).magnitude;
		// The move time is the distance clamped to 1 to 2.6, then scaled by a random 0.95 to 1.3:
		// a distance of 0.4 gives 1 and then 0.95 to 1.3 s, a distance of 5 gives 2.6 and then
		// about 2.47 to 3.38 s.
		var moveTime = Mathf.Min(defaultTime, dist);
		moveTime = Mathf.Max(1, moveTime);
		moveTime = Board.Random.Range(0.95f, 1.3f) * moveTime;
		var moveDelay = dist * 0.01f;
		DOVirtual.Float(0, 1, moveTime, value => brightness = value);
		sprite.DOFade(0, moveTime * 0.75f).SetDelay(moveTime * 0.25f);
		yield return transform.DOMove(sourcePosition, moveTime).SetEase(Ease.InOutExpo).SetDelay(moveDelay);
		// The value goes from 0 to -25, so each update orbits the chip by -(value²) degrees around
		// the source, up to 625. Resetting the local rotation keeps the sprite upright while it
		// spirals.
		DOVirtual.Float(0, -25, moveTime, value =>
		{
			transform.RotateAround(sourcePosition, Vector3.forward, -(value * value));
			transform.localRotation = Quaternion.identity;
		}).SetDelay(moveDelay);

		yield return new WaitForSeconds(moveTime * 1.05f);
		// Ends the remaining tweens and restores brightness and color before the chip is removed.
		transform.DOKill();
		sprite.DOKill();
		brightness = 0;
		sprite.color = Color.white;
		Remove();
	}
}
