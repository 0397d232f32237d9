/*
 * Names the game's inventory items both as an enum and as string constants used as item IDs.
 * IsValid checks a name only against enum member names, so constants without a member, such as
 * "StrongboxCoin", "Turn" or "Rocket", count as invalid.
 */
using System;

public static class Item
{
	public enum Enum
	{
		Cheese = 0,
		Coin = 1,
		Life = 2,
		Life_Unlim = 3,
		Booster_1 = 4,
		Booster_2 = 5,
		Booster_3 = 6,
		Booster_Hammer = 7
	}

	public const string CHEESE = "Cheese";

	public const string COIN = "Coin";

	public const string STRONGBOX_COIN = "StrongboxCoin";

	public const string LIFE = "Life";

	public const string LIFE_UNLIM = "Life_Unlim";

	public const string BOOSTER_1 = "Booster_1";

	public const string BOOSTER_2 = "Booster_2";

	public const string BOOSTER_3 = "Booster_3";

	public const string BOOSTER_HAMMER = "Booster_Hammer";

	public const string TURN = "Turn";

	public const string ROCKET = "Rocket";

	public const string MISSILE = "Missile";

	public const string BOMB = "Bomb";

	public const string COLOR = "Color";

	public static bool IsValid(Enum itemEnum)
	{
		return IsValid(itemEnum.ToString());
	}

	/// <summary>
	/// Compares exactly and case-sensitively: "Coin" is valid, while "coin" is not.
	/// </summary>
	public static bool IsValid(string itemName)
	{
		foreach (Enum value in System.Enum.GetValues(typeof(Enum)))
		{
			if (itemName == value.ToString())
			{
				return true;
			}
		}
		return false;
	}
}
