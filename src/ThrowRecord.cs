/*
 * Records one throw: who threw and with what, the aim, the run-up speeds and tap times, the
 * javelin's release state, the resulting distance, the active modes and the wind.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowRecord {
	public string playerId;
	public string levelId;

	public string throwerId;
	public float throwerSuperSkill;
	public List<string> equipment = new List<string>();

	public float javelinAngle;
	public float aimError;

	public Vector2 throwPosition;
	public float throwRunSpeed;
	public float weighedAvgRunSpeed;

	public List<float> runSuccessTaps = new List<float>();

	public Vector2 throwJavelinPosition;
	public Vector2 throwJavelinVelocity;
	/// <summary>
	/// GrandStandController reads this from the last 20 records to set the expected score.
	/// </summary>
	public float resultDistance;
	public bool wasRageOn;
	public bool wasZenOn;
	public bool wasBunnyOn;
	public float wind;
}
