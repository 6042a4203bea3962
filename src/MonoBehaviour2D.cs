using UnityEngine;

/// <summary>
/// A behaviour of a 2D body: its position in the plane, its rigid body and its audio source.
/// </summary>
public class MonoBehaviour2D : MonoBehaviour {
	Rigidbody2D _rigid;
	AudioSource _audio;

	public AudioSource Audio {
		get {
			if (_audio == null) {
				_audio = GetComponent<AudioSource>();
			}
			return _audio;
		}
	}

	public Rigidbody2D Rigid {
		get {
			if (_rigid == null) {
				_rigid = GetComponent<Rigidbody2D>();
			}
			return _rigid;
		}
	}

	public Vector2 Position {
		get { return transform.position; }
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}
}
