using UnityEngine;

//enumeration of layers a collider could be in
public enum CollisionLayer {
	Disabled,
	Player,			
	PlayerBullet,	
	Enemy,			
	EnemyBullet,
	PlayerTrigger,
	Wall,
	ShootableWall,
	ShootableEnemyBullet,
	EraserPlayerBullet,
	/// <summary>
	/// NumLayers counts the layers, so it must stay last.
	/// </summary>
	NumLayers
}
