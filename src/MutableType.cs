/*
 * Two variants, Default at 0 and EnemyIntro at 1.
 */
using UnityEngine;

public enum MutableType {

	Default,
	EnemyIntro,
}
