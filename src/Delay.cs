/*
 * A cutscene step that pauses the action queue for Timeout seconds.
 */
using System.Collections;
using UnityEngine;

public class Delay : ICutscenePlayback
{
    public float Timeout;

    public IEnumerator Play()
    {
        yield return new WaitForSeconds(Timeout);
    }
}
