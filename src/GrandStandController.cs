/*
 * Fills a grandstand with spectator objects whose number follows how well the player throws.
 * RegisterCallbacks subscribes to throw and final-score events and runs Init once. Init picks a
 * target crowd size and builds the crowd. On each final score the result is compared with an
 * expected score from recent throws: the crowd gets a cheer and a larger target, or a smaller
 * target. That target is applied on the next throw by UpdateSpectators. UpdateSpectators also
 * crossfades between two background loops for big and small crowds and limits how many spectators
 * keep animating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ElriNex;

public class GrandStandController : MonoBehaviour2D {
	public GameObject[] spectatorPrefabs;
	public int maxSpectators;
	public int minSpectators;
	public List<GameObject> spectators = new List<GameObject>();
	/// <summary>
	/// Static, so every instance shares these counts for as long as the class stays loaded; they
	/// are keyed by level id, and a level that was played before starts with its last crowd size.
	/// </summary>
	private static Dictionary<string, int> sessionSpectators = new Dictionary<string, int>();

	public int maxAnimatedSpectators = 350;

	public Transform[] rowStarts;
	public Transform[] rowEnds;

	private float currentHappinessLevel = 0.1f;

	private enum BackgroundAudioType {
		None,
		BigCrowd,
		SmallCrowd,
	}
	private BackgroundAudioType currentBackgroundAudioType = BackgroundAudioType.None;
	public AudioClip[] bigCrowdCheers;
	public AudioClip[] smallCrowdCheers;
	public AudioClip[] bigCrowdBackgrounds;
	public AudioClip[] smallCrowdBackgrounds;
	public int bigCrowdSpectatorLimit = 500;

	public AudioSource activeBgAudio;
	public AudioSource bgAudio1;
	public AudioSource bgAudio2;

	private float expectedScore;
	public int maxCrowdChangePerRound = 50;
	private int newSpectatorCount;

	/// <summary>
	/// Stops a second RegisterCallbacks call from subscribing twice and from rebuilding the crowd.
	/// </summary>
	private bool callbacksRegistered = false;

	public void RegisterCallbacks() {
		if (!callbacksRegistered) {
			Dir.gm.NewThrowCallbacks += OnNewThrow;
			Dir.rules.FinalScoreCallbacks += OnFinalScore;

			callbacksRegistered = true;
			Init();
		}
	}

	private void DeregisterCallbacks() {
		if (callbacksRegistered) {
			Dir.gm.NewThrowCallbacks -= OnNewThrow;
			Dir.rules.FinalScoreCallbacks -= OnFinalScore;
		}
	}

	void OnDestroy() {
		DeregisterCallbacks();
	}

	void Init() {
		if (sessionSpectators.ContainsKey(Dir.lev.levelId)) {
			newSpectatorCount = sessionSpectators[Dir.lev.levelId];
		} else {
			// The integer Random.Range excludes its upper bound, so with min 20 and a change of 50
			// a first visit starts with 20 to 69 spectators.
			newSpectatorCount = UnityEngine.Random.Range(minSpectators, minSpectators + maxCrowdChangePerRound);
		}

		CalculateExpectedScore();
		UpdateSpectators();
	}

	private void OnNewThrow() {
		if (!gameObject.activeInHierarchy) {
			return;
		}

		UpdateSpectators();
		CalculateExpectedScore();
	}

	private void OnFinalScore() {
		// The pitch reset runs before the active check, so it happens even when the grandstand is
		// hidden.
		Audio.pitch = 1f;
		if (!gameObject.activeInHierarchy) {
			return;
		}

		if (Dir.rules.FinalScore > expectedScore) {
			PlayCheerSound();
			// The target is only set here and takes effect at the next UpdateSpectators call.
			// Above expectation, 0 to 49 spectators join, capped at maxSpectators. Below it, 50/3
			// is 16 by integer division, so 0 to 15 leave, floored at minSpectators.
			newSpectatorCount = Mathf.Min(maxSpectators, spectators.Count + UnityEngine.Random.Range(0, maxCrowdChangePerRound));
		} else {
			newSpectatorCount = Mathf.Max(minSpectators, spectators.Count - UnityEngine.Random.Range(0, maxCrowdChangePerRound/3));
		}

		sessionSpectators[Dir.lev.levelId] = newSpectatorCount;
	}

	/// <summary>
	/// Works only on the last 20 throw records. Example: distances 80, 60 and 90 give best 90 and a
	/// threshold of 67.5, so only 80 and 90 count. Their average is 85, so 82 is expected. If no
	/// throw has a distance above zero, today's best is used instead. With no qualifying throws the
	/// value is 80% of the all-time best, and it is never below 70.
	/// </summary>
	private void CalculateExpectedScore() {
		float totalScore = 0f;
		int countedResults = 0;

		float best = 0f;
		for (int i = Mathf.Max(0, Dir.gm.ThrowRecords.Count - 20); i < Dir.gm.ThrowRecords.Count; i++) {
			ThrowRecord tr = Dir.gm.ThrowRecords[i];
			if (tr.resultDistance > best) {
				best = tr.resultDistance;
			}
		}

		if (best == 0f) {
			best = Dir.hsm.TodaysBestResult;
		}

		for (int i = Mathf.Max(0, Dir.gm.ThrowRecords.Count - 20); i < Dir.gm.ThrowRecords.Count; i++) {
			ThrowRecord tr = Dir.gm.ThrowRecords[i];
			// The comparison is strict, so a best taken from today's results can leave no throw
			// counted.
			if (tr.resultDistance > Mathf.Max(best * 0.75f, 0f)) {
				totalScore += tr.resultDistance;
				countedResults += 1;
			}
		}

		if (countedResults > 0) {
			expectedScore = (totalScore / countedResults) - 3;
		} else {
			expectedScore = Dir.hsm.AlltimeBestResult * 0.8f;
		}

		if (expectedScore < 70) {
			expectedScore = 70;
		}
	}

	private void PlayCheerSound() {
		if (spectators.Count >= bigCrowdSpectatorLimit) {
			Audio.PlayOneShot(bigCrowdCheers.RandomSelect());
		} else {
			Audio.PlayOneShot(smallCrowdCheers.RandomSelect());
		}
	}

	int RandomizeAmountOfSpectators() {
		return UnityEngine.Random.Range(minSpectators, maxSpectators);
	}

	void UpdateSpectators() {
		if (spectators.Count > newSpectatorCount) {
			int removeCount = spectators.Count - newSpectatorCount;
			for (int i = 0; i < removeCount; i++) {
				// The integer Range excludes its upper bound, so the index always lies inside the
				// shrinking list.
				var removedSpectator = spectators[UnityEngine.Random.Range(0, spectators.Count)];
				spectators.Remove(removedSpectator);
				Destroy(removedSpectator);
			}
		} else if (spectators.Count < newSpectatorCount) {
			for (int i = spectators.Count; i < newSpectatorCount; i++) {
				var spectatorScript = Instantiate(spectatorPrefabs.RandomSelect());

				int randomIndex = UnityEngine.Random.Range(0, rowStarts.Length);
				// Each new spectator lands at a random point between the start and end of a
				// randomly chosen row.
				float xCord = UnityEngine.Random.Range(rowStarts[randomIndex].position.x, rowEnds[randomIndex].position.x);
				float yCord = UnityEngine.Random.Range(rowStarts[randomIndex].position.y, rowEnds[randomIndex].position.y);
				float zCord = UnityEngine.Random.Range(rowStarts[randomIndex].position.y, rowEnds[randomIndex].position.y) - 10;
				Vector3 position = new Vector3(xCord, yCord, zCord);

				spectatorScript.transform.parent = transform;
				spectatorScript.transform.position = position;

				// Cancels the parent's horizontal scale. For example, a parent with x scale 2
				// gives the child 0.5.
				spectatorScript.transform.localScale = new Vector3(1 / transform.localScale.x, 1, 1);
				if (UnityEngine.Random.Range(0f, 1f) < 0.5f) {
					spectatorScript.transform.localRotation = new Quaternion(0, 180, 0, 0);
				}
				if (spectatorScript.transform.localPosition.y > 5) {
					// Spectators higher in the stand shrink in proportion: at local y 10 the scale
					// is halved.
					spectatorScript.transform.localScale /= (spectatorScript.transform.localPosition.y / 5);
				}

				Animator spectatorAnimator = spectatorScript.GetComponent<Animator>();
				if (spectatorAnimator != null) {
					// Random speeds keep spectators from moving in lockstep.
					spectatorAnimator.speed = UnityEngine.Random.Range(1f, 2f);
				}
				spectators.Add(spectatorScript);
			}
		}

		if (spectators.Count > bigCrowdSpectatorLimit) {
			// The switch runs only when the crowd category changes. The type starts as None, so
			// the first update always starts a loop.
			if (currentBackgroundAudioType != BackgroundAudioType.BigCrowd) {
				StartCoroutine(SwitchBackgroundAudio());
				currentBackgroundAudioType = BackgroundAudioType.BigCrowd;
			}
		} else {
			if (currentBackgroundAudioType != BackgroundAudioType.SmallCrowd) {
				StartCoroutine(SwitchBackgroundAudio());
				currentBackgroundAudioType = BackgroundAudioType.SmallCrowd;
			}
		}

		StartCoroutine(DisableExcessAnimators());
	}

	/// <summary>
	/// Alternates between the two sources. When none is active yet, bgAudio1 is chosen. The old
	/// source fades out while the new one, silent at first, fades in over one second. Everything
	/// runs within the first step.
	/// </summary>
	IEnumerator SwitchBackgroundAudio() {
		if (activeBgAudio != null) {
			StartCoroutine(FadeOutAudioSource(activeBgAudio, 1f));
		}

		if(activeBgAudio == bgAudio1) {
			activeBgAudio = bgAudio2;
		} else {
			activeBgAudio = bgAudio1;
		}

		activeBgAudio.volume = 0f;
		activeBgAudio.loop = true;
		if (spectators.Count > bigCrowdSpectatorLimit) {
			activeBgAudio.clip = bigCrowdBackgrounds.RandomSelect();
		} else {
			activeBgAudio.clip = smallCrowdBackgrounds.RandomSelect();
		}
		activeBgAudio.Play();

		StartCoroutine(FadeInAudioSource(activeBgAudio, 1f));
		yield break;
	}

	IEnumerator FadeOutAudioSource(AudioSource audioSource, float time) {
		yield return StartCoroutine(ChangeVolumeRoutine(audioSource, time, 0));
		yield break;
	}

	IEnumerator FadeInAudioSource(AudioSource audioSource, float time) {
		yield return StartCoroutine(ChangeVolumeRoutine(audioSource, time, 1));
		yield break;
	}

	/// <summary>
	/// Interpolates from the starting volume in steps of about 0.05 s, so a 1 s fade is near half
	/// volume at 0.5 s. Elapsed time is measured in real time, and the target volume is set exactly
	/// at the end.
	/// </summary>
	IEnumerator ChangeVolumeRoutine(AudioSource audioSource, float changeTime, float newVolume) {
		float startTime = Time.realtimeSinceStartup;
		float startVolume = audioSource.volume;

		while(Time.realtimeSinceStartup - startTime < changeTime) {
			audioSource.volume = Mathf.Lerp(startVolume, newVolume, (Time.realtimeSinceStartup - startTime) / changeTime);
			yield return new WaitForSeconds(0.05f);
		}

		audioSource.volume = newVolume;
		yield break;
	}

	/// <summary>
	/// The first maxAnimatedSpectators animators in list order keep running. Each one past that
	/// limit jumps to a random point of its current state, then is disabled after one frame, so it
	/// freezes in a varied pose instead of all in the same frame.
	/// </summary>
	IEnumerator DisableExcessAnimators() {
		if (spectators == null) {
			yield break;
		}

		List<Animator> disableAnimators = new List<Animator>();
		int foundAnimators = 0;
		foreach (GameObject spectator in spectators) {
			if (spectator == null) {
				continue;
			}

			Animator anim = spectator.GetComponent<Animator>();
			if (anim != null) {
				foundAnimators++;
				anim.enabled = true;
				if (foundAnimators > maxAnimatedSpectators) {
					disableAnimators.Add(anim);
					anim.Play(anim.GetCurrentAnimatorStateInfo(0).nameHash, 0, UnityEngine.Random.Range(0f, 1f));
				}
			}
		}

		// Yielding any plain object waits one frame, which lets the Play calls take effect before
		// the animators are disabled.
		yield return true;

		foreach (Animator anim in disableAnimators) {
			if (anim != null) {
				anim.enabled = false;
			}
		}

		foreach (GameObject spectator in spectators) {
			if (spectator == null) {
				continue;
			}

			Animator anim = spectator.GetComponent<Animator>();
			if (anim != null) {
				anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
			}
		}
	}
}
