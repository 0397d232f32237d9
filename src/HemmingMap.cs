/*
 * Switches the animator to a named state, via a trigger or by jumping to its end on layer 0, and
 * records it.
 */
using UnityEngine;

public class HemmingMap : Character, IMapStatebleObject {
    public string State { get; set; }
    public void SetState(string state, bool enableTransition = false) {
        if (enableTransition) { m_animator.SetTrigger(state); }
        else { m_animator.Play(state, 0, 1); }
        State = state;
    }
}
