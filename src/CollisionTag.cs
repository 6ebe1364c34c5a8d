//name subject to change - collision layers are another concept that should scale independently
//as tags could take on special subclasses and features to the extent that layers don't/shouldn't
//my opinion: tags are closer to game features, like a weapon or intelligence, whereas layers are what can collide and how handled
public enum CollisionTag {
	/// <summary>
	/// None is 0, which is the value of any unset tag. New tags go at the end so stored numbers
	/// stay the same.
	/// </summary>
	None,
	SleepStreamAttack,
	Ramp,
	Asteroid,
	DamagingWall,
	Train,
	Stasis,
	Bomb,
	Bullet,
	RampHigh,
	DashRingBooster,
	Player,
	PlayerMagnet,
	DamagingExplosion,
	Slomo,
	RampMini
}
