/*
 * Input schemes: gamepad, touch slide, accelerometer, or not yet chosen (Undecided).
 */
using UnityEngine;

public enum ControlScheme
{
    VirtualGamePad,
    TouchSlide,
    Accelerometer,	//NOT GOOD
	Undecided
}
