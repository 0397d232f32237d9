/*
 * Grants a once-a-day reward from a seven-day cycle of configured presets. On each map opening it
 * uses the server timestamp to work out whether a reward is due and which day and preset it is. On
 * map opened it shows the daily popup when a reward is due. Accept then pays the reward into the
 * user's items, records the day, preset and timestamp, and saves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class DailyBonusManager : MonoBehaviour
{
    public bool Initialized { get; private set; }

    public bool IsAvailable { get; private set; }

    public int DayIndex { get; private set; }

    public int DayPreset { get; private set; }

    public List<Quantity> DayReward { get; private set; }

    public void Start()
    {
        App.OnMapOpening += OnMapOpening;
        App.OnMapOpened += OnMapOpened;
    }

    void OnMapOpened()
    {
        if (IsAvailable)
        {
            StartCoroutine(OpenDailyPopup());
        }
    }
    IEnumerator OpenDailyPopup()
    {
        App.UI.Get<DailyPopup>().Open();
        yield return new WaitForSeconds(1f);
    }

    public Promise Initialize()
    {
        // Timestamps are in seconds. When the user is not authorized or is below the level,
        // nothing changes and IsAvailable keeps its value.
        if (App.ServerManager.Authorized && App.User.Progress >= App.Data.Setting.DailyBonusLevel)
        {
            var day = 60 * 60 * 24;
            var timestamp = App.ServerManager.Timestamp;

            //Если последний расчет был более двух дней кинуть первый
            if (App.User.DailyTimestamp < timestamp - day * 2)
            {
                App.Log(this, "Day#Begin");
                IsAvailable = true;
                DayIndex = 0;
                // The int overload of Random.Range excludes its upper bound, so the result is
                // always a valid preset index.
                DayPreset = Random.Range(0, App.Data.Setting.DailyRewards.Presets.Length);
            }
            else

            //Если после последнего расчета более суток то кинуть новую награду
            if (App.User.DailyTimestamp < timestamp - day)
            {
                App.Log(this, "Day#Next");
                IsAvailable = true;
                DayIndex = App.User.DailyDay + 1;
                DayPreset = App.User.DailyPreset;
                // After day 6 the cycle wraps: a stored day of 6 gives 7, which resets to day 0
                // with a fresh preset.
                if (DayIndex > 6 || DayIndex < 0)
                {
                    //Устанавливаем первый
                    DayIndex = 0;
                    DayPreset = Random.Range(0, App.Data.Setting.DailyRewards.Presets.Length);
                }
            }
            else
            {
                //Иначе ничего не делаем
                App.Log(this, "Day#Await");
            }
          
            //Если наград нет, то вычисляем награду
            if (IsAvailable)
            {
                var presets = App.Data.Setting.DailyRewards.Presets;
                // The modulo keeps a stored preset index inside the current list; for example,
                // stored 5 with 3 presets uses index 2. Each preset needs at least seven days for
                // Days[DayIndex] to exist.
                var index = DayPreset % presets.Length;
                DayReward = presets[index].Days[DayIndex].Items.ToList();
            }
        }

        return Promise.Resolved();
    }

    void OnMapOpening()
    {
        Initialize();
    }

    public void Accept()
    {
        if (IsAvailable)
        {
            // Cleared first, so a second Accept before the next Initialize pays nothing.
            IsAvailable = false;
            App.User.DailyTimestamp = App.ServerManager.Timestamp;
            App.User.DailyDay = DayIndex;
            App.User.DailyPreset = DayPreset;

            App.UI.Get<DailyPanel>().Require(this, 0);
            
            
            foreach (var daily in DayReward)
            {
                App.User.GetItem(daily.ID).Amount += daily.Amount;
            }
            App.Do(new SaveTask());
            
            App.OnDayReward.Invoke(DayReward);
        }
    }
}
