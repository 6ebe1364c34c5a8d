/// <summary>
/// Sequence timing kinds Normal and RealTime; Max equals 2, their count.
/// </summary>
public enum SequenceType {
	Normal,
	RealTime,
	Max
}
