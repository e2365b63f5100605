/*
 * A scene-bound singleton for game audio. Awake registers the instance and applies the saved sound
 * setting to the global listener. Start replaces the AudioSources under this object with one music
 * source and a pool of six effect sources. Instance only logs and returns null until some Awake
 * has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	private static AudioManager _instance;

	private AudioSource _bgm;

	private List<AudioSource> _audioSources;

	public bool SoundEnabled;

	public float MusicVolume = 1f;

	public float SfxVolume = 1f;

	public static AudioManager Instance
	{
		get
		{
			if (_instance == null)
			{
				UnityEngine.Debug.Log("NULL AUDIO MANAGER");
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
		SoundEnabled = SaveManager.Instance.GetAudioOn();
		AudioListener.volume = SoundEnabled ? 1f : 0f;
		_bgm = null;
	}

	private void Start()
	{
		// GetComponentsInChildren includes this object's own sources. _bgm is kept only if
		// PlayBackground created it between Awake and Start.
		foreach (AudioSource audioSource in gameObject.GetComponentsInChildren<AudioSource>())
		{
			if (audioSource != _bgm)
			{
				UnityEngine.Object.DestroyImmediate(audioSource);
			}
		}
		_audioSources = new List<AudioSource>();
		if (_bgm == null)
		{
			_bgm = gameObject.AddComponent<AudioSource>();
		}
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
		_audioSources.Add(gameObject.AddComponent<AudioSource>());
	}

	public void PlayOneShot(AudioClip clip, float volume = 1f)
	{
		if (SoundEnabled)
		{
			// The caller's volume is scaled by SfxVolume, so 0.5 with SfxVolume 0.8 plays at 0.4.
			findFree().PlayOneShot(clip, volume * SfxVolume);
		}
	}

	public void PlayBackground(AudioClip clip, float volume = 1f)
	{
		if (_bgm == null)
		{
			_bgm = gameObject.AddComponent<AudioSource>();
		}
		// The clip, loop and volume are set even while muted, so ToggleSound can start it later.
		_bgm.clip = clip;
		_bgm.loop = true;
		_bgm.volume = volume * MusicVolume;
		if (SoundEnabled)
		{
			_bgm.Stop();
			_bgm.Play();
		}
	}

	public void ToggleSound()
	{
		SoundEnabled = !SoundEnabled;
		SaveManager.Instance.SetAudioOn(SoundEnabled);
		if (SoundEnabled)
		{
			AudioListener.volume = 1f;
			_bgm.Play();
		}
		else
		{
			AudioListener.volume = 0f;
			_bgm.Stop();
		}
	}

	/// <summary>
	/// Takes the first idle source. When all are busy, a new source is added and stays in the pool,
	/// so the pool only grows.
	/// </summary>
	private AudioSource findFree()
	{
		AudioSource free = null;
		foreach (AudioSource source in _audioSources)
		{
			if (!source.isPlaying)
			{
				free = source;
				break;
			}
		}
		if (free == null)
		{
			free = gameObject.AddComponent<AudioSource>();
			_audioSources.Add(free);
		}
		return free;
	}
}
