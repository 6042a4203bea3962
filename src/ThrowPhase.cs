/// <summary>
/// The phases of one throw, in their order.
/// </summary>
public enum ThrowPhase {
	Undefined,
	Starting,
	Running,
	Aiming,
	Thrown,
	Overstepped,
	Landed,
	DisplayingRecords
}
