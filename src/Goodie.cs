/*
 * Holds a goodie's name key, its required super skill and an enabled flag.
 */
using UnityEngine;

public class Goodie {
	private string goodieNameKey;
	private float requiredSuperSkill;

	private bool isGoodieEnabled;
}
