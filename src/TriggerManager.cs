using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Менеджер триггеров. Its children are sections ("Tutor" first, then "Story"); each child of a
/// section is a trigger: a GameObject whose components are its events, conditions and actions, with
/// its name as the trigger's ID. A trigger fires only while its GameObject is active, so switching
/// a section off silences all its triggers.
/// </summary>
public class TriggerManager : MonoBehaviour
{
	private readonly Dictionary<string, Trigger> triggers = new Dictionary<string, Trigger>();

	/// <summary>
	/// Wired in Start, once the scene has placed every trigger.
	/// </summary>
	private void Start()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform section = transform.GetChild(i);
			for (int j = 0; j < section.childCount; j++)
			{
				GameObject owner = section.GetChild(j).gameObject;
				var trigger = new Trigger
				{
					Events = owner.GetComponents<ITriggerEvent>(),
					Conditions = owner.GetComponents<ITriggerCondition>(),
					Actions = owner.GetComponents<ITriggerAction>()
				};
				if (trigger.Events.Length == 0)
					continue;
				triggers[owner.name] = trigger;
				foreach (var triggerEvent in trigger.Events)
				{
					triggerEvent.AddListner(() => Fire(owner, trigger, triggerEvent));
				}
			}
		}
	}

	private void Fire(GameObject owner, Trigger trigger, ITriggerEvent triggerEvent)
	{
		// Уничтоженные и выключенные триггеры молчат
		if (owner == null || !owner.activeInHierarchy)
			return;
		if (trigger.Conditions.All(condition => condition.Check(trigger, triggerEvent)))
		{
			foreach (var action in trigger.Actions)
				action.Invoke(trigger, triggerEvent);
		}
	}

	public void SetSectionActive(string section, bool active)
	{
		Transform child = transform.Find(section);
		if (child != null)
			child.gameObject.SetActive(active);
	}

	/// <summary>
	/// Null when there is no trigger with this ID.
	/// </summary>
	public Trigger GetTrigger(string id)
	{
		Trigger trigger;
		return id != null && triggers.TryGetValue(id, out trigger) ? trigger : null;
	}

	/// <summary>
	/// The level events of the tutorial's steps, also of switched-off ones.
	/// </summary>
	public IEnumerable<TriggerEvent> GetTutorEvents()
	{
		Transform tutor = transform.Find("Tutor");
		if (tutor == null)
			return Enumerable.Empty<TriggerEvent>();
		return tutor.GetComponentsInChildren<TriggerEvent>(true).Where(e => e.Event == TriggerEvent.EventType.OnLevel);
	}
}
