/// <summary>
/// What hits a cell: a match, a colour bomb, the splash of a dying chip, or a special's blast.
/// </summary>
public enum TouchType
{
	Match,
	Color,
	SplashChipMatch,
	SplashChipDie,
	SplashChipPower,
	Missile,
	Missile1x1,
	Missile3x3,
	MissileHorizontal,
	MissileVertical,
	Explode,
	Explode5x5,
	Explode7x7,
	ExplodeAll,
	Cluster,
	Rocket,
	Hammer,
}
