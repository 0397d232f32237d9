/*
 * Plays game audio through two lists of AudioSource components, one for sound effects and one for
 * music, and finds each clip by its clip name. It keeps two on/off switches in PlayerPrefs.
 * Turning sound off disables the effect sources. Turning music off only sets volume to zero, so
 * tracks keep playing silently. Start restores both switches, and PlayMusic crossfades between
 * tracks with DOTween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	public Transform transformSound;

	public Transform transformMusic;

	private const string SOUND_ENABLED = "SoundEnabled";

	private const string MUSIC_ENABLED = "MusicEnabled";

	public List<AudioSource> sounds = new List<AudioSource>();

	public List<AudioSource> musics = new List<AudioSource>();

	private bool soundEnabled = true;

	private bool musicEnabled = true;

	/// <summary>
	/// Turning sound off also disables every source in sounds. The choice is written to PlayerPrefs
	/// as 1 or 0 and saved at once.
	/// </summary>
	public bool SoundEnabled
	{
		get
		{
			return soundEnabled;
		}
		set
		{
			soundEnabled = value;
			sounds.ForEach(delegate(AudioSource s)
			{
				s.enabled = value;
			});
			PlayerPrefs.SetInt("SoundEnabled", (!value) ? 0 : 1);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Music sources stay enabled and only their volume changes to 0 or 1, so a playing track goes
	/// on silently and can be heard again when music is turned back on.
	/// </summary>
	public bool MusicEnabled
	{
		get
		{
			return musicEnabled;
		}
		set
		{
			musicEnabled = value;
			musics.ForEach(delegate(AudioSource m)
			{
				m.volume = ((!value) ? 0 : 1);
			});
			PlayerPrefs.SetInt("MusicEnabled", (!value) ? 0 : 1);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// A missing key counts as enabled, so both channels start on at first launch; a stored 0 turns
	/// that channel off.
	/// </summary>
	private void Start()
	{
		MusicEnabled = !PlayerPrefs.HasKey("MusicEnabled") || PlayerPrefs.GetInt("MusicEnabled") != 0;
		SoundEnabled = !PlayerPrefs.HasKey("SoundEnabled") || PlayerPrefs.GetInt("SoundEnabled") != 0;
	}

	public void Play(Sound name, float startTime = 0f)
	{
		Play(name.ToString(), startTime);
	}

	/// <summary>
	/// Uses the first source whose clip name equals name. When checkIsPlaying is true, a source
	/// that is already playing is not restarted, but its position has already been moved to
	/// startTime.
	/// </summary>
	public void Play(string name, float startTime = 0f, bool checkIsPlaying = true)
	{
		if (!SoundEnabled)
		{
			return;
		}
		AudioSource audioSource = sounds.Find((AudioSource s) => s.clip.name == name);
		if (audioSource == null)
		{
			Debug.LogWarningFormat("Sound #{0} not found", name);
			return;
		}
		audioSource.time = startTime;
		if (!audioSource.enabled)
		{
			return;
		}
		if (checkIsPlaying)
		{
			if (!audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}
		else
		{
			audioSource.Play();
		}
	}

	public void PlayShot(Sound name, float startTime = 0f, float volumeScale = 1f)
	{
		PlayShot(name.ToString(), startTime, volumeScale);
	}

	/// <summary>
	/// PlayOneShot lets copies of the same clip overlap, each scaled by volumeScale.
	/// </summary>
	public void PlayShot(string name, float startTime = 0f, float volumeScale = 1f)
	{
		if (!SoundEnabled)
		{
			return;
		}
		AudioSource audioSource = sounds.Find((AudioSource s) => s.clip.name == name);
		if (audioSource == null)
		{
			Debug.LogWarningFormat("Sound #{0} not found", name);
			return;
		}
		audioSource.time = startTime;
		audioSource.PlayOneShot(audioSource.clip, volumeScale);
	}

	/// <summary>
	/// Fades out each playing track over 0.35 s and stops it when its fade ends. Then it starts the
	/// chosen track and fades it in over 0.7 s, from 0 up to 1, or up to 0 when music is off.
	/// </summary>
	public void PlayMusic(Music name)
	{
		float fadeTime = 0.35f;
		musics.ForEach(delegate(AudioSource m)
		{
			if (m.isPlaying)
			{
				m.DOFade(0f, fadeTime).OnComplete(delegate
				{
					m.Stop();
				});
			}
		});
		AudioSource audioSource = musics.Find((AudioSource s) => s.clip.name == name.ToString());
		if (audioSource == null)
		{
			Debug.LogWarningFormat("Music #{0} not found", name);
			return;
		}
		audioSource.Play();
		// If the chosen track was already playing, this kills the fade-out started above, so its
		// Stop callback does not run.
		audioSource.DOKill();
		audioSource.volume = ((!MusicEnabled) ? 0 : 1);
		audioSource.DOFade(0f, fadeTime * 2f).From();
	}
}
