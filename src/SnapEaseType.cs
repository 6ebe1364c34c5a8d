/*
 * Eight snap easing styles, Motion through HalfMotion, numbered 0 to 7.
 */
using UnityEngine;

public enum SnapEaseType {
	Motion,
	Scale,
	Random,
	None,
	ReverseMotion,
	ScaleUp,
	Rotate,
	HalfMotion,
}
