/*
 * Three button colours, Red, Green and Blue, numbered 0 to 2.
 */
using UnityEngine;

public enum BtnColor
{
	Red,
	Green,
	Blue
}
