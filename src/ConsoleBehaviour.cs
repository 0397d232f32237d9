/*
 * Builds and drives a debug console panel. Start lays out rows of buttons and live labels through
 * cmd, while Update and OnGUI tick and draw it only when it is shown, and a triple click near the
 * top-left corner toggles it. Release builds keep only the version, connection, Close and log
 * rows. Quest buttons rewrite every quest's state so that one chosen quest is Started, its
 * predecessors and their siblings are Completed, and the rest are Unstarted.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Выстроенное поведение панели консоли.
/// </summary>
public class ConsoleBehaviour : Console
{
    private bool shown = false;
    /// <summary>
    /// Holds the number of clicks still needed. Starting at 0 makes the first Update reset it to 3.
    /// </summary>
    private int clickCounter = 0;
    private float clickTimer = 0f;

    private void Start()
    {
        // Добавить отображение LiveOps Id
        cmd.Add(Columns, () => $"v{Application.version} / id{App.ServerManager.Session.StatID}", 1f, TextAnchor.MiddleCenter);
        cmd.Add(Columns, () => App.ServerManager.Authorized ? "Connected" : "Disconnected", 1f, TextAnchor.MiddleCenter);

        cmd.Add(5, () => "Close", () => shown = false);

        cmd.Add(1, () => this.Send, this.SendLogs);
        cmd.Add(Columns);

        if (!Debug.isDebugBuild)
        {
            return;
        }

        // The board check is passed to cmd.If before the Moves, Pass and Lose rows are added.
        // If(null) clears it before the user-wide rows.
        cmd.If(() => App.LevelManager.Board != null);

        Add(
            "Moves",
            () => App.LevelManager.Turns,
            (int x) => App.LevelManager.Turns = x,
            1,
            10
        );

        cmd.Add(3, () => "Pass", () =>
        {
            App.LevelManager.DebugPass();
            shown = false;
        });

        cmd.Add(3, () => "Lose", () =>
        {
            App.LevelManager.DebugLose();
            shown = false;
        });

        cmd.Add(Columns);

        cmd.If(null);

        Add(
            "Progress",
            () => App.User.Progress,
            (int x) => App.User.Progress = x,
            1,
            20
        );

        // Shows the one-based quest day and the ID of the first Started quest. Small arrows step
        // one quest and large arrows jump a whole day.
        Add(() => $"Day #{App.User.GetQuestDayIndex() + 1}\n{App.User.Quests.Where(x => x.State == UserQuest.QuestState.Started).Select(x => x.ID).FirstOrDefault()}", 0.75f,
            () => OpenQuestCycle(true),
            () => OpenQuestCycle(false),
            () => OpenQuestDayCycle(true),
            () => OpenQuestDayCycle(false)
        );

        cmd.Add(Columns);

        // Small arrows shift TimestampOffset by 3600 and large arrows by 3600 * 24.
        Add(() => string.Format(FormatUtil.GetLocalizedTimer(App.Config.TimestampOffset, false)), 1,
            () => App.Config.TimestampOffset += 3600 * 1,
            () => App.Config.TimestampOffset -= 3600 * 1,
            () => App.Config.TimestampOffset += 3600 * 24,
            () => App.Config.TimestampOffset -= 3600 * 24
        );

        cmd.Add(Columns);

        Add("Cheese",
            () => App.User.NumCheese,
            (int x) => App.User.NumCheese = x,
            1,
            50
        );
        Add("Coin",
            () => App.User.NumCoins,
            (int x) => App.User.NumCoins = x,
            1,
            1000
        );
        Add("Life",
            () => App.User.NumLifes,
            (int x) => App.User.NumLifes = x,
            1,
            50
        );

        cmd.Add(Columns);

        cmd.Add(Columns, () => "Clear & Close", () =>
        {
            PlayerPrefs.DeleteAll();
            UnityEngine.Caching.ClearCache();
            Application.Quit();
        });
    }

    private void OnGUI()
    {
        if (shown)
        {
            this.Draw();
        }
    }

    private void Update()
    {
        if (shown)
        {
            cmd.Update();
            log.Update();
        }

        // Обработка тройного клика возле иконки бага
        if (Input.GetMouseButtonDown(0))
        {
            // Mouse coordinates start at the bottom-left, so (0, Screen.height) is the top-left
            // corner. Only clicks within 200 pixels of that corner count.
            if (Vector2.Distance((Vector2)Input.mousePosition, new Vector2(0, Screen.height)) < 200f)
            {
                clickTimer = 0.3f;
                // Each click in the zone rearms a 0.3 s window. The third such click brings the
                // counter to 0 and toggles the panel.
                clickCounter--;

                if (clickCounter <= 0)
                {
                    shown = !shown;
                }
            }
        }

        // Resets the counter to 3 right after a toggle, or once 0.3 s pass with no click. For
        // example, clicks at 0, 0.2 and 0.4 s take the counter 3→2→1→0 and toggle the panel.
        if (clickCounter <= 0 || (clickTimer -= Time.deltaTime) < 0f)
        {
            clickTimer = 0f;
            clickCounter = 3;
        }
    }

    /// <summary>
    /// Every step is clamped at 0, so Coin at 5 minus 1000 becomes 0 rather than -995.
    /// </summary>
    private void Add(string name, System.Func<int> getter, System.Action<int> setter, int smallDelta = 1, int largeDelta = 50)
    {
        this.Add(
            () => $"{name}\n{getter()}", 1f,
            () => setter(Mathf.Max(0, getter() + smallDelta)),
            () => setter(Mathf.Max(0, getter() - smallDelta)),
            () => setter(Mathf.Max(0, getter() + largeDelta)),
            () => setter(Mathf.Max(0, getter() - largeDelta))
        );
    }

    private void Add(System.Func<string> name, float fontScale, System.Action smallPlus, System.Action smallMinus, System.Action largePlus, System.Action largeMinus)
    {
        this.cmd.Add(1, () => this.Prev2, largeMinus);
        this.cmd.Add(1, () => this.Prev, smallMinus);
        this.cmd.Add(2, name, fontScale, TextAnchor.MiddleCenter);
        this.cmd.Add(1, () => this.Next, smallPlus);
        this.cmd.Add(1, () => this.Next2, largePlus);
    }

    private void SendLogs()
    {
        // Отправка всего лога (для тестировщиков)
        var file = System.Text.Encoding.UTF8.GetBytes(this.GetReport());
        Telegram.Instance.SendFile(file, App.Config.DeviceInfo, "log.txt");
    }

    /// <summary>
    /// Writes one line per log entry, prefixed by the first letter of its LogType, so Error and
    /// Exception both show E. For any type other than Log, a non-empty stack trace follows with
    /// each of its lines indented by a tab.
    /// </summary>
    public string GetReport()
    {
        var builder = new System.Text.StringBuilder();
        foreach (var log in this.log.Logs)
        {
            builder.Append(log.Type.ToString()[0]);
            builder.Append(": ");
            builder.Append(log.Message);
            builder.Append('\n');

            if (log.Type != LogType.Log && !string.IsNullOrEmpty(log.StackTrace))
            {
                var stackTrace = log.StackTrace.Replace("\n", "\n\t");
                builder.Append('\t');
                builder.Append(stackTrace);
                builder.Append('\n');
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Needs at least one IsDayEnd quest. The index is dayIndex ± 1 - 1 wrapped over the day count.
    /// With dayIndex 2 of 5, next opens days[2], while from dayIndex 0 previous wraps -2 to
    /// days[3]. OpenQuestCycle(true) then moves on to the quest after that day end.
    /// </summary>
    private void OpenQuestDayCycle(bool isNext)
    {
        int dayIndex = App.User.GetQuestDayIndex();
        var days = App.User.Quests.Where(x => x.IsDayEnd).ToList();
        int nextDayIndex = (int)Mathf.Repeat(dayIndex + (isNext ? 1 : -1) - 1, days.Count);
        var nextDay = days[nextDayIndex];

        OpenQuest(nextDay.ID);
        OpenQuestCycle(true);
    }

    /// <summary>
    /// Steps the Started mark one place along Quests, starting from the first quest if none is
    /// Started. With 10 quests, next from index 9 wraps to 0.
    /// </summary>
    private void OpenQuestCycle(bool isNext)
    {
        var currQuest = App.User.Quests.FirstOrDefault(x => x.State == UserQuest.QuestState.Started);
        if (currQuest == null)
        {
            currQuest = App.User.Quests.FirstOrDefault();
        }

        if (currQuest == null)
        {
            return;
        }

        var currQuestIndex = App.User.Quests.IndexOf(currQuest);
        var nextQuestIndex = (int)Mathf.Repeat(currQuestIndex + (isNext ? 1 : -1), App.User.Quests.Count);
        var nextQuest = App.User.Quests[nextQuestIndex];

        OpenQuest(nextQuest.ID);
    }

    /// <summary>
    /// Resetting every quest first lets OpenQuestTree visit them, because it only touches Unstarted
    /// quests. Setting Started last overrides the Completed mark the walk gives the chosen quest.
    /// </summary>
    private void OpenQuest(string questId)
    {
        var quest = App.User.Quests.FirstOrDefault(x => x.ID == questId);
        if (quest == null)
        {
            return;
        }

        foreach (var item in App.User.Quests)
        {
            item.State = UserQuest.QuestState.Unstarted;
        }

        OpenQuestTree(quest);

        quest.State = UserQuest.QuestState.Started;
    }

    /// <summary>
    /// Recurses into the Prev quest and into every quest sharing the same Prev. Marking Completed
    /// before recursing stops the walk from revisiting a quest.
    /// </summary>
    private void OpenQuestTree(UserQuest quest)
    {
        if (quest.State == UserQuest.QuestState.Unstarted)
        {
            quest.State = UserQuest.QuestState.Completed;

            var prevQuest = App.User.Quests.FirstOrDefault(q => q.ID == quest.Prev);
            if (prevQuest != null)
            {
                OpenQuestTree(prevQuest);
            }

            var otherQuests = App.User.Quests.Where(q => q.Prev == quest.Prev && q != quest);
            foreach (var item in otherQuests)
            {
                OpenQuestTree(item);
            }
        }
    }
}
