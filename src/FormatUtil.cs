using System.Collections.Generic;

/// <summary>
/// Форматирование таймеров, монет и цен для текста интерфейса
/// </summary>
public static class FormatUtil
{
	/// <summary>
	/// Unit letters (day, hour, minute, second) per locale; unknown locales use English.
	/// </summary>
	private static readonly Dictionary<string, string[]> units = new Dictionary<string, string[]>
	{
		{ "EN", new[] { "d", "h", "m", "s" } },
		{ "RU", new[] { "д", "ч", "м", "с" } },
		{ "FR", new[] { "j", "h", "min", "s" } },
		{ "DE", new[] { "T", "Std", "Min", "Sek" } },
		{ "IT", new[] { "g", "h", "min", "s" } },
	};

	private static string Locale
	{
		get { return App.Instance != null && App.Config != null ? App.Config.Locale : "EN"; }
	}

	/// <summary>
	/// A countdown such as "2d 03:04:05" or "03:04:05"; compact gives the two largest non-zero units
	/// as a duration, such as "1h 30m" or "45s". Negative time counts as its absolute value with a
	/// minus sign.
	/// </summary>
	public static string GetLocalizedTimer(long seconds, bool compact = false)
	{
		string sign = seconds < 0 ? "-" : string.Empty;
		if (seconds < 0)
		{
			seconds = -seconds;
		}
		string[] unit;
		if (!units.TryGetValue(Locale, out unit))
		{
			unit = units["EN"];
		}
		long[] parts = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };

		if (!compact)
		{
			string clock = string.Format("{0:00}:{1:00}:{2:00}", parts[1], parts[2], parts[3]);
			return sign + (parts[0] > 0 ? parts[0] + unit[0] + " " + clock : clock);
		}

		List<string> shown = new List<string>();
		for (int i = 0; i < parts.Length && shown.Count < 2; i++)
		{
			if (parts[i] > 0)
			{
				shown.Add(parts[i] + unit[i]);
			}
		}
		return shown.Count == 0 ? "0" + unit[3] : sign + string.Join(" ", shown.ToArray());
	}

	/// <summary>
	/// "mm:ss" under an hour, "h:mm:ss" from an hour; negative time shows "00:00".
	/// </summary>
	public static string GetTimer2(int seconds)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		int hours = seconds / 3600;
		return hours > 0
			? string.Format("{0}:{1:00}:{2:00}", hours, seconds / 60 % 60, seconds % 60)
			: string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
	}

	/// <summary>
	/// Thousands grouped: "12,345" in English, "12 345" elsewhere.
	/// </summary>
	public static string GetLocalizedCoinAmount(int amount)
	{
		string separator = Locale == "EN" ? "," : " ";
		return amount.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(",", separator);
	}

	/// <summary>
	/// Currency before the amount, as the offer popups show it ("USD 4.99"); empty until the store
	/// has reported the price.
	/// </summary>
	public static string GetLocalizedProductCost(AppProduct product)
	{
		if (product == null || string.IsNullOrEmpty(product.StoreCost))
		{
			return string.Empty;
		}
		return string.IsNullOrEmpty(product.StoreCurrency) ? product.StoreCost : product.StoreCurrency + " " + product.StoreCost;
	}
}
