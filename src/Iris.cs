using UnityEngine;

/// <summary>
/// Screen transition that closes or opens a circle; done once finished and waitAfterFrames passed.
/// It runs on the real clock and removes itself the frame after it is done.
/// </summary>
public class Iris : MonoBehaviour
{
	private const float kDuration = 0.4f;

	public IrisType type;
	public int waitAfterFrames;
	public bool done;

	private float mStartTime;
	private int mFramesAfter;

	void Awake()
	{
		mStartTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (done)
		{
			Destroy(gameObject);
		}
		else if (Time.realtimeSinceStartup - mStartTime >= kDuration)
		{
			done = mFramesAfter >= waitAfterFrames;
			++mFramesAfter;
		}
	}
}
