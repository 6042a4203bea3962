/// <summary>
/// A recorded throw to replay: step tap times from the run start, javelin angle and speed at
/// release, the aim error and the x where the thrower released.
/// </summary>
public class CompetitionThrowRecord {
	public float[] tapTimes = new float[0];
	public float jAngle;
	public float jSpeed;
	public float aimError;
	public float throwPosition;
}
