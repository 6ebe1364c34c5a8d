/*
 * Icon kinds, from Nothing through ReallyNothing, numbered 0 to 6.
 */
using UnityEngine;

public enum IconType
{
	Nothing,
	DPad,
	Enemies,
	Rings,
	XButton,
	Zs,
	ReallyNothing
}
