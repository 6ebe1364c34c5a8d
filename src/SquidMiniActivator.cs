/*
 * Clears SquidMini.killedOnce on wake, so the next mini squid plays its full fight.
 */
using UnityEngine;

public class SquidMiniActivator : ParametricTransform {
	protected override void OnWake(bool firstTime) {
		SquidMini.killedOnce = false;
	}

}
