/*
 * Four level categories, Shooting, Music, Speed and Other, numbered 0 to 3.
 */
using UnityEngine;

public enum LevelType
{
	Shooting,
	Music,
	Speed,
	Other
}
