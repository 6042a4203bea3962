using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The achievements of the scene; an achievement reached since the achievements were last shown
/// counts as new.
/// </summary>
public class AchievementsManager : MonoBehaviour {
	public bool HasNewAchievements {
		get {
			foreach (Achievement a in GetComponentsInChildren<Achievement>(true)) {
				string key = "AchievementShown_" + a.GetDescription();
				if (a.Completion() >= 1f && PlayerPrefs.GetInt(key, 0) == 0) {
					return true;
				}
			}
			return false;
		}
	}
}
