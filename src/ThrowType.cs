/// <summary>
/// A throw's kind: normal, or one of the special throws.
/// </summary>
public enum ThrowType {
	Normal,
	Rage,
	Zen,
	Bunny
}
