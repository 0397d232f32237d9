/*
 * A cutscene step that snaps the named map object to the position of the named point object, then
 * waits one frame.
 */
using UnityEngine;
using System.Collections;

public class Position : ICutscenePlayback
{
    public string Object;
    public string Point;

    public IEnumerator Play()
    {
        GameObject obj = App.MapManager.GetObject(Object);
        GameObject pnt = App.MapManager.GetObject(Point);
        obj.transform.position = pnt.transform.position;
        yield return null;
    }
}
