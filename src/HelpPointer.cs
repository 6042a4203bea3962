/*
 * Each new target starts an iTween move of this object to that point over one second.
 */
using UnityEngine;

public class HelpPointer : MonoBehaviour2D {
	private Vector3 _target;
	public Vector3 Target {
		get {
			return _target;
		}
		set {
			_target = value;
			iTween.MoveTo(gameObject, _target, 1);
		}
	}
}
