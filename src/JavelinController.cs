using UnityEngine;

/// <summary>
/// The javelin: carried by the thrower until thrown, then flying on its trajectory until its tip
/// hits the ground. The trajectory is closed-form, so the server can compute it too: the
/// horizontal speed decays by the drag factor edf, and gravity pulls harder the larger the aim
/// error is, by the factor ecf.
/// </summary>
public class JavelinController : MonoBehaviour2D {
	public const float Gravity = 9.81f;

	/// <summary>
	/// Drag: how fast the horizontal speed decays (1/s).
	/// </summary>
	public float edf = 0.05f;
	/// <summary>
	/// How much one unit of aim error adds to gravity.
	/// </summary>
	public float ecf = 0.1f;
	/// <summary>
	/// Added to the thrower's throw speed factors.
	/// </summary>
	public float throwSpeedFactor;
	/// <summary>
	/// The tip, at localPosition.x along the javelin from its centre.
	/// </summary>
	public Transform tip;

	Vector2 throwPosition;
	float throwTime;

	public bool Flying { get; private set; }
	public bool Landed { get; private set; }
	public Vector2 ThrowVelocity { get; private set; }
	public float ThrowAimError { get; private set; }

	public float LocalAngle {
		get { return transform.localEulerAngles.z; }
		set { transform.localEulerAngles = new Vector3(0, 0, value); }
	}

	public float Angle {
		get { return transform.eulerAngles.z; }
	}

	public float TipX {
		get { return tip != null ? tip.localPosition.x : 0f; }
	}

	static float EffectiveGravity(float aimError, float ecf) {
		return Gravity * (1f + ecf * Mathf.Abs(aimError));
	}

	public static Vector2 CalculateVelocity(Vector2 v0, float aimError, float edf, float ecf, float t) {
		return new Vector2(v0.x * Mathf.Pow(2.718281828f, -edf * t), v0.y - EffectiveGravity(aimError, ecf) * t);
	}

	public static Vector2 CalculatePosition(Vector2 p0, Vector2 v0, float aimError, float edf, float ecf, float t) {
		float x = edf > 0f ? v0.x * (1f - Mathf.Pow(2.718281828f, -edf * t)) / edf : v0.x * t;
		float y = v0.y * t - 0.5f * EffectiveGravity(aimError, ecf) * t * t;
		return p0 + new Vector2(x, y);
	}

	/// <summary>
	/// Milliseconds from the throw until the tip (tipX ahead of the centre along the flight)
	/// reaches groundY; at most one minute.
	/// </summary>
	public static int ResolveTrajectoryMillis(Vector2 p0, Vector2 v0, float aimError, float edf, float ecf, float tipX, float groundY) {
		for (int ms = 1; ms < 60000; ms++) {
			float t = ms / 1000f;
			Vector2 p = CalculatePosition(p0, v0, aimError, edf, ecf, t) + CalculateVelocity(v0, aimError, edf, ecf, t).normalized * tipX;
			if (p.y <= groundY) {
				return ms;
			}
		}
		return 60000;
	}

	/// <summary>
	/// Releases the javelin at its place with the velocity; it flies from the next frame on.
	/// </summary>
	public void OnThrown(Vector2 velocity, float aimError) {
		Vector3 p = transform.position;
		transform.SetParent(null);
		transform.position = p;
		throwPosition = p;
		throwTime = Time.time;
		ThrowVelocity = velocity;
		ThrowAimError = aimError;
		Flying = true;
		Landed = false;
	}

	void Update() {
		if (!Flying) {
			return;
		}
		float t = Time.time - throwTime;
		Vector2 v = CalculateVelocity(ThrowVelocity, ThrowAimError, edf, ecf, t);
		Position = CalculatePosition(throwPosition, ThrowVelocity, ThrowAimError, edf, ecf, t);
		transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);
		Vector2 tipPosition = Position + v.normalized * TipX;
		if (tipPosition.y <= 0f) {
			Flying = false;
			Landed = true;
			if (Dir.rules != null) {
				Dir.rules.OnJavelinLanded(tipPosition.x);
			}
		}
	}
}
