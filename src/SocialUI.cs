using UnityEngine;

/// <summary>
/// The row of social buttons on the title screen: the first three layers of socialPrefab, shown
/// and hidden; nothing logs in.
/// </summary>
public class SocialUI : MonoBehaviour
{
	private const int kTrackAppear = 0;
	private const int kTrackPress = 2;
	private const int kTrackRelease = 3;

	public static SocialUI Inst;

	public Anim socialPrefab;
	public UIButtonInfo[] buttons;

	private Anim mAnim;

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void Show(bool animate)
	{
		if (mAnim == null)
		{
			mAnim = Instantiate(socialPrefab) as Anim;
			mAnim.transform.parent = transform;
			buttons = new UIButtonInfo[3];
			for (int i = 0; i < buttons.Length; ++i)
			{
				buttons[i] = new UIButtonInfo(mAnim.Layers[i], kTrackPress, kTrackRelease);
			}
		}
		mAnim.EnableRendering(true);
		if (animate)
		{
			mAnim.PlayTrack(kTrackAppear, 1, LoopType.Clamp);
		}
	}

	public void Hide()
	{
		if (mAnim != null)
		{
			mAnim.EnableRendering(false);
		}
	}
}
