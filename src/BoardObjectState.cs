/// <summary>
/// Four states numbered 0 to 3 in declared order, so Idle is the default value.
/// </summary>
public enum BoardObjectState
{
	Idle,
	Fall,
	Swap,
	Die,
}
