/// <summary>
/// Объект карты с именованными состояниями, set by quest restores and cutscenes.
/// </summary>
public interface IMapStatebleObject
{
	string State { get; }
	void SetState(string state, bool enableTransition = false);
}
