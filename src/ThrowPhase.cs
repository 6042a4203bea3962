/// <summary>
/// The phases of one throw, in their order. Undefined and Starting name the one phase before a run.
/// </summary>
public enum ThrowPhase {
	Undefined,
	Starting = Undefined,
	Running,
	Aiming,
	Thrown,
	Overstepped,
	Landed,
	DisplayingRecords
}
