/*
 * A cutscene step that opens the gift popup and holds the queue while that popup stays topmost.
 */
using System.Collections;
using UnityEngine;

public class Gift : ICutscenePlayback
{
    public IEnumerator Play()
    {
        GiftPopup popup = App.UI.OpenPopup<GiftPopup>();
        while (popup == App.UI.GetTopmostPopup())
            yield return null;
    }
}
