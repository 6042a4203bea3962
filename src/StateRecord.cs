/*
 * Pairs a recorded time with a position and rotation.
 */
using UnityEngine;
using ElriNex;

public class StateRecord {
	public float recordTime;
	public Vector3 position;
	public Quaternion rotation;
}
