/// <summary>
/// Условие триггера: the actions run only when every condition of the trigger holds.
/// </summary>
public interface ITriggerCondition
{
	bool Check(Trigger trigger, ITriggerEvent triggerEvent);
}
