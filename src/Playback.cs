/*
 * A cutscene step that finds a scene object by name, plays its default or named animation, and
 * waits for the number of seconds that animation's Play returns. A missing object costs only one
 * frame.
 */
using System.Collections;
using UnityEngine;

public class Playback : ICutscenePlayback
{
    public string ObjectID;
    public string AnimationName;

    public IEnumerator Play()
    {
        GameObject go = GameObject.Find(ObjectID);
        if (go != null)
        {
            if (string.IsNullOrEmpty(AnimationName))
            {
                yield return new WaitForSeconds(go.GetComponent<MapObjectAnimation>().Play());
            }else
            {
                yield return new WaitForSeconds(go.GetComponent<MapObjectAnimation>().Play(AnimationName));
            }
        }
        yield return null;
    }
}
