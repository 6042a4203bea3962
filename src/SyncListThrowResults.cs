/*
 * A synced list of throw results, adding nothing to its base.
 */
using UnityEngine.Networking;

public class SyncListThrowResults : SyncListStruct<ThrowResultState> {
}
