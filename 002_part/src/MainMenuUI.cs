using UnityEngine;

/// <summary>
/// The pause menu of a level: pausing, resuming and the achievements screen.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
	public enum Status
	{
		Idle,
		Paused
	}

	public static MainMenuUI Inst;

	public Status CurrentStatus;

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

	public void CancelPause(bool resume)
	{
		throw new System.NotImplementedException();
	}

	public CoroutineHandle ShowAchievements()
	{
		throw new System.NotImplementedException();
	}
}
