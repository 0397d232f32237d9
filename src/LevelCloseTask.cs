/*
 * Closes an opened level once: it clears the flag, applies win rewards, raises the win and close
 * events, resets or increments the attempt counters, and forwards the save result to the task's
 * promise.
 */
using System.Collections;

public class LevelCloseTask : AppTask
{
    public override IEnumerator Run()
    {
        if (!App.User.LevelOpened)
        {
            yield break;
        }
        // Clearing the flag here makes any later run return early until a level is opened again.
        App.User.LevelOpened = false;

        if (App.LevelManager.Mode == LevelManager.CloseMode.Win)
        {
            App.User.Progress += 1;
            App.User.NumCheese += 1;
            App.User.NumCoins += App.LevelManager.CoinsReward;
            App.User.NumLifes += 1;
        }

        if (App.LevelManager.Mode == LevelManager.CloseMode.Win)
        {
            App.OnLevelWin.Invoke();
        }

        App.OnLevelClose.Invoke();

        // Counters change after the events, so OnLevelWin and OnLevelClose handlers still see the
        // attempt counts from before this close.
        if (App.LevelManager.Mode == LevelManager.CloseMode.Win)
        {
            App.User.Attempt = 0;
            App.User.AttemptBySession = 0;
        }
        else
        {
            ++App.User.Attempt;
            ++App.User.AttemptBySession;
        }

        App.Do(new SaveTask()).Then(Promise.Fulfill, Promise.Reject);
        yield return Promise;
    }
}
