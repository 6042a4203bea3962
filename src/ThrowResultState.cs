/// <summary>
/// One throw's result in a competition.
/// </summary>
public struct ThrowResultState {
	public byte playerNum;
	public float result;
}
