/*
 * Defines the user's saved state as serializable data: inventory, timers, quests, decor, mail and
 * offers. Named timers are stored as ID/value records that every timestamp property reads and
 * writes through GetTimestamp and SetTimestamp. Inventory entries are created on first access by
 * GetItem. Lives regenerate, and unlimited-life time drains, lazily whenever they are read, using
 * App.Timestamp and the database settings. Quests form days in list order, separated by quests
 * marked IsDayEnd, and Validate removes duplicate timers and adds any quests from the database
 * that the user lacks.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Пользователь
/// </summary>
[Serializable]
public class AppUser
{
	public string Version = "0.0.0";
	public string Device;

	#region EXP

	/// <summary>
	/// Marked non-serialized so this counter starts at 0 on every load, while Attempt below is
	/// saved.
	/// </summary>
	[NonSerialized]
	public int AttemptBySession = 0;
	public int Attempt = 0;

	#endregion

	public int Progress;
	public bool LevelOpened;
	public int ProgressOnWormStart;
	public StrongboxManager.State StrongboxState;
	public int DailyPreset;
	public int DailyDay;

	public List<UserQuest> Quests = new List<UserQuest>();
	public List<UserDecor> Decors = new List<UserDecor>();
	public List<UserMail> Mailbox = new List<UserMail>();
	public List<UserTimer> Timers = new List<UserTimer>();
	public List<UserOffer> Offers = new List<UserOffer>();
	public List<Quantity> Items = new List<Quantity>();

	#region PROPERS

	/// <summary>
	/// Временная метка жизней
	/// </summary>
	public long LifeTimestamp
	{
		get
		{
			return GetTimestamp("life");
		}
		set
		{
			SetTimestamp("life", value);
		}
	}

	/// <summary>
	/// Временная метка жизней
	/// </summary>
	public long LifeUnlimTimestamp
	{
		get
		{
			return GetTimestamp("life_unlim");
		}
		set
		{
			SetTimestamp("life_unlim", value);
		}
	}

	/// <summary>
	/// Временная метка ежедневного бонуса
	/// </summary>
	public long DailyTimestamp
	{
		get
		{
			return GetTimestamp("daily");
		}
		set
		{
			SetTimestamp("daily", value);
		}
	}

	/// <summary>
	/// Временная метка скарбницы
	/// </summary>
	public long StrongboxTimestamp
	{
		get
		{
			return GetTimestamp("strongbox");
		}
		set
		{
			SetTimestamp("strongbox", value);
		}
	}

	/// <summary>
	/// Временная метка ивента Червь
	/// </summary>
	public long WormTimestamp
	{
		get
		{
			return GetTimestamp("worm");
		}
		set
		{
			SetTimestamp("worm", value);
		}
	}
	#endregion

	public long GetTimestamp(string key)
	{
		foreach (var time in Timers)
			if (time.ID == key)
				return time.Value;

		// A missing timer reads as 0, the same as an unset one.
		return 0;
	}

	public void SetTimestamp(string key, long value)
	{
		for (int i = 0; i < Timers.Count; i++)
		{
			if (Timers[i].ID == key)
			{
				// Writing 0 deletes the record, so 0 and "absent" mean the same. Only the first
				// record with the ID is changed.
				if (value == 0)
				{
					Timers.RemoveAt(i);
				}
				else
				{
					Timers[i].Value = value;
				}

				return;
			}
		}
		// An unknown key is appended, even when the value is 0.
		Timers.Add(new UserTimer { ID = key, Value = value });
	}

	public int NumCheese
	{
		get { return GetItem("Cheese").Amount; }
		set { GetItem("Cheese").Amount = value; }
	}

	public int NumCoins
	{
		get { return GetItem("Coin").Amount; }
		set { GetItem("Coin").Amount = value; }
	}

	public int NumStrongboxCoins
	{
		get { return GetItem("StrongboxCoin").Amount; }
		set { GetItem("StrongboxCoin").Amount = value; }
	}

	/// <summary>
	/// Количество жизней a.k.a. турнов
	/// </summary>
	public int NumLifes
	{
		get
		{
			// Regeneration is applied before reading, so the value reflects time passed since the
			// last access.
			LifeRefresh();
			return GetItem("Life").Amount;
		}
		set
		{
			// The first refresh credits regeneration up to now before the overwrite. The second
			// clamps the new value and handles the limit. For example, with a limit of 5 and a
			// full stock, the first refresh sets LifeTimestamp to now; setting 4 then adds
			// nothing, so regeneration counts from the moment the life was spent.
			LifeRefresh();
			GetItem("Life").Amount = value;
			LifeRefresh();
		}
	}

	void LifeRefresh()
	{
		var curr = GetItem("Life").Amount;
		if (curr < 0)
			GetItem("Life").Amount = 0;

		// Пополнение 
		if (curr < App.Data.Setting.LifeLimit)
		{
			// Whole timeouts since LifeTimestamp are converted into lives, up to the limit. For
			// example, with LifeTimeout 1800, limit 5, 2 lives, LifeTimestamp 10000 and now 14000,
			// the elapsed time is 4000, which adds 2 lives for a total of 4. LifeTimestamp moves
			// to 13600, so the remaining 400 seconds count toward the next life.
			int lowtime = (int)Mathf.Max(App.Timestamp - LifeTimestamp, 0);
			int add = (int)Mathf.Floor(lowtime / App.Data.Setting.LifeTimeout);
			add = Math.Min(add, App.Data.Setting.LifeLimit - curr);
			if (add > 0)
			{
				GetItem("Life").Amount = curr + add;
				LifeTimestamp += add * App.Data.Setting.LifeTimeout;
			}
		}
		
		// At or above the limit the amount is clamped, and the timer restarts from now, so no
		// regeneration builds up while the stock is full.
		if (curr >= App.Data.Setting.LifeLimit)
		{
			GetItem("Life").Amount = App.Data.Setting.LifeLimit;
			LifeTimestamp = App.Timestamp;
		}
	}
	

	/// <summary>
	/// Количество жизней a.k.a. турнов
	/// </summary>
	public int NumLifesUnlim
	{
		get
		{
			UpdateLifeUnlim();
			return GetItem("Life_Unlim").Amount;
		}
	}

	/// <summary>
	/// Пересчет анлим жизней по Life_Unlim таймеру
	/// </summary>
	void UpdateLifeUnlim()
	{
		// A negative timestamp means the timer is off, and it is restarted from now before the
		// drain is computed.
		if (LifeUnlimTimestamp < 0) LifeUnlimTimestamp = App.Timestamp;

		var curr = GetItem("Life_Unlim").Amount;
		if (LifeUnlimTimestamp < App.Timestamp)
		{
			int lowtime = (int)Mathf.Max(App.Timestamp - LifeUnlimTimestamp, 0);
			// Each whole LifeUnlimTimeout that has passed removes one unit, never going below 0.
			// The timestamp advances by whole units only, so partial time carries over. For
			// example, with a timeout of 3600, a timestamp of 1000 and now 8300, 2 units are
			// removed and the timestamp becomes 8200.
			int lowBarsAmount = (int)Mathf.Floor(lowtime / App.Data.Setting.LifeUnlimTimeout);

			if (lowBarsAmount > 0)
			{
				GetItem("Life_Unlim").Amount = System.Math.Max(curr - lowBarsAmount, 0);
				LifeUnlimTimestamp += lowBarsAmount * App.Data.Setting.LifeUnlimTimeout;
			}
		}

		if (GetItem("Life_Unlim").Amount == 0)
		{
			// -1 marks the timer as stopped. It is stored rather than removed because SetTimestamp
			// deletes only a value of 0.
			LifeUnlimTimestamp = -1;
		}
	}
	/// <summary>
	/// Получить элемен инвентаря
	/// </summary>
	/// <param name="ID"></param>
	/// <returns></returns>
	public Quantity GetItem(string ID)
	{
		// A missing item is created with amount 0 and added to Items, so even reading an item adds
		// it to the saved inventory.
		var curr = Items.FirstOrDefault(x => x.ID == ID);
		if (curr == null)
		{
			curr = new Quantity(ID, 0);
			Items.Add(curr);
		}
		return curr;
	}


	/// <summary>
	/// Получить текущий уровень
	/// </summary>
	/// <returns></returns>
	public LevelInfo GetLevelOrNull(int indexOffset = 0)
	{
		// GroupBy keeps groups in the order each Order value first appears in the database, and
		// Progress plus the offset indexes that sequence. Past the last group the result is null.
		var group = App.Data.Levels.GroupBy(x => x.Order).ElementAtOrDefault(this.Progress + indexOffset);

		if (group == null)
			return null;

		var variants = group.OrderBy(x => x.Group).ToList();

		var selectedLevelInd = App.ServerManager.Session.StatID;
		selectedLevelInd += App.Config.ABOffset;

		// The variant is chosen by session StatID plus ABOffset, modulo the number of variants.
		// For example, with 3 variants, StatID 7 and offset 0, index 1 is chosen, and the same
		// user keeps getting the same variant.
		return variants[selectedLevelInd % variants.Count];
	}

	public UserDecor GetDecorOrNull(string id)
	{
		var ret = Decors.FirstOrDefault(x => x.ID == id);
		if (ret == null)
		{
			var info = App.Data.Decors.FirstOrDefault(x => x.ID == id);
			if (info == null)
			{
				App.Log(this, "Unknown Decor {0}", id);
				return null;
			}

			// A user record is created only for decor known to the database, starting at State -1,
			// and it is saved into Decors.
			ret = new UserDecor() { ID = info.ID, State = -1};
			Decors.Add(ret);
		}
		return ret;
	}

	/// <summary>
	/// Получить индекс квестового дня
	/// </summary>
	/// <returns></returns>
	public int GetQuestDayIndex()
	{
		// The current day index equals the number of completed day-ending quests.
		return Quests.Count(x => x.State == UserQuest.QuestState.Completed && x.IsDayEnd);
	}

	/// <summary>
	/// Вернуть список квестов текущего дня
	/// </summary>
	/// <returns></returns>
	public List<UserQuest> GetQuestsInDay()
	{
		var ret = new List<UserQuest>();
		int index = GetQuestDayIndex();

		int iDay = 0;
		// Quests are walked in list order, and the day-ending quest belongs to the day it closes.
		// For example, with A, B(end), C, D(end) and B completed, the index is 1; the loop skips A
		// and B, adds C and D, then stops once the day counter passes 1.
		foreach (var q in Quests)
		{
			if (iDay == index)
			{
				ret.Add(q);
			}
			if (q.IsDayEnd)
			iDay++;
			if (iDay > index)
				break;
		}
		
		return ret;
	}

	/// <summary>
	/// Получить количество звёзд в текущем квестовом дне
	/// </summary>
	/// <returns></returns>
	public int GetStarsInDay()
	{
		return GetQuestsInDay().Sum(q => q.Cost);
	}

	/// <summary>
	/// Количество звёзд, набранных в текущем дне
	/// </summary>
	/// <returns></returns>
	public int GetStartInDayCompleted()
	{
		return GetQuestsInDay().Where(q => q.State == UserQuest.QuestState.Completed).Sum(q => q.Cost);
	}

	/// <summary>
	/// Валидация таймеров
	/// </summary>
	public void Validate()
	{
		Dictionary<string, long> dict = new Dictionary<string, long>();
		foreach (var t in Timers)
		{
			// Later duplicates overwrite earlier ones, so each timer ID keeps its last value.
			dict[t.ID] = t.Value;
		}
		Timers.Clear();
		foreach (var kvp in dict)
		{
			Timers.Add(new UserTimer { ID = kvp.Key, Value = kvp.Value});
		}

		foreach (var quest in App.Data.Quests)
		{
			// Quests from the database that the user does not have yet are appended in database
			// order. This ordering is what GetQuestsInDay relies on.
			if (Quests.All(x => x.ID != quest.ID))
				Quests.Add(new UserQuest { ID = quest.ID, State = UserQuest.QuestState.Unstarted});
		}
	}
}


/// <summary>
/// Временная метка
/// </summary>
[Serializable]
public class UserTimer
{
	public string ID;
	public long Value;
}



[Serializable]
public class UserMail
{
	public enum Enum
	{
		life,
		life_ask,
		support
	}

	public const string LIFE = "life";
	public const string LIFE_ASK = "life_ask";
	public const string SUPPORT = "support";

	public int mailId;
	public string userId;
	public string type;
	public string message;
	public List<Quantity> attachments;
	public long timestamp;
	public bool inbox;

	/// <summary>
	/// Mail counts as outdated once more than 24 hours, or 86400 seconds, have passed by
	/// App.Timestamp.
	/// </summary>
	public bool IsOutdate => App.Timestamp - timestamp > 24 * 3600;
}

[Serializable]
public class UserDecor
{
	public string ID;
	public int State = -1;
}

[Serializable]
public class UserOffer
{
	public string ID;
	public string Condition;
	public long Timestamp;
	public bool Shown;
	public bool Purchased;
	public long PurchasedTimestamp;

	/// <summary>
	/// Проверка активен ли предложение
	/// </summary>
	public bool IsActive()
	{
		// Offers use the server clock, not App.Timestamp, so nothing counts as active until the
		// session is authorized.
		if (!App.ServerManager.Authorized) return false;
		var info = GetInfo();
		if (info == null) return false;

		if (Purchased) return false;

		return GetTimeout() > 0;
	}

	/// <summary>
	/// Проверка поступило ли предложение в активную стадию
	/// </summary>
	public bool IsReadyForActivate()
	{
		if (!App.ServerManager.Authorized) return false;
		if (Purchased) return false;

		var info = GetInfo();
		if (info == null) return false;

		if (IsActive()) return false;

		// The cooldown is measured from the offer's start Timestamp, not from when it expired. For
		// example, with Timestamp 1000 and Cooldown 3600, the offer is ready once the server time
		// passes 4600 and the offer is no longer active.
		return Timestamp + info.Cooldown < App.ServerManager.Timestamp;
	}

	/// <summary>
	/// Возможный таймаут предложения с такими настройками
	/// </summary>
	public int GetTimeout()
	{
		if (!App.ServerManager.Authorized) return 0;
		var outdate = App.ServerManager.Timestamp - Timestamp;
		var inf = GetInfo();

		var duration = (long)inf.Duration;

		// The remaining time is Duration minus the seconds elapsed since Timestamp. For example,
		// Timestamp 1000, Duration 600 and server time 1400 give 200; the value is negative once
		// the offer has expired.
		return (int)(duration - outdate);
	}

	public Database.Offer GetInfo()
	{
		return App.Data.Offers.FirstOrDefault(x => x.ID == ID);
	}
}

[Serializable]
public class AppProduct
{
    public string ID;
    public int Coins;
    public Quantity[] Items;
	public string OfferID;
	public string  StoreID;
    public string  StoreCurrency;
    public string  StoreCost;

    /// <summary>
    /// A product with a store ID is bought through the store; one without is treated as an in-game
    /// purchase.
    /// </summary>
    public bool IsRealPurchase => !string.IsNullOrEmpty( StoreID );
	public static string PRODUCT_LIFE = "Life";
	public static string PRODUCT_HAMMER = "Booster_Hammer";
	public static string PRODUCT_CONTINUE_PREFIX = "Level_Continue_";
	public static string PRODUCT_BANK_PREFIX = "Bank_";
	public static string PRODUCT_BOOSTER_PREFIX = "Booster_";
}
