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

	/// <summary>
	/// The button each SelectionUI.Index pulses on the on-screen controls, or None.
	/// </summary>
	public ButtonName[] pulsing = new ButtonName[3];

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

	/// <summary>
	/// Settles an undecided scheme on the device's default, as the title's control screen does.
	/// </summary>
	public void MakeUpYourMind()
	{
		if (Options.Inst.controlScheme == ControlScheme.Undecided)
		{
			Options.Inst.controlScheme = DeviceInfo.IsPlaystationPhone ? ControlScheme.VirtualGamePad : ControlScheme.TouchSlide;
		}
	}

	public void PulseButton(ButtonName button, SelectionUI.Index selector)
	{
		pulsing[(int)selector] = button;
	}

	public void UnpulseButton(ButtonName button, SelectionUI.Index selector)
	{
		if (pulsing[(int)selector] == button)
		{
			pulsing[(int)selector] = ButtonName.None;
		}
	}
}
