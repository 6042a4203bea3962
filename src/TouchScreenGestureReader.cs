/*
 * Polls the mouse each frame and keeps one gesture object from press to release. That same object
 * goes to every handler of each stage, in the order the handlers were added.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads presses, moves and releases of the mouse button (or a touch) and hands them to the
/// registered handlers.
/// </summary>
public class TouchScreenGestureReader : MonoBehaviour {
	public delegate void GestureHandler(GestureInfo gi);

	readonly List<GestureHandler> pressHandlers = new List<GestureHandler>();
	readonly List<GestureHandler> moveHandlers = new List<GestureHandler>();
	readonly List<GestureHandler> releaseHandlers = new List<GestureHandler>();
	GestureInfo current;

	public void AddPressHandler(GestureHandler handler) {
		pressHandlers.Add(handler);
	}

	public void RegisterMoveHandler(GestureHandler handler) {
		moveHandlers.Add(handler);
	}

	public void RegisterReleaseHandler(GestureHandler handler) {
		releaseHandlers.Add(handler);
	}

	void Update() {
		Vector2 p = Input.mousePosition;
		if (Input.GetMouseButtonDown(0)) {
			current = new GestureInfo { startPosition = p, position = p };
			pressHandlers.ForEach(h => h(current));
		} else if (current != null && current.position != p) {
			current.position = p;
			moveHandlers.ForEach(h => h(current));
		}
		// Release is checked after press, so a press and a release in one frame reach both handler
		// lists.
		if (current != null && Input.GetMouseButtonUp(0)) {
			releaseHandlers.ForEach(h => h(current));
			current = null;
		}
	}
}
