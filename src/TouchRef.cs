using UnityEngine;

/// <summary>
/// One finger on the screen, in normalised coordinates, with callbacks for its moves and release.
/// </summary>
public class TouchRef
{
	public Vector2 NormalizedPosition;
	public Vector2 NormalizedDelta;

	public Delegates.Action<TouchRef> onMove;
	public Delegates.Action<TouchRef> onRelease;
}
