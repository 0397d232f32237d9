/// <summary>
/// Holds the choices for opening a level: a combinable set of booster flags, switches for super
/// game and fast UI, and an optional seed that is fixed at construction.
/// </summary>
public class OpenLevelOptions {
	[System.Flags]
	public enum Booster {
		None    = 0,
		Booster_1 = 1 << 0,
		Booster_2 = 1 << 1,
		Booster_3 = 1 << 2,
	}
	public	 Booster	Boosters;
	public	 bool		DisableSuperGame;
	public	readonly int?	Seed;
	public	 bool		FastUI;

	public OpenLevelOptions (int? seed = null) {
		Seed	= seed;
	}
}
