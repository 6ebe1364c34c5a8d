/*
 * Internal stick-direction codes; Max equals 5, the count of codes before it.
 */
using UnityEngine;

internal enum CustomKeyCode {

	LeftStickLeft,
	LeftStickRight,
	LeftStickUp,
	LeftStickDown,

	RightStickAnywhere,

	Max
}
