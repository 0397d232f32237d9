/*
 * Records Unity's binary profiler log in chunks of 200 frames, each written to its own numbered
 * file in the temporary cache folder. The constructor names the first file before enabling the
 * profiler. Update must be called once per frame to roll over files, and Dispose turns profiling
 * off, after which Update throws.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

public class BotProfiler : IDisposable
{
	private readonly string name;
	private int currentFrame = 0;
	private int currentIndex = -1;
	private bool disposedValue = false;

	private const int FRAME_LIMIT = 200;

	public BotProfiler(string name)
	{
		this.name = name;
		NextChunk();
		UnityEngine.Profiling.Profiler.enableBinaryLog = true;
		UnityEngine.Profiling.Profiler.enabled = true;
	}

	private void NextChunk()
	{
		if (!String.IsNullOrEmpty(UnityEngine.Profiling.Profiler.logFile))
		{
			App.Log(this, "finished profile chunk {0}", UnityEngine.Profiling.Profiler.logFile);
		}

		currentIndex++;
		// Example: name "a" and index 3 give "a_00000003.raw".
		var nextFile = System.IO.Path.Combine(Application.temporaryCachePath, string.Format("{0}_{1:D8}.raw", name, currentIndex));
		UnityEngine.Profiling.Profiler.logFile = nextFile;

		App.Log(this, "started profile chunk {0}", nextFile);
	}

	public void Update()
	{
		if (disposedValue)
			throw new InvalidOperationException("already disposed of");
		currentFrame++;
		if (currentFrame == FRAME_LIMIT)
		{
			currentFrame = 0;
			NextChunk();
		}
	}

	public void Dispose()
	{
		if(!disposedValue)
		{
			UnityEngine.Profiling.Profiler.enabled = false;
			UnityEngine.Profiling.Profiler.enableBinaryLog = false;
			disposedValue = true;
		}
	}
}
