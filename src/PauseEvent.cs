/*
 * Halts the placement streams when the player reaches it and resumes them after a timeout or once
 * its combo counter is satisfied. Each wake resets the pause flag and builds a fresh uniqueID from
 * the object name, a static counter and the current level; ClearCounter restarts that counter. On
 * first contact it may also start a looping substream, satisfy and drop the combo requirement, and
 * fire a game event.
 */
using System;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class PauseEvent : ParametricTransform {
	[PerBar] public float timeout = float.PositiveInfinity;
	[PerBar] public TrackerData loopTrackerData;
	[PerBar] public float loopStartDistance = 60;
	[PerBar] public float loopLoopOffset = 0;
	[PerBar] public int maxLoops = 99999;
	[PerBar] public int numSimultaneousLoops = 2;
	[PerBar] public bool noCombo = false;
	[PerBar] public GameEventType gameEventType = GameEventType.Nothing;
	[PerBar] public string gameEventData;

	private static int mCounter = 0;
	private bool mDidPause;
	[NonSerialized] public string uniqueID;

	public static void ClearCounter() {
		mCounter = 0;
	}

	protected override void OnWake(bool firstTime) {
		base.OnWake(firstTime);
		if(firstTime) {
			CollisionBody b = CollisionBody.SetupCallbacks(this, OnCollision);
			b.extent.z = Mathf.Max(b.extent.z, uRange);
		}
		mDidPause = false;
		// With the counter at 3, an object named Gate gets "Gate:3:" followed by the level, and
		// the counter becomes 4, so repeated wakes of one object still get distinct IDs until
		// ClearCounter runs.
		uniqueID = gameObject.name + ":" + mCounter + ":" + LevelLoader.Inst.currentLevel;
		mCounter++;
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		// trigger each nearby event at most once
		if(other.tag == CollisionTag.Player) {
			if(timeout < float.PositiveInfinity || comboCounter != null) {
				if(!mDidPause) {
					SceneMgr.Inst.PauseStreams(true);
					mDidPause = true;

					if(loopTrackerData != null && maxLoops >= 1) {
						SceneMgr.Inst.CreateAndActivateSubstream(loopTrackerData, loopStartDistance, loopLoopOffset, maxLoops, numSimultaneousLoops, spline);
					}
					if(timeout < float.PositiveInfinity) {
						// When both the timeout and the combo wait run, whichever finishes first
						// unpauses the streams.
						UpdateMgr.Inst.StartSequence(null, DoTimeoutWait(timeout));
					}
					if(comboCounter != null && !noCombo) {
						UpdateMgr.Inst.StartSequence(null, DoComboWait(comboCounter));
						// satisfy all
						SatisfyAndDropComboRequirement();
					}
					// Triggered even when the type is Nothing.
					GameEventMgr.Inst.TriggerEvent(this, gameEventType, gameEventData);
				}

			}
		}
	}

	private IEnumerator DoTimeoutWait(float timeout) {
		yield return WaitTimer.Wait(timeout);
		SceneMgr.Inst.UnpauseStreams(true);
	}

	private IEnumerator DoComboWait(ComboCounter comboCounter) {
		while(!comboCounter.IsSatisfied()) {
			yield return null;
		}
		SceneMgr.Inst.UnpauseStreams(true);
	}

}
