/// <summary>
/// Действие триггера, run when one of its events fires and all its conditions hold.
/// </summary>
public interface ITriggerAction
{
	void Invoke(Trigger trigger, ITriggerEvent triggerEvent);
}
