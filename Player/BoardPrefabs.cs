// The piece prefabs that scene "Main" gives the Board (Board.Prefabs), one per piece type the levels use; art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Modules.Board.Scripts;

public static class BoardPrefabs
{
	static T Piece<T>(GameObject holder, BoardObjectType type, bool solid, Action<T> set = null) where T : BoardObject
	{
		var go = new GameObject(type.ToString(), typeof(SpriteRenderer), typeof(BoardSorter), typeof(ColorMatrix), typeof(Animator));
		go.transform.SetParent(holder.transform, false);
		go.GetComponent<BoardSorter>().Layer = BoardSorter.BoardLayer.Solid;
		var o = go.AddComponent<T>();
		o.Type = type;
		o.IsSolid = solid;
		UnityEngine.StandIn.Engine.FillPlaceholders(go);
		if (set != null) set(o);
		return o;
	}

	static void Set(object o, string name, object value)
	{
		for (var t = o.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
			if (f != null) { f.SetValue(o, value); return; }
		}
		throw new MissingFieldException(name);
	}

	public static void Fill(Board board, GameObject holder)
	{
		var sprites = Enumerable.Range(0, 6).Select(i => Resources.Load<Sprite>("Chip" + i)).ToList();
		var colors = Enumerable.Range(0, 6).Select(i => Color.white).ToList();
		var bullet = new GameObject("Bullet", typeof(Animator));
		bullet.transform.SetParent(holder.transform, false);
		new GameObject("Mask", typeof(SpriteMask)).transform.SetParent(bullet.transform, false);
		new GameObject("Splash FX", typeof(Animator)).transform.SetParent(bullet.transform, false);
		var graphics = Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(BoardGenerator).GetNestedType("Graphics", System.Reflection.BindingFlags.NonPublic)));
		board.Prefabs = new List<BoardObject>
		{
			Piece<BoardFloor>(holder, BoardObjectType.Floor, false),
			Piece<BoardChip>(holder, BoardObjectType.Chip, true, o => { o.Sprites = sprites; o.Colors = colors; }),
			Piece<BoardGenerator>(holder, BoardObjectType.Generator, false, o => Set(o, "graphics", graphics)),
			Piece<BoardBomb>(holder, BoardObjectType.Bomb, true, o => o.IsActivable = true),
			Piece<BoardColor>(holder, BoardObjectType.Color, true, o => { o.IsActivable = true; Set(o, "colorMatrices", new ColorMatrix[0]); }),
			Piece<BoardRocket>(holder, BoardObjectType.Rocket, true, o => o.IsActivable = true),
			Piece<BoardMissile>(holder, BoardObjectType.Missile, true, o => { o.IsActivable = true; o.Bullet = bullet; }),
			Piece<BoardGrowableSand>(holder, BoardObjectType.Sand, false, o => o.IsBreakFall = true),
			Piece<BoardObstacleBox>(holder, BoardObjectType.Box, true, o => { o.IsBreakFall = true; o.TouchByMatch = true; o.IsBreakMissile = true; }),
			Piece<BoardFence>(holder, BoardObjectType.Fence, false, o => Set(o, "sprites", Enumerable.Range(0, 4).Select(i => Resources.Load<Sprite>("Fence" + i)).ToArray())),
			Piece<BoardPortal>(holder, BoardObjectType.Portal, false),
			Piece<BoardPot>(holder, BoardObjectType.Pot, true, o => { o.IsBreakFall = true; o.TouchByMatch = true; }),
			Piece<BoardPotBank>(holder, BoardObjectType.PotBank, true, o => { o.IsBreakFall = true; Set(o, "sprites", Enumerable.Range(0, 4).Select(i => Resources.Load<Sprite>("PotBank" + i)).ToArray()); }),
			Piece<BoardRocketAim>(holder, BoardObjectType.RocketAim, false),
			Piece<BoardRune>(holder, BoardObjectType.Rune, true),
			Piece<BoardRuneCatcher>(holder, BoardObjectType.RuneCatcher, false),
			Piece<BoardObject>(holder, BoardObjectType.Tile, false),
			Piece<BoardObject>(holder, BoardObjectType.Highlight, false),
			Piece<BoardGrowableIce>(holder, BoardObjectType.Ice, false, o => o.numOfNewborns = 1),
			Piece<BoardCover>(holder, BoardObjectType.Cover, false),
			Piece<BoardObstacleCloud>(holder, BoardObjectType.Cloud, false, o => { o.IsBreakFall = true; o.IsBreakMatch = true; o.IsBreakTouch = true; o.TouchByMatch = true; }),
			Piece<BoardObstacleChain>(holder, BoardObjectType.Chain, false, o => { o.IsBreakFall = true; o.IsBreakTouch = true; }),
			Piece<BoardObstacleShield>(holder, BoardObjectType.Shield, true, o => { o.IsBreakFall = true; o.TouchByMatch = true; o.IsBreakMissile = true; }),
			Piece<BoardObstacleApples>(holder, BoardObjectType.Apples, true, o => { o.IsBreakFall = true; o.TouchByMatch = true; o.IsBreakMissile = true; Set(o, "sprites", Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Apples" + i)).ToList()); }),
			Piece<BoardBerry>(holder, BoardObjectType.Berry, true),
		};
	}
}
