using System.Collections;

/// <summary>
/// Шаг сценки из данных квеста; CutsceneManager plays the steps one after another, each until its
/// Play ends.
/// </summary>
public interface ICutscenePlayback
{
	IEnumerator Play();
}
