/*
 * A cutscene step that takes one frame of the action queue.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Move : ICutscenePlayback
{
    public string Object;
    public string Point;

    public IEnumerator Play()
    {
        yield return null;
    }
}
