/*
 * Two iris transition directions: TransitionIn is 0, TransitionOut is 1.
 */
using UnityEngine;

public enum IrisType
{
	TransitionIn,
	TransitionOut
}
