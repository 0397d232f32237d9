/*
 * Holds a trigger's events, conditions and actions as plain arrays.
 */
using UnityEngine;

public class Trigger
{
    public ITriggerEvent[] Events;
    public ITriggerCondition[] Conditions;
    public ITriggerAction[] Actions;
}
