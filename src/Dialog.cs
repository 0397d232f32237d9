/*
 * A cutscene step that plays the dialog whose ID equals DialogID on the dialog panel and holds the
 * queue while the panel shows.
 */
using System.Collections;
using UnityEngine;

public class Dialog : ICutscenePlayback
{
    public string DialogID;

    public IEnumerator Play()
    {
        var dialogInfo = App.Data.Dialogs.Find(x => x.ID == DialogID);
        var popup = App.UI.Get<DialogPanel>();
        popup.Play(dialogInfo);
        while (popup.IsShow)
            yield return null;
    }
}
