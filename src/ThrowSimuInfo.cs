/*
 * Collects what arrives for one throw: simulating player, phase start times, sync offsets, thrower
 * states and the throw.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowSimuInfo {
	public float creationTime = 0;
	public string simulatingPlayer = null;
	public float runStartTime = 0;
	public float aimStartTime = 0;
	public float simuSyncDelay = 0;
	public float toSenderTime = 0;
	public ThrowType throwType;
	public List<NetThrowerState> throwerStates = new List<NetThrowerState>();
	public NetThrowState throwState = new NetThrowState();

	/// <summary>
	/// Throw time if set, else the last thrower state, which is the latest because the list is kept
	/// sorted, else 0.
	/// </summary>
	public float LatestReceivedEventTime {
		get {
			if (throwState.elapsedTime != 0) return throwState.elapsedTime;
			if (throwerStates.Count > 0) {
				return throwerStates[throwerStates.Count - 1].elapsedTime;
			}
			return 0;
		}
	}
}
