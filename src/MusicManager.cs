using System.Collections;
using UnityEngine;

/// <summary>
/// The background music and the special music (offers, game results) played over it. The music
/// volume is kept in the player's settings.
/// </summary>
public class MusicManager : MonoBehaviour {
	public AudioSource backgroundMusic;

	public float MusicVolume {
		get { return PlayerPrefs.GetFloat("MusicVolume", 1f); }
		set {
			PlayerPrefs.SetFloat("MusicVolume", value);
			if (backgroundMusic != null) {
				backgroundMusic.volume = value;
			}
		}
	}

	/// <summary>
	/// Plays clip on an audio source of its own at the music volume, the background music paused.
	/// </summary>
	public AudioSource PlaySpecialMusic(AudioClip clip, bool loop = false, float volume = 1f, float pitch = 1f) {
		AudioSource source = new GameObject("SpecialMusic").AddComponent<AudioSource>();
		source.transform.SetParent(transform);
		source.clip = clip;
		source.loop = loop;
		source.volume = volume * MusicVolume;
		source.pitch = pitch;
		source.Play();
		if (backgroundMusic != null) {
			backgroundMusic.Pause();
		}
		return source;
	}

	/// <summary>
	/// Stops the special music after fadeSeconds and resumes the background music.
	/// </summary>
	public void StopSpecialMusic(AudioSource source, float fadeSeconds = 0f) {
		StartCoroutine(StopRoutine(source, fadeSeconds));
	}

	IEnumerator StopRoutine(AudioSource source, float fadeSeconds) {
		if (fadeSeconds > 0f) {
			yield return new WaitForSeconds(fadeSeconds);
		}
		if (source != null) {
			source.Stop();
			Destroy(source.gameObject);
		}
		if (backgroundMusic != null) {
			backgroundMusic.volume = MusicVolume;
			backgroundMusic.Play();
		}
	}
}
