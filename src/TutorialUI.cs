/*
 * Shows tutorial instruction messages and combo popups on one sprite-batch animation. Initialize
 * must run first: it finds the batch and its animation, starts the DoSequence coroutine and hooks
 * OnUpdate. Callers only set or clear mMessage through ShowTutorial, ShowMessage and
 * DismissMessage. The coroutine polls that field each frame, plays the instruction in, repeats an
 * arrow hint while it waits, and plays it back out when the message changes or gameplay stops.
 * IncrementCombos and DrawSmallNotification place a short text on the combo layer near a world
 * point, and OnUpdate hides it once that layer's track ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialUI : MonoBehaviour
{
	/// <summary>
	/// Track indices into mAnim. Track 3, used as a literal in DoSequence, plays the arrow hint.
	/// </summary>
	const int kTrackAppear      = 0;
	const int kTrackInstruction = 1;
	const int kTrackCombo       = 2;

	/// <summary>
	/// Set in Awake. OnDestroy clears it only while it still points at this instance, so a newer
	/// instance keeps its reference.
	/// </summary>
	public static TutorialUI Inst;

	private SpriteBatch	mBatch;
	private Anim		mAnim;
	private IconType	mIcon;

	private bool		mMessageShowing;
	public float		secsBeforeArrow = 10.0f;

	private string      mMessage        = string.Empty;
	private int			mComboCount     = 0;

	private Vector2		mLayerInit;

	private Text		mTextForTutorials;

	//---------------------------------------------------------------------------------------------

	public int ZComboCount
	{
		get { return mComboCount; }
		set
		{
			mComboCount = value;
		}
	}

	//---------------------------------------------------------------------------------------------

	void Awake()
	{
		Inst = this;
	}

	//---------------------------------------------------------------------------------------------

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	/// <summary>
	/// Show/hide the tutorial ui
	/// </summary>
	/// <param name="show">true for Show and false for Hide</param>
	public void Show(bool show)
	{
		mAnim.currentTrackIndex = kTrackAppear;
		// Hiding starts from the end of the appear track and plays it backwards.
		mAnim.time = show ? 0 : mAnim.length;
		mAnim.speed = show ? 1.0f : -1.0f;
	}

	//---------------------------------------------------------------------------------------------

	public void Initialize()
	{
		mBatch = this.GetComponentInChildren<SpriteBatch>();
		mAnim = mBatch.GetAnim();

		mTextForTutorials = Text.Inst.GetChildText("TextForTutorials");

		// Parks the combo layer at the end of its track, so nothing plays until
		// DrawSmallNotification resets timeOverride to 0.
		ComboLayer.timeOverride  = ComboLayer.tracks[kTrackCombo].length;
		ComboLayer.trackOverride = kTrackCombo;
		mLayerInit = new Vector2(ComboLayer.transform.position.x,ComboLayer.transform.position.y);

		UpdateMgr.Inst.StartSequence(null, DoSequence(), SequenceType.RealTime);

		// Show(true) followed by speed 0 holds the appear track at time 0 until DoSequence sets
		// speed 1 once gameplay starts.
		Show(true);
		mAnim.speed = 0;

		UpdateMgr.Inst.postCollisionUpdate += OnUpdate;
	}

	//----------------------------------------------------------------------------------------------

	IEnumerator DoSequence()
	{
		TextField tf = mBatch.GetTextField("txt_instructions");
		tf.maxLines = 3;
		tf.EnableRendering(false);

		while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay) yield return null;
		mAnim.speed = 1;
		while (true)
		{
			while (mMessage.Length == 0) yield return null;
			while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay) yield return null;

			mMessageShowing = true;

			tf.EnableRendering(true);
			tf.DrawLocalizedText(mMessage);

			// The icon is hidden only for ReallyNothing; IconType.Nothing still shows it.
			mAnim["icon_cordy"].EnableRendering((mIcon != IconType.ReallyNothing));
			mAnim.PlayTrack(kTrackInstruction, 1, LoopType.Clamp);

			while (!mAnim.AtEnd) yield return null;

			// Counts unscaled seconds after the instruction has fully appeared.
			float time = 0;
			int arrowCount = 0;
			while (true)
			{
				yield return null;
				time += UpdateMgr.Inst.unscaledDeltaTime;
				if (mAnim.AtEnd)
				{
					// With secsBeforeArrow 10, the arrow plays on each track end from 10 s onward.
					// After the fourth play arrowCount is 4, so the next end resets the timer and
					// hides the arrow, and it returns in bursts of four after each 10 s wait.
					if (arrowCount > 3)
					{
						time = 0;
						arrowCount = 0;
						mAnim["arrow"].EnableRendering(false);
					}
					// Leaves the wait once the field's text no longer equals mMessage, for example
					// after DismissMessage or a new ShowMessage, or when gameplay ends.
					if (tf.text != mMessage || GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay) break;
					if (time >= secsBeforeArrow)
					{
						mAnim["arrow"].EnableRendering(true);
						mAnim.PlayTrack(3, 1, LoopType.Clamp);
						arrowCount++;
					}
				}
			}
			mAnim.PlayTrack(kTrackInstruction, -1, LoopType.Clamp);
			while (!mAnim.AtStart) yield return null;

			tf.EnableRendering(false);
			mMessageShowing = false;
		}
	}

	void OnUpdate()
	{
		if (ComboLayer.KeyTextField.IsRendering && ComboLayer.AtEnd)
		{
			ComboLayer.KeyTextField.EnableRendering(false);
		}
	}

	public void IncrementCombos(Vector3 worldPosition)
	{
		mComboCount++;
		DrawSmallNotification(string.Format(Text.Inst["COMBO"],mComboCount), worldPosition);
		Jukebox.Inst.PlaySFX("Combo");
	}

	public void DrawSmallNotification(string message, Vector3 worldPosition)
	{
		// The screen point is turned into a 0..1 fraction. A world point at screen centre (0.5,
		// 0.5) lands at x = 0.5·canvasWidth − init.x − 80 and y = −0.3·canvasHeight − init.y,
		// relative to the layer's starting position.
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPosition);
		//Offset based on screen size
		screenPos.x /= Screen.width;
		screenPos.y /= Screen.height;

		ComboLayer.KeyTextField.Root.localPosition = new Vector3(screenPos.x * mBatch.canvasWidth - mLayerInit.x - 80
																,(screenPos.y + 0.2f - 1) * mBatch.canvasHeight - mLayerInit.y);
		ComboLayer.KeyTextField.DrawLocalizedText(message);
		ComboLayer.KeyTextField.EnableRendering(true);
		ComboLayer.timeOverride = 0;
		ComboLayer.OverridePlay();
	}

	public bool MessageShowing
	{
		get { return mMessageShowing; }
	}

	public string CurrentMessage
	{
		get { return mMessage; }
	}

	/// <summary>
	/// Key lookup order: with the device check and the slide open, the device-suffixed key, then
	/// the plain key. Otherwise the "Slider" or "Accel" key for the matching control scheme, then
	/// the plain key.
	/// </summary>
	public bool ShowTutorial(string textID, IconType icon = IconType.Nothing)
	{
		if (textID == "roll")
		{
			ControlUI.Inst.MakeUpYourMind();
		}

		string key = string.Empty;

		if (DeviceInfo.IsPlaystationPhone && DeviceInfo.IsSlideOpen)
		{
			//Try to find a string with the device appended
			mTextForTutorials.SetIfContains(textID + "Xperia", ref key);

			if (key == string.Empty)
			{
				//Otherwise, try the old fashioned way
				mTextForTutorials.SetIfContains(textID, ref key);
			}
		}
		else if (icon == IconType.DPad || icon == IconType.XButton)
			icon = IconType.Nothing;

		if (key == string.Empty)
		{
			if (Options.Inst.controlScheme == ControlScheme.TouchSlide)
			{
				mTextForTutorials.SetIfContains(textID + "Slider", ref key);
			}

			if (key == string.Empty)
			{
				if (Options.Inst.controlScheme == ControlScheme.Accelerometer)
				{
					mTextForTutorials.SetIfContains(textID + "Accel", ref key);
				}
				if (key == string.Empty)
				{
					mTextForTutorials.SetIfContains(textID, ref key);
				}
			}
		}

		// Returns false when no candidate key exists, and leaves the current message unchanged.
		if (key == string.Empty) return false;

		return ShowMessage(mTextForTutorials[key],icon);
	}

	public bool ShowMessage(string message, IconType icon = IconType.Nothing)
	{
		Jukebox.Inst.PlaySFX("ComboMiss");
		// Only stores the message. DoSequence displays it on a later frame once gameplay is
		// active.
		mMessage = message;
		mIcon = icon;
		return true;
	}

	public bool DismissMessage()
	{
		Jukebox.Inst.PlaySFX("ComboMiss");
		if (mMessage.Length > 0)
		{
			mMessage = string.Empty;
			return true;
		}
		return false;
	}

	public AnimLayer ComboLayer
	{
		get { return mAnim["txt_combo"]; }
	}
}
