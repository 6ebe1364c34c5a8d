/*
 * Shows a tutorial message when the player touches this marker, and can pause or resume the
 * level's streams and start looping substreams around it. On a collision, a tutorial already saved
 * as seen only replays its loop changes; otherwise the message shows at once, waits for a combo
 * counter, or waits until appearCondition fires appearCountRequired times. The full ShowNow
 * overload pulses buttons, may pause the clock and slow time, then listens for disappearCondition,
 * with an optional unscaled timeout, to dismiss the message, undo these effects and record the
 * save key.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

[RequireComponent(typeof(CollisionBody))]
public class TutorialEvent : ParametricTransform
{
	[PerBar]
	public string textID = null;
	[PerBar]
	public IconType icon;
	[PerBar]
	public bool saved;
	[PerBar]
	public ControlUI.ButtonName pulseButton;
	[PerBar]
	public ControlUI.ButtonName pulseButton2;
	[PerBar]
	public GameEventType appearCondition;
	[PerBar]
	public string appearData;
	[PerBar]
	public bool appearExitsLoop;
	[PerBar]
	public TrackerData appearEntersLoop;
	[PerBar]
	public GameEventType disappearCondition;
	[PerBar]
	public string disappearData;
	[PerBar]
	public bool disappearExitsLoop;
	[PerBar]
	public TrackerData disappearEntersLoop;
	[PerBar]
	public bool collisionExitsLoop;
	[PerBar]
	public TrackerData collisionEntersLoop;
	[PerBar]
	public float loopLoopOffset;
	[PerBar]
	public bool pauseClock;
	[PerBar]
	public int appearCountRequired = 1;
	[PerBar]
	public int disappearCountRequired = 1;
	[PerBar]
	public float disappearTimeout = Mathf.Infinity;
	[PerBar]
	public float loopStartDistance = 60.0f;
	[PerBar]
	public int numSimultaneousLoops = 2;
	[PerBar]
	public float slomo = 1;
	
	/// <summary>
	/// Makes the trigger fire only once per wake; OnWake resets it.
	/// </summary>
	private bool collided = false;
	
	protected override void OnWake(bool firstTime)
	{
		if (firstTime)
		{
			CollisionBody.SetupCallbacks(
				this,
				OnCollision
			);
		}
		collided = false;
	}
	
	private void OnCollision(CollisionBody other, CollisionBody self)
	{
		if (other.tag == CollisionTag.Player
			&& (!collided))
		{
			collided = true;

			if (collisionExitsLoop)
			{
				SceneMgr.Inst.UnpauseStreams(true);
			}
			
			if (collisionEntersLoop != null)
			{
				SceneMgr.Inst.PauseStreams(true);
				SceneMgr.Inst.CreateAndActivateSubstream(collisionEntersLoop, loopStartDistance, loopLoopOffset, 99999,
					numSimultaneousLoops, spline);
			}
			
			string saveKey = GetSaveKey();
			// A saved tutorial is not shown again, but its loop changes are replayed so the level
			// flows as if it had been.
			if (saveKey != null && GamePrefs.Get<bool>(saveKey))
			{
				if (appearExitsLoop)
				{
					SceneMgr.Inst.UnpauseStreams(true);
				}
				
				// Entering the appear loop and then leaving it at dismissal cancel out, so the
				// pair is skipped when both are set; when only one is set, it is applied.
				if ((appearEntersLoop != null) != disappearExitsLoop)
				{
					if (appearEntersLoop != null)
					{
						SceneMgr.Inst.PauseStreams(true);
						SceneMgr.Inst.CreateAndActivateSubstream(appearEntersLoop, loopStartDistance, loopLoopOffset, 99999,
							numSimultaneousLoops, spline);
					}

					if (disappearExitsLoop)
					{
						SceneMgr.Inst.UnpauseStreams(true);
					}
				}
				if (disappearEntersLoop != null)
				{
					SceneMgr.Inst.PauseStreams(true);
					SceneMgr.Inst.CreateAndActivateSubstream(disappearEntersLoop, loopStartDistance, loopLoopOffset, 99999,
						numSimultaneousLoops, spline);
				}
			}
			else if (appearCondition == GameEventType.Nothing)
			{
				// With a combo requirement, the message waits until the counter is satisfied.
				if (comboCounter != null)
				{
					UpdateMgr.Inst.StartSequence(null, DoComboWaitToAppear(comboCounter));
					SatisfyAndDropComboRequirement();
				}
				else
				{
					ShowNow();
				}
			}
			else
			{
				// Field values are copied now so that the delayed ShowNow uses the settings from
				// collision time; count lives in the closure, one per collision.
				int count = 0;
				int countRequired = appearCountRequired;
				bool appearExitsLoop_ = appearExitsLoop;
				TrackerData appearEntersLoop_ = appearEntersLoop;

				string textID_ = textID;
				IconType icon_ = icon;
				GameEventType disappearCondition_ = disappearCondition;
				string disappearData_ = disappearData;
				int disappearCountRequired_ = disappearCountRequired;
				bool disappearExitsLoop_ = disappearExitsLoop;
				TrackerData disappearEntersLoop_ = disappearEntersLoop;
				float disappearTimeout_ = disappearTimeout;
				ControlUI.ButtonName pulseButton_ = pulseButton;
				ControlUI.ButtonName pulseButton2_ = pulseButton2;
				float slomo_ = slomo;
				bool pauseClock_ = pauseClock;
				GameEventCallback callback = null;
				// callback is declared before it is assigned so the delegate can unlisten itself
				// once count reaches countRequired, e.g. on the third event when 3 are required.
				callback = delegate(UnityEngine.Object sender, GameEventType type, string data)
				{
					count++;
					if (count >= countRequired)
					{
						ShowNow(textID_, icon_, disappearCondition_, disappearData_, disappearCountRequired_, disappearExitsLoop_, disappearEntersLoop_, disappearTimeout_, pulseButton_, pulseButton2_, appearExitsLoop_, appearEntersLoop_, slomo_, pauseClock_, saveKey);
						GameEventMgr.Inst.Unlisten(type, callback);
					}
				};
				
				GameEventMgr.Inst.ListenForEvent(appearCondition, callback, appearData);
			}
		}
	}
	
	private void ShowNow()
	{
		ShowNow(textID, icon, disappearCondition, disappearData, disappearCountRequired, disappearExitsLoop, disappearEntersLoop, disappearTimeout, pulseButton, pulseButton2, appearExitsLoop, appearEntersLoop, slomo, pauseClock, GetSaveKey());
	}
		
	private void ShowNow(string textID, IconType icon, GameEventType disappearCondition, string disappearData, int disappearCountRequired, bool disappearExitsLoop, TrackerData disappearEntersLoop, float disappearTimeout, ControlUI.ButtonName pulseButton, ControlUI.ButtonName pulseButton2, bool appearExitsLoop, TrackerData appearEntersLoop, float slomo, bool pauseClock, string saveKey)
	{
		TutorialUI.Inst.ShowTutorial(textID, icon);
		// Kept so that dismissal clears the message only if it is still the one shown.
		string message = TutorialUI.Inst.CurrentMessage;
		ControlUI.Inst.PulseButton(pulseButton, SelectionUI.Index.Tutorial);
		ControlUI.Inst.PulseButton(pulseButton2, SelectionUI.Index.Tutorial2);
		if (pauseClock)
		{
			HudUI.Inst.PauseGameTimeCount(true);
		}
		
		if (appearExitsLoop)
		{
			SceneMgr.Inst.UnpauseStreams(true);
		}
		
		if (appearEntersLoop != null)
		{
			SceneMgr.Inst.PauseStreams(true);
			SceneMgr.Inst.CreateAndActivateSubstream(appearEntersLoop, loopStartDistance, loopLoopOffset, 99999,
				numSimultaneousLoops, spline);
		}
		
		if (slomo != 1)
		{
			UpdateMgr.Inst.Slomo(slomo, 20.0f);
		}
		int count = 0;
		int countRequired = disappearCountRequired;
		bool exitsLoop = disappearExitsLoop;
		TrackerData entersLoop = disappearEntersLoop;
		GameEventCallback callback = null;
		callback = delegate(UnityEngine.Object sender, GameEventType type, string data)
		{
			count++;
			if (count >= countRequired)
			{
				if (message == TutorialUI.Inst.CurrentMessage)
				{
					TutorialUI.Inst.DismissMessage();
				}
				ControlUI.Inst.UnpulseButton(pulseButton, SelectionUI.Index.Tutorial);
				ControlUI.Inst.UnpulseButton(pulseButton2, SelectionUI.Index.Tutorial2);
				Save(saveKey);

				if (pauseClock)
				{
					HudUI.Inst.PauseGameTimeCount(false);
				}
				
				if (exitsLoop)
				{
					SceneMgr.Inst.UnpauseStreams(true);
				}
				
				if (entersLoop != null)
				{
					SceneMgr.Inst.PauseStreams(true);
					SceneMgr.Inst.CreateAndActivateSubstream(entersLoop, loopStartDistance, loopLoopOffset, 99999,
						numSimultaneousLoops, spline);
				}
				
				if (slomo != 1)
				{
					UpdateMgr.Inst.UnSlomo(1.0f, 0.5f);
				}

				GameEventMgr.Inst.Unlisten(type, callback);
				// Cleared so the timeout action sees the tutorial as already dismissed and does
				// nothing.
				callback = null;
			}
		};
		GameEventMgr.Inst.ListenForEvent(disappearCondition, callback, disappearData);

		// The default, Infinity, and any non-positive value mean no timeout.
		if (disappearTimeout > 0 && disappearTimeout < Mathf.Infinity)
		{
			Delegates.Action action = delegate
			{
				if (message == TutorialUI.Inst.CurrentMessage)
				{
					if (callback != null)
					{
						// Setting count one short lets this call finish the dismissal: with 3
						// required, count becomes 2 and the call raises it to 3.
						count = countRequired - 1;
						callback(this, disappearCondition, disappearData);
					}
				}
			};
			
			UpdateMgr.Inst.StartSequence(null, DoAfterDelay(action, disappearTimeout));
		}
		else if (disappearCondition == GameEventType.Nothing)
		{
			// With no disappear event and no timeout, nothing will dismiss the message, so it is
			// recorded as seen straight away.
			Save(saveKey);
		}
	}

	private IEnumerator DoAfterDelay(Delegates.Action callback, float time)
	{
		while (time > 0)
		{
			// Unscaled time is used so slow motion does not stretch the timeout.
			time -= UpdateMgr.Inst.unscaledDeltaTime;
			yield return null;
		}
		callback();
	}
	
	private IEnumerator DoComboWaitToAppear(ComboCounter comboCounter)
	{
		while (!comboCounter.IsSatisfied())
		{
			yield return null;
		}
		ShowNow();
	}
	
	private string GetSaveKey()
	{
		// Unsaved tutorials have no key, so both the saved check and Save skip them.
		if (!saved)
		{
			return null;
		}
		// The key combines the text and both conditions, so two markers with the same settings
		// share one saved flag.
		return "TutorialEvent_" + textID + appearCondition.ToString() + appearData + disappearCondition.ToString() + disappearData;
	}
	
	private void Save(string saveKey)
	{
		if (saveKey != null)
		{
			GamePrefs.Set<bool>(saveKey, true);
		}
	}
}
