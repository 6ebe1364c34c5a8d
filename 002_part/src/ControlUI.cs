using UnityEngine;

/// <summary>
/// The on-screen controls of the chosen control scheme; tutorials pulse its buttons.
/// </summary>
public class ControlUI : MonoBehaviour
{
	public enum ButtonName
	{
		None,
		Shoot,
		Bomb,
		LeftRoll,
		RightRoll,
		Left,
		Right,
		SwitchWeapon,
		SwitchBomb,
		Pause
	}

	public static ControlUI Inst;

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

	public ControlScheme GetControlScheme()
	{
		return Options.Inst.controlScheme;
	}

	public void MakeUpYourMind()
	{
		throw new System.NotImplementedException();
	}

	public void PulseButton(ButtonName button, SelectionUI.Index selector)
	{
		throw new System.NotImplementedException();
	}

	public void UnpulseButton(ButtonName button, SelectionUI.Index selector)
	{
		throw new System.NotImplementedException();
	}
}
