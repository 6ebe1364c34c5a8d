/*
 * Spawns the configured enemy on the first collision after waking, passes its per-bar settings and
 * combo counter to the enemy, and registers it with EnemyMgr: foreshadow enemies and those
 * ignoring the manager go unmanaged, others take a row.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class EnemySpawner : ParametricTransform {

	public Enemy enemyToSpawn;

	[PerBar]
	public ParametricTransform customReference;

	[PerBar]
	public bool foreShadow;

	[PerBar]
	public bool enemyIntro;

	private EnemyMgr mEnemyMgr;

	private CollisionBody mBody;

	private bool spawned;

	protected override void OnWake(bool firstTime) {
		if (firstTime) {
			mBody = CollisionBody.SetupCallbacks(this, OnCollision);
			mEnemyMgr = EnemyMgr.Inst;
		}      
		
		// Collision width follows the tube radius at this point, refreshed on every wake.
		mBody.extent.x = GetCurrentTubeRadius();
		spawned = false;
	}

	void OnCollision(CollisionBody other, CollisionBody self) {
		if (spawned) {
			return;
		}


		// When EnemyMgr is full nothing spawns and spawned stays false, so a later collision
		// retries; the combo requirement below is still satisfied.
		if (!mEnemyMgr.IsFull()) {
			spawned = true;
			Enemy enemy = SpawnMgr.Inst.SpawnObject<Enemy>(enemyToSpawn, spline, coords, delegate(Enemy e, bool isFirstTime) {
				e.customReference = customReference;
				e.comboCounter = comboCounter;
				e.comboIndex = -1;
				e.foreShadow = foreShadow;
				e.enemyIntro = enemyIntro;
			});

			if (enemy != null) {
				enemy.customReference = customReference;

				if (foreShadow || enemy.ignoreEnemyMgr) {
					mEnemyMgr.AddEnemy(enemy, false);
				} else {
					mEnemyMgr.AddEnemy(enemy, true);
				}
			} else {
				Debug.Log("null");
			}

		}

		SatisfyAndDropComboRequirement();
	}

}
