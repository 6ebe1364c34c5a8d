/*
 * Int-backed looping modes: Clamp is 0, Loop 1, PingPong 2.
 */
using UnityEngine;

public enum LoopType : int {

	Clamp,
	Loop,
	PingPong,
}
