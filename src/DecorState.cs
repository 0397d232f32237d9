/// <summary>
/// Состояние декора в UserDecor.State (-1 до постройки); Done — первое построенное состояние.
/// </summary>
public enum DecorState : byte
{
	Done
}
