using System.Collections;

/// <summary>
/// Задача приложения
/// </summary>
public abstract class AppTask
{
	/// <summary>
	/// One Promise per task; App.Do fulfills it once Run has finished.
	/// </summary>
	public readonly Promise Promise = new Promise();

	public abstract IEnumerator Run();
}
