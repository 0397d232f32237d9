/*
 * A cutscene step that waits one frame when ObjectsID is set and otherwise ends at once.
 */
using System.Collections;
using UnityEngine;

public class Focus : ICutscenePlayback
{
    public string[] ObjectsID;

    public IEnumerator Play()
    {
        if (ObjectsID != null)
        {
            yield return null;
        }
    }
}
