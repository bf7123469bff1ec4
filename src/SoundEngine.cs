using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's named clips (Resources "Sounds/NAME") through one AudioSource per name, kept on
/// child objects. Music loops and is muted by MuteMusic while it keeps playing; a sound effect is not
/// started while MuteAudio is set.
/// </summary>
public class SoundEngine : Singleton<SoundEngine>
{
	public const string SOUNDS_PATH = "Sounds/";
	public float fadeDuration = 1f;

	private Dictionary<string, AudioSource> _sources = new Dictionary<string, AudioSource>();
	private Dictionary<string, Coroutine> _fades = new Dictionary<string, Coroutine>();
	private List<string> _music = new List<string>();
	private bool _muteMusic;
	private bool _muteAudio;

	public bool MuteMusic
	{
		get { return _muteMusic; }
		set
		{
			_muteMusic = value;
			foreach (string name in _music) {
				GetSource(name).mute = value;
			}
		}
	}

	public bool MuteAudio
	{
		get { return _muteAudio; }
		set
		{
			_muteAudio = value;
			foreach (KeyValuePair<string, AudioSource> pair in _sources) {
				if (!_music.Contains(pair.Key)) {
					pair.Value.mute = value;
				}
			}
		}
	}

	public void PlayAudio(string name)
	{
		if (_muteAudio) {
			return;
		}
		AudioSource source = GetSource(name);
		source.loop = false;
		source.Play();
	}

	/// <summary>
	/// Music that is already playing goes on where it is.
	/// </summary>
	public void PlayMusic(string name)
	{
		if (!_music.Contains(name)) {
			_music.Add(name);
		}
		AudioSource source = GetSource(name);
		source.loop = true;
		source.mute = _muteMusic;
		if (!source.isPlaying) {
			source.Play();
		}
	}

	public void StopAudio(string name)
	{
		StopFade(name);
		GetSource(name).Stop();
	}

	public void SetVolume(string name, float volume)
	{
		GetSource(name).volume = volume;
	}

	public float GetVolume(string name)
	{
		return GetSource(name).volume;
	}

	/// <summary>
	/// Brings the music's volume to the given one over fadeDuration seconds; a fade still running
	/// on it stops.
	/// </summary>
	public void FadeMusic(string name, float volume)
	{
		StopFade(name);
		_fades[name] = StartCoroutine(Fade(GetSource(name), volume));
	}

	private void StopFade(string name)
	{
		Coroutine fade;
		if (_fades.TryGetValue(name, out fade) && fade != null) {
			StopCoroutine(fade);
		}
		_fades.Remove(name);
	}

	private IEnumerator Fade(AudioSource source, float volume)
	{
		float start = source.volume;
		for (float t = 0f; t < fadeDuration; t += Time.deltaTime) {
			source.volume = Mathf.Lerp(start, volume, t / fadeDuration);
			yield return null;
		}
		source.volume = volume;
	}

	private AudioSource GetSource(string name)
	{
		AudioSource source;
		if (!_sources.TryGetValue(name, out source)) {
			GameObject holder = new GameObject(name);
			holder.transform.SetParent(transform, false);
			source = holder.AddComponent<AudioSource>();
			source.clip = Resources.Load<AudioClip>(SOUNDS_PATH + name);
			source.mute = _muteAudio;
			_sources.Add(name, source);
		}
		return source;
	}
}
