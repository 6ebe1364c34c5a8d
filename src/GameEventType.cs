/*
 * Kinds of gameplay events passed to GameEventCallback handlers.
 */
using UnityEngine;

public enum GameEventType {
	Nothing,//state machine cannot handle null event type
	CollectedZ,
	GotZCombo,
	KilledEnemy,
	EnemyAppeared,
	GotWeapon,
	FireWeapon,
	FireChargedShot,
	GotDamaged,
	GotHitByStasis,
	HitDashRing,
	HitRamp,
	HitTrain,
	EnteredLoop,
	ExitedLoop,
	DidBarrelRoll,
	MovedSideways,
	Achievement,
	RabbitHole,
	EnteredSleepStream,
	GotShield,
	SwitchWeapon,
	/// <summary>
	/// Max equals 22, the number of event values before it.
	/// </summary>
	Max
};
