/*
 * Runs a timed weekly event in which the player passes a number of levels in a row, with rewards
 * at set level counts. Process runs on each map opening. It ends an active event on timeout or
 * completion and reactivates one still in progress. Otherwise it starts a new event when the
 * player is authorized, has enough progress, and local time falls inside the week's start window.
 * All counters come from the progress and timestamp saved when the event starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CriticalPath;
using UnityEngine;

public class CaterpillerManager : MonoBehaviour
{
	/// <summary>
	/// Times are in seconds counted from Monday 00:00 local time. The default start window runs
	/// from Friday 15:00 (4·86400 + 15·3600) to Saturday 20:00. The event lasts two days, and
	/// Progress is the minimum user progress needed to start.
	/// </summary>
	[Serializable]
	public class Config
	{
		private static int DTS = 86400;

		private static int HTS = 3600;

		public float SpanFrom = 4 * DTS + 15 * HTS;

		public float SpanTo = 5 * DTS + 20 * HTS;

		public float Duration = 2 * DTS;

		public int Progress = 23;

		public ConfigStep[] Steps = new ConfigStep[3]
		{
			new ConfigStep
			{
				Level = 2,
				Reward = new List<Quantity>
				{
					new Quantity("Life_Unlim", 12)
				}
			},
			new ConfigStep
			{
				Level = 6,
				Reward = new List<Quantity>
				{
					new Quantity("Life_Unlim", 24)
				}
			},
			new ConfigStep
			{
				Level = 12,
				Reward = new List<Quantity>
				{
					new Quantity("Life_Unlim", 36),
					new Quantity("Booster_1", 1),
					new Quantity("Booster_2", 2),
					new Quantity("Booster_3", 3)
				}
			}
		};
	}

	[Serializable]
	public class ConfigStep
	{
		public int Level;

		public List<Quantity> Reward;
	}

	private Config Cfg
	{
		get
		{
			return App.Data.Setting.WormConfig;
		}
	}

	public bool IsActive { get; private set; }

	/// <summary>
	/// Equals the Level of the last step, 12 by default, so Steps must be sorted by ascending
	/// Level.
	/// </summary>
	public int LevelTotal
	{
		get
		{
			return Cfg.Steps.Last().Level;
		}
	}

	public int LevelPassed
	{
		get
		{
			return App.User.Progress - App.User.ProgressOnWormStart;
		}
	}

	/// <summary>
	/// Seconds left, clamped at 0. With Duration 172800 and 3600 s elapsed since WormTimestamp, it
	/// gives 169200.
	/// </summary>
	public int Timeout
	{
		get
		{
			return (int)Mathf.Max(0f, Cfg.Duration - (App.Timestamp - App.User.WormTimestamp));
		}
	}

	public int CurrentLumpIndex
	{
		get
		{
			return LevelPassed - 1;
		}
	}

	/// <summary>
	/// One body segment per three levels, capped at 4: 0–2 levels give 1, 3–5 give 2, and 9 or more
	/// give 4.
	/// </summary>
	public int CurrentBodyNumber
	{
		get
		{
			return Mathf.Clamp(LevelPassed / 3 + 1, 1, 4);
		}
	}

	/// <summary>
	/// True at 3, 6 and 9 levels passed. 0 and 12 are left out even though they divide by 3.
	/// </summary>
	public bool GrowNow
	{
		get
		{
			return LevelPassed != 0 && LevelPassed != 12 && LevelPassed % 3 == 0;
		}
	}

	/// <summary>
	/// The reward of the step whose Level equals LevelPassed, or null between steps.
	/// </summary>
	public List<Quantity> GrowReward
	{
		get
		{
			return (from x in Cfg.Steps
				where x.Level == LevelPassed
				select x.Reward).FirstOrDefault();
		}
	}

	public void Start()
	{
		App.OnMapOpening += new Action(Process);
		App.OnLevelWin += new Action(OnLevelWin);
	}

	private void OnLevelWin()
	{
		if (!IsActive)
		{
			return;
		}
		// Pays rewards only when LevelPassed exactly equals a step's Level, adding them straight
		// to the user's item amounts.
		ConfigStep configStep = Cfg.Steps.FirstOrDefault((ConfigStep x) => x.Level == LevelPassed);
		if (configStep != null)
		{
			App.Log(this, "Reward for Pass {0} levels in row", configStep.Level);
			foreach (Quantity item in configStep.Reward)
			{
				App.User.GetItem(item.ID).Amount += item.Amount;
			}
		}
	}

	private void Process()
	{
		// Ending the event first lets the same call decide below whether a new one may start. The
		// bool tells listeners whether all levels were passed.
		if (IsActive && (Timeout <= 0 || LevelPassed >= LevelTotal))
		{
			IsActive = false;
			App.OnWormEventEnd.Invoke(LevelPassed >= LevelTotal);
		}
		// IsActive is not stored, so this restores the flag for an event still running, for
		// example after a restart.
		if (!IsActive && Timeout > 0 && LevelPassed < LevelTotal)
		{
			IsActive = true;
		}
		if (IsActive || !App.ServerManager.Authorized || App.User.Progress < Cfg.Progress)
		{
			return;
		}
		// Seconds since local Monday 00:00. The comparison below is strict at both ends of the
		// window.
		double totalSeconds = GetTimeSpanFromMonday(App.ServerManager.UTC.ToLocalTime()).TotalSeconds;
		if (!(totalSeconds > Cfg.SpanFrom) || !(totalSeconds < Cfg.SpanTo))
		{
			return;
		}
		// The timestamp of this week's Monday midnight. A start needs the last event to have begun
		// before it, which allows at most one start per week.
		double weekStart = App.Timestamp - totalSeconds;
		if (weekStart > App.User.WormTimestamp)
		{
			IsActive = true;
			App.User.ProgressOnWormStart = App.User.Progress;
			App.User.WormTimestamp = App.Timestamp;
			App.Do(new SaveTask(false));
			App.OnWormEventStart.Invoke();
		}
	}

	private TimeSpan GetTimeSpanFromMonday(DateTime dateTime)
	{
		// Shifts DayOfWeek so Monday is 0. For Sunday (0), (7 + (0 − 1)) % 7 = 6, so Sunday is
		// measured from the Monday six days earlier.
		int daysFromMonday = (7 + ((int)dateTime.DayOfWeek - 1)) % 7;
		DateTime monday = dateTime.AddDays(-daysFromMonday).Date;
		return dateTime - monday;
	}
}
