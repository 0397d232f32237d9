/*
 * A cutscene step that looks up the decor map object for DecorID and holds the action queue until
 * the build panel is no longer shown.
 */
using System.Collections;
using UnityEngine;

public class Restore : ICutscenePlayback
{
    public string DecorID;
    public bool AutoFocus;

    public IEnumerator Play()
    {
        var decorObject = App.MapManager.GetObject(DecorID);
        var decor = decorObject.GetComponent<DecorMapObject>();
        var panel = App.UI.Get<BuildPanel>();

        while (panel.IsShow)
            yield return null;

    }
}
