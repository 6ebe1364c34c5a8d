/// <summary>
/// Two time bases: Real is 0, Game is 1.
/// </summary>
public enum TimeCategory {
	Real,
	Game
}
