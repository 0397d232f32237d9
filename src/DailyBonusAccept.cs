/*
 * Accepts the daily bonus when the manager reports it available, and otherwise rejects the task's
 * promise with a null reason.
 */
using System.Collections;

public class DailyBonusAccept : AppTask
{
    public override IEnumerator Run()
    {
        if (App.DailyBonusManager.IsAvailable)
        {
            App.DailyBonusManager.Accept();
        }
        else
        {
            Promise.Reject(null);
        }
        yield break;
    }
}
