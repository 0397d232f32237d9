/// <summary>
/// Kinds of board pieces. Level JSON stores these as numbers, so new values go at the end only.
/// </summary>
public enum BoardObjectType
{
	Floor,
	Chip,
	Missile,
	Rocket,
	Bomb,
	Color,
	Rune,
	RuneCatcher,
	Portal,
	Cover,
	Generator,
	Apples,
	Random,
	PotBank,
	Pot,
	Berry,
	Fence,
	Shield,
	Boosters,
	Ice,
	Sand,
	Cloud,
	RocketAim,
	Tile,
	Highlight,
	Chain,
	Box,
}
