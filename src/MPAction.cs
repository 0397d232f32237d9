/*
 * Names a scripted action, speech or animation, with its string argument.
 */
using UnityEngine;

public class MPAction : MonoBehaviour
{

    public ActionType Action;
    public string Argument;

    public enum ActionType
    {
        Speech,
        Animation
    }
}
