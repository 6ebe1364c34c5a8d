using UnityEngine;

/// <summary>
/// The row of social buttons on the title screen.
/// </summary>
public class SocialUI : MonoBehaviour
{
	public static SocialUI Inst;

	public UIButtonInfo[] buttons;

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
		throw new System.NotImplementedException();
	}

	public void Hide()
	{
		throw new System.NotImplementedException();
	}
}
