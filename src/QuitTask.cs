/*
 * Asks Unity to quit the application and returns a promise that is already fulfilled.
 */
using UnityEngine;

public class QuitTask : ITask {
	public QuitTask()
	{
	}

	public Promise Begin()
	{
		Application.Quit();

		var p = new Promise();
		p.Fulfill();

		return p;
	}
}
