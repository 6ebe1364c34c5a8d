using System.Collections;
using UnityEngine;

/// <summary>
/// The pause menu of a level: the pause button during play opens the world select on the level's
/// box (CurrentStatus Paused, which GameFlowMgr reports as Pause) until a menu resumes or leaves.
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

	private bool mMenuOpen;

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

	void Update()
	{
		if (CurrentStatus == Status.Idle && ButtonMgr.Inst.pauseButton.IsJustPressed &&
			GameFlowMgr.Inst != null && GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.GamePlay &&
			LevelLoader.Inst.currentLevel != "Title" && !WorldSelectUI.Inst.IsActive())
		{
			UpdateMgr.Inst.StartSequence(null, DoPauseMenu(), SequenceType.RealTime, true);
		}
	}

	private IEnumerator DoPauseMenu()
	{
		CurrentStatus = Status.Paused;
		mMenuOpen = true;
		Debug.Log("Pause menu: open");
		LevelData level = LevelDatabase.Inst[LevelLoader.Inst.currentLevel];
		yield return WorldSelectUI.Inst.Show(level != null ? level.box : -1);
		// Backing out of the menu resumes the level.
		if (mMenuOpen)
		{
			CancelPause(true);
		}
	}

	/// <summary>
	/// Closes the pause menu; resume also ends the pause, otherwise the caller leaves the level.
	/// </summary>
	public void CancelPause(bool resume)
	{
		if (resume)
		{
			CurrentStatus = Status.Idle;
		}
		if (mMenuOpen)
		{
			mMenuOpen = false;
			Debug.Log(resume ? "Pause menu: closed, resuming" : "Pause menu: closed");
		}
	}

	public CoroutineHandle ShowAchievements()
	{
		return UpdateMgr.Inst.StartSequence(null, DoShowAchievements(), SequenceType.RealTime, true);
	}

	/// <summary>
	/// The achievements screen is the game network's; until the player is logged in it asks to use
	/// the network instead. The menu waits one frame for it to open.
	/// </summary>
	private IEnumerator DoShowAchievements()
	{
		if (OpenFeint.Inst != null && OpenFeint.Inst.IsLoggedInToOpenFeint())
		{
			OpenFeint.Inst.OpenAchievements();
		}
		else if (OpenFeint.Inst != null)
		{
			OpenFeint.Inst.UseOpenFeint();
		}
		yield return null;
	}
}
