/*
 * Three difficulty levels, Easy through Hard, numbered 0 to 2.
 */
using UnityEngine;

public enum Difficulty
{
	Easy,
	Medium,
	Hard
}
