/*
 * Declares the shape of a game-state save, load and diff service, but none of it does any work
 * yet. Both coroutines end on their first step without calling the callback, and
 * GetRemoteDifferences always returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deprecated
/// </summary>
public class GSToolkit : MonoBehaviour {
	public IEnumerator SaveGameState(string playerId, int slotNumber, GameState state, Callback callback) {
		yield break;
	}

	public IEnumerator LoadGameState(string playerId, int slotNumber, Callback callback) {
		yield break;
	}

	public GameStateDiff GetRemoteDifferences( GameState oldState, GameState newState) {
		return null;
	}

	public delegate void Callback( OperationResult operationResult );

	public class OperationResult {
		private GSToolkit.Error error;
		private GSToolkit.GameState remoteGameState;
	}

	/// <summary>
	/// The kinds of failure an operation result can report, from a save conflict to an oversized
	/// state.
	/// </summary>
	public enum Error {
		Conflict,
		NetworkError,
		ServerError,
		ExceedMaxSize,
		Other
	}
	
	public class GameState {

	}

	public class GameStateDiff {

	}
}
