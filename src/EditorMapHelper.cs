/*
 * Holds one dialog quest key string set in the inspector.
 */
using UnityEngine;

public class EditorMapHelper : MonoBehaviour {
    public string DialogQuestkey;
}
