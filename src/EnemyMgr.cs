/*
 * Keeps enemies in a stack of up to 20 managed rows plus an unmanaged set, spacing managed rows at
 * growing u distances ahead of Jack and signalling attacks on a timer. Jack's u is copied each
 * post-collision update, or advanced at Jack's idle speed when following is off. Initialize must
 * run before use so the Jack reference and update hook exist.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EnemyMgr : MonoBehaviour {

	private static EnemyMgr sInst = null;
	
	public static EnemyMgr Inst {
		get {
			return sInst;
		}
	}

	public void FollowJack(bool enable) {
		mFollowJack = enable;
		if (enable) {
			UpdateTargetDistances();
		}
	}

	private const int MAX_ROWS = 20;

	private int mTotalEnemyCount;


	public ParametricTransform enemyDeathEffectPrefab;
	public ParametricTransform enemyDeathEffectDistortionPrefab;
	public ParametricTransform simpleExplosionPoofPrefab;
	public ParametricTransform hugeExplosionEffectPrefab;
	public ParametricTransform bossKaboomPrefab;
	public ParametricTransform bossKaboom2Prefab;
	public ParametricTransform impactPrefab;
	public ParametricTransform clankPrefab;
	public ParametricTransform stasisImpactPrefab;


	private bool mFollowJack = true;

	[NonSerialized]
	public bool stopSpawn;

	private Jack mJack;

	private float mJackU;

	public float minUDistFromJack = 10f;

	public float attackInterval = 5;

	public void Initialize() {
		mJack = Jack.Inst;
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
	}

	private Enemy[] mRows = new Enemy[MAX_ROWS];

	private int mCurrentRow = -1;

	private Dictionary<Enemy, Enemy> mUnmanaged = new Dictionary<Enemy, Enemy>();

	public bool IsFull() {
		// mCurrentRow indexes the top row and is -1 when empty, so the stack is full at index 19.
		return mCurrentRow >= MAX_ROWS - 1;
	}

	public float GetJackU() {
		if (mFollowJack) {
			return mJack.ParametricTransform.u;
		}
		return mJackU;
	}

	void PostCollisionUpdate() {
		if (mFollowJack) {
			mJackU = mJack.ParametricTransform.u;
		} else {
			// With following off, the stored u drops by idleSpeed times deltaTime each update.
			mJackU -= mJack.idleSpeed * UpdateMgr.Inst.deltaTime;
		}
	}
		
	public void AddEnemy(Enemy enemy, bool managed) {
		if (stopSpawn) {
			SpawnMgr.Inst.Unspawn(enemy);
			return;
		}


		if (managed) {

			if (IsFull()) {
				Debug.LogError("this shouldn't happen");
                SpawnMgr.Inst.Unspawn(enemy);
				return;
			}
	
			enemy.StartSequence(null);

			mTotalEnemyCount++;
			mCurrentRow++;

			mRows[mCurrentRow] = enemy;

			UpdateTargetDistances();
		} else {
			mUnmanaged.Add(enemy, enemy);
			enemy.StartSequence(null);
		}
	}

	public void RemoveEnemy(Enemy enemy) {
		if (mUnmanaged.Remove(enemy)) {
			return;
		}


		bool needUpdateTarget = false;
		for (int i = mCurrentRow; i >= 0; i--) {
			if (mRows[i] == enemy) {
				// Shifts the rows above i down one slot and clears the old top, keeping rows
				// packed from index 0.
				Array.Copy(mRows, i + 1, mRows, i, mCurrentRow - i);
				mRows[mCurrentRow] = null;

				mTotalEnemyCount--;
				mCurrentRow--;
				needUpdateTarget = true;
			}
		}

		if (needUpdateTarget) {
			UpdateTargetDistances();
		}
	}

	public void KillAll() {
		stopSpawn = true;
		if (mUnmanaged.Count > 0) {
			Enemy[] unmanaged = new Enemy[mUnmanaged.Count];
			int i = 0;

			foreach (KeyValuePair<Enemy, Enemy> pair in mUnmanaged) {
				unmanaged[i] = pair.Key;
				i++;
			}

			for (i = 0; i < unmanaged.Length; i++) {
                SpawnMgr.Inst.Unspawn(unmanaged[i]);
			}
		}

		// Unspawns from copies so iteration is unaffected if unspawning changes mRows or
		// mUnmanaged.
		Enemy[] rows = new Enemy[MAX_ROWS];
		int j = 0;
		for (int i = 0; i < MAX_ROWS; i++) {
			if (mRows[i] != null) {
				rows[j] = mRows[i];
				j++;
			}
		}
		

		for (int i = 0; i < j; i++) {
            SpawnMgr.Inst.Unspawn(rows[i]);
		}
	}

	public void Freeze(bool freeze) {
		foreach (Enemy enemy in mUnmanaged.Keys) {
			enemy.Freeze(freeze);
		}

		for (int i = 0; i <= mCurrentRow; i++) {
			mRows[i].Freeze(freeze);
		}
	}

	private void UpdateTargetDistances() {
		// The top row sits minUDistFromJack ahead and each lower row adds half of both neighbours'
		// depths; with min 10, top depth 2 and lower depth 4, they get 10 and 10 + 1 + 2 = 13.
		float totalDist = minUDistFromJack;
		for (int i = mCurrentRow; i >= 0; i--) {
			mRows[i].SetTargetUFromJack(totalDist);
			mRows[i].StartSequence(null);
			totalDist += mRows[i].GetDepth() * 0.5f;
			if (i > 0) {
				totalDist += mRows[i-1].GetDepth() * 0.5f;

			}
		}
	}


	// Use this for initialization
	void Awake () {
		// The first instance stays the singleton; later ones only log an error.
		if (sInst == null) {
			sInst = this;
		} else {
			Debug.LogError("Multiple EnemyMgr!");
		}
	}

	void Start() {
		UpdateMgr.Inst.StartSequence(null, AttackSignal());
	}

	IEnumerator AttackSignal() {
		while (true) {
			// From the top row down, each row is asked to attack until one refuses, then the loop
			// waits attackInterval.
			for (int i = mCurrentRow; i >= 0; i--) {
				if (!mRows[i].Attack(string.Empty)) {
					break;
				}
			}

			yield return WaitTimer.Wait(attackInterval);
		}
	}
	

}
