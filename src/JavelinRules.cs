using System;
using UnityEngine;

/// <summary>
/// The rules of one throw: its phases (Starting, Running, Aiming, Thrown, then Landed, or
/// Overstepped when the thrower crosses the throw line), the callbacks of each, and the final
/// score: how far beyond the throw line the javelin's tip landed.
/// </summary>
public class JavelinRules : MonoBehaviour {
	public Action RunStartCallbacks;
	public Action AimStartCallbacks;
	public Action ThrownCallbacks;
	public Action OversteppedCallbacks;
	public Action FinalScoreCallbacks;

	float throwStartTime;
	float phaseSetTime;
	Thrower hookedThrower;

	public ThrowPhase Phase { get; private set; }
	public float PhaseSetRealTime { get; private set; }
	public float FinalScore { get; private set; }

	/// <summary>
	/// Seconds since the throw was set up.
	/// </summary>
	public float ElapsedThrowSimulationTime {
		get { return Time.time - throwStartTime; }
	}

	public float TimeSinceJavelinLanded {
		get { return Phase == ThrowPhase.Landed ? Time.time - phaseSetTime : 0f; }
	}

	public float TimeSinceOverstepped {
		get { return Phase == ThrowPhase.Overstepped ? Time.time - phaseSetTime : 0f; }
	}

	void SetPhase(ThrowPhase phase) {
		Phase = phase;
		phaseSetTime = Time.time;
		PhaseSetRealTime = Time.realtimeSinceStartup;
	}

	static void Invoke(Action callbacks) {
		if (callbacks != null) {
			callbacks();
		}
	}

	/// <summary>
	/// Sets up a new throw of thrower: the Starting phase, with the clock at zero.
	/// </summary>
	public void StartThrow(Thrower thrower) {
		if (hookedThrower != thrower) {
			if (hookedThrower != null) {
				hookedThrower.StartRunningCallbacks -= OnRunStarted;
				hookedThrower.StartAimingCallbacks -= OnAimStarted;
				hookedThrower.ThrowCallbacks -= OnThrown;
			}
			hookedThrower = thrower;
			thrower.StartRunningCallbacks += OnRunStarted;
			thrower.StartAimingCallbacks += OnAimStarted;
			thrower.ThrowCallbacks += OnThrown;
		}
		FinalScore = 0f;
		throwStartTime = Time.time;
		SetPhase(ThrowPhase.Starting);
	}

	/// <summary>
	/// Ends the throw: the phase before a run.
	/// </summary>
	public void EndThrow() {
		SetPhase(ThrowPhase.Undefined);
	}

	void OnRunStarted() {
		SetPhase(ThrowPhase.Running);
		Invoke(RunStartCallbacks);
	}

	void OnAimStarted() {
		SetPhase(ThrowPhase.Aiming);
		Invoke(AimStartCallbacks);
	}

	void OnThrown() {
		SetPhase(ThrowPhase.Thrown);
		Invoke(ThrownCallbacks);
	}

	void Update() {
		if ((Phase == ThrowPhase.Running || Phase == ThrowPhase.Aiming) && Dir.thrower != null && Dir.lev != null
		    && Dir.thrower.Position.x > Dir.lev.throwLineX) {
			SetPhase(ThrowPhase.Overstepped);
			Invoke(OversteppedCallbacks);
			SetFinalScore(0f);
		}
	}

	/// <summary>
	/// Called by the javelin when its tip hits the ground at x.
	/// </summary>
	public void OnJavelinLanded(float tipX) {
		if (Phase != ThrowPhase.Thrown) {
			return;
		}
		SetPhase(ThrowPhase.Landed);
		SetFinalScore(Mathf.Max(0f, tipX - Dir.lev.throwLineX));
	}

	void SetFinalScore(float score) {
		FinalScore = score;
		if (Dir.gm != null) {
			Dir.gm.OnFinalScore(score);
		}
		Invoke(FinalScoreCallbacks);
		if (Dir.gc != null) {
			Dir.gc.HandleFinalScore();
		}
	}
}
