/*
 * A cutscene step that opens the loading panel; once it is open, it closes the panel and opens the
 * level that GetLevelOrNull(0) returns.
 */
using UnityEngine;
using System.Collections;

public class Start : ICutscenePlayback
{
    public Start()
    {
    }

    public IEnumerator Play()
    {
        App.UI.Get<LoadPanel>().Open(0).Then(() => {App.UI.Get<LoadPanel>().Close(0.5f); App.OpenLevel(App.User.GetLevelOrNull(0));});       
        yield return null;
    }
}
