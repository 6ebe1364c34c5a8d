using UnityEngine;

/// <summary>
/// Screen transition that closes or opens a circle; done once finished and waitAfterFrames passed.
/// </summary>
public class Iris : MonoBehaviour
{
	public IrisType type;
	public int waitAfterFrames;
	public bool done;
}
