/*
 * Runs a composite enemy built from child enemies that spawn one per frame, hold formation at
 * offsets from the group's coordinates, and are counted so the group dies with its last child.
 * OnWake installs default coroutines, marks empty slots for spawning, builds the name lookup and
 * hooks PostCollisionUpdate; OnSleep unhooks it and unspawns live children. PostCollisionUpdate
 * spawns pending children and drives idle children, while the idle and default coroutines
 * reposition children every frame. Each spawned child's onSleep reports back through
 * OnChildRemoved with its slot index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EnemyGroup : Enemy {

	[Serializable]
	public class ChildEnemy {

		public string name;

		public Enemy enemy;

		[HideInInspector]
		public Enemy instance;

		public float offsetU;

		public float offsetV;
		 
		[HideInInspector]
		public bool needToSpawn;

		[HideInInspector]
		public bool randomChosenFlag;

	}

	public  ChildEnemy[] children;

	/// <summary>
	/// Returned instead of null by the random pickers when no live, unpicked child is left.
	/// </summary>
	private ChildEnemy nullChild = new ChildEnemy();

	/// <summary>
	/// Live spawned children: raised on spawn, lowered in OnChildRemoved and OnSleep; reaching zero
	/// in OnChildRemoved kills the group.
	/// </summary>
	protected int childCount;

	protected Dictionary<string, ChildEnemy> mNameToChild = new Dictionary<string, ChildEnemy>();
	// Use this for initialization

	protected override void OnWake(bool firstTime) {
		if (mDefault == null) {
			mDefault = DoDefaultSequence;
		}

		if (mRetreat == null) {
			mRetreat = RetreatLogic;
		}

		if (mCustom == null) {
			mCustom = DoCustomIntroSequence;
		}

		if (mIdle == null) {
			mIdle = IdleLogic;
		}

		if (mAttack == null) {
			mAttack = AttackLogic;
		}

		base.OnWake(firstTime);

		if (firstTime) {
			nullChild.name = "null";
		}

		mNameToChild.Clear();

		childCount = 0;
		for (int i = 0; i < children.Length; i++) {
			ChildEnemy child = children[i];

			if (child.instance == null) {
				child.needToSpawn = true;
			}

			// Dictionary.Add throws on a duplicate key, so child names, or object names for
			// unnamed children, must be unique; a child with neither stays out of the lookup.
			if (child.name != null && child.name != string.Empty) {
				mNameToChild.Add(child.name, child);
			} else if (child.instance != null) {
				mNameToChild.Add(child.instance.gameObject.name, child);
			}
		}

		// Subscribed on every wake and removed in OnSleep, so wake and sleep must stay paired.
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
	}

	protected override void OnSleep() {
		base.OnSleep();

		UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;

		for (int i = 0; i < children.Length; i++) {
			ChildEnemy child = children[i];

			if (child.instance != null) {
				Enemy instance = child.instance;
				// Cleared before Unspawn, so the child's onSleep handler (OnChildRemoved) finds no
				// instance and neither counts it again nor reports a kill.
				child.instance = null;
				SpawnMgr.Inst.Unspawn(instance);
				childCount--;
			}
		}

		SatisfyAndDropComboRequirement();
	}

	/// <summary>
	/// Marks up to count empty slots, in array order, for respawn; PostCollisionUpdate then spawns
	/// them one per frame, and zero or less does nothing.
	/// </summary>
	protected void ReviveChildren(int count) {
		for (int i = 0; i < children.Length; i++) {
			if (count <= 0)
				break;

			ChildEnemy child = children[i];

			if (child.instance == null) {
				child.needToSpawn = true;

				count--;
			}
		}
	}

	public override bool Freeze(bool freeze) {
		if (base.Freeze(freeze)) {
			for (int i = 0; i < children.Length; i++) {
				ChildEnemy child = children[i];
				if (child.instance != null) {
					child.instance.Freeze(freeze);
				}
			}

			return true;
		}
		return false;
	}

	void PostCollisionUpdate() {
		// While frozen, the group only follows Jack at its frozen offset and skips spawning and
		// child upkeep.
		if (mIsFreezed) {
			u = mEnemyMgr.GetJackU() + mFreezedU;
			ApplyToTransform();
			return;
		}
		
		if (mState == State.Attack && !mIsFollowingPath) {
			KeepPosition();
		}
		
		// Only the first pending slot spawns per frame because of the break below, so three
		// pending slots take three frames.
		for (int i = 0; i < children.Length; i++) {
			ChildEnemy childEnemy = children[i];
			if (childEnemy.needToSpawn) {
				childEnemy.needToSpawn = false;

				ParametricCoords childUV = coords;
				// The child starts 10 units behind Jack's u on the group's spline and then moves
				// into formation.
				childUV.u = mEnemyMgr.GetJackU() - 10.0f;
				Enemy child = SpawnMgr.Inst.Spawn<Enemy>(childEnemy.enemy, spline, childUV);

				if (child != null) {
					childCount++;
					// Copy of i so each closure keeps its own slot index rather than the loop
					// variable.
					int index = i;
					child.onSleep += delegate {
						OnChildRemoved(index);
					};
					child.FollowGroupPositioning();
				}

				// Stored even when the spawn failed; needToSpawn is already cleared, so that slot
				// waits for ReviveChildren.
				childEnemy.instance = child;
				
				break;
			}
		}
		
		for (int i = 0; i < children.Length; i++) {
			ChildEnemy childEnemy = children[i];


			if (childEnemy.instance != null) {
				// The group takes over idle children: their own sequence stops, and their idle
				// process advances unless the group itself is idle or adjusting.
				if (childEnemy.instance.CurrentState == Enemy.State.Idle) {
					childEnemy.instance.StopSequence();
					if (mState != State.Idle && mState != State.Adjust) {
						childEnemy.instance.UpdateIdleProcess();
					}
				}
			}
		}
	}

	protected IEnumerator IdleLogic() {
		IEnumerator idle = base.IdleLogic();

		while (idle.MoveNext()) {
			UpdateChildPositions();
			yield return null;
		}
	}

	protected IEnumerator DoDefaultSequence() {
		IEnumerator defaultSequence = base.DoDefaultSequence();

		for (int i = 0; i < children.Length; i++) {
			ChildEnemy child = children[i];
			if (child.instance != null) {
				child.instance.FollowGroupPositioning();
			}
		}

		// Never ends: after the base sequence finishes, children are still repositioned every
		// frame.
		while (true) {
			if (defaultSequence != null) {
				if (!defaultSequence.MoveNext()) {
					defaultSequence = null;
				}
			}

			UpdateChildPositions();
			
			yield return null;
		}
	}

	/// <summary>
	/// A null instance means the group already released this child, as OnSleep does, so nothing is
	/// counted twice. The last child reports the kill, rolls the death drop through that child and
	/// unspawns the group; earlier losses roll the hit drop.
	/// </summary>
	protected void OnChildRemoved(int i) {
		ChildEnemy child = children[i];
		Enemy enemy = child.instance;
		if (enemy != null) {
			child.instance = null;
			childCount--;
			if (childCount == 0) {
				GameEventMgr.Inst.TriggerEvent(this, GameEventType.KilledEnemy, mName);
				
				enemy.MaybeDropItem(dropItemPrefab, dropItemChanceOnDeath);

                SpawnMgr.Inst.Unspawn(this);
			} else {
				enemy.MaybeDropItem(dropItemPrefab, dropItemChanceOnHit);
			}
		}
	}

	protected ChildEnemy GetChild(string name) {
		if (mNameToChild.ContainsKey(name)) {
			return mNameToChild[name];
		}

		return null;
	}

	protected void UpdateChildPositions() {
		for (int i = 0; i < children.Length; i++) {
			ChildEnemy child = children[i];
			if (child.instance != null) {
				if (mState == State.Idle) {
					child.instance.FollowGroupPositioning();
				}

				// Target is the group's coords shifted by offsetU in u and a Euclidean offsetV
				// across v; idle children jump there, others steer toward it, and nested groups
				// place their own children.
				ParametricCoords newPos = ParametricCoords.OffsetWithEuclidV(
						coords,
						child.offsetU,
						child.offsetV);

				if (child.instance.CurrentState == State.Idle) {
					child.instance.MoveToPosition(ref newPos);
				} else {
					child.instance.SetTargetUV(newPos.u, newPos.v);
				}


				EnemyGroup childGroup = child.instance as EnemyGroup;
				if (childGroup != null) {
					childGroup.UpdateChildPositions();
				}
			}
		}
	}

	/// <summary>
	/// True when no child is live; any live child outside Idle makes it false.
	/// </summary>
	protected bool AreAllChildAttacksFinished() {
		bool res = true;
		for (int i = 0; i < children.Length; i++) {
			Enemy child = children[i].instance;
			if (child != null) {
				if (child.CurrentState != State.Idle) {
					res = false;
				}
			}
		}
		
		return res;
	}
	
	/// <summary>
	/// Scans from a random start to the end, then wraps from zero, flagging and returning the first
	/// live unflagged child; with five slots and start 3 it checks 3, 4, 0, 1, 2.
	/// </summary>
	private ChildEnemy _GetRandomChild() {
		int start = UnityEngine.Random.Range(0, children.Length);
		for (int i = start; i < children.Length; i++) {
			if (children[i].instance != null && !children[i].randomChosenFlag) {
				children[i].randomChosenFlag = true;
				return children[i];
			}
		}
		
		for (int i = 0; i < start; i++) {
			if (children[i].instance != null && !children[i].randomChosenFlag) {
				children[i].randomChosenFlag = true;
				return children[i];
			}
		}
		
		return nullChild;
	}
	
	protected ChildEnemy GetRandomChild() {
		if (childCount <= 0) {
			return nullChild;
		}
		
		for (int i = 0; i < children.Length; i++) {
			children[i].randomChosenFlag = false;
		}
		
		return _GetRandomChild();
	}
	
	/// <summary>
	/// Flags reset once, so picks are distinct; a pick that finds no live unflagged child yields
	/// nullChild.
	/// </summary>
	protected ChildEnemy[] GetRandomChildren(int count) {
		if (childCount <= 0) {
			return null;
		}
		
		if (count > childCount) {
			count = childCount;
		}
		
		ChildEnemy[] res = new ChildEnemy[count];
		
		for (int i = 0; i < children.Length; i++) {
			children[i].randomChosenFlag = false;
		}
		
		for (int i = 0; i < count; i++) {
			res[i] = _GetRandomChild();
		}
		
		return res;
	}

	/// <summary>
	/// Averages over all slots: live children give their display HP, pending slots count 1, other
	/// empty slots 0; children at 0.5 and 1 plus one dead slot give 1.5 / 3 = 0.5.
	/// </summary>
	public override float GetDisplayHP() {
		float hp = 0;
		if (children.Length > 0) {
			foreach (var child in children) {
				if (child.instance != null) {
					hp += child.instance.GetDisplayHP();
				} else {
					if (child.needToSpawn) {
						hp += 1;
					}
				}
			}

			hp /= children.Length;
		}

		return hp;
	}
}
