/*
 * Show starts DoDialog as a real-time sequence with no owner, so it runs on the unscaled clock and
 * no owner sleeping can end it. DoDialog sets up the texts and buttons, takes every touch through
 * a high-priority subscription, and plays the appear track. It then polls the keys and the button
 * clicks once per frame until a choice is made. The callback is called before the closing
 * animation plays, and the dialog object is destroyed only after that animation reaches the start.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Modal pop-up with a title, a message and two or three buttons; reports the choice by callback.
/// The host sets prefab: an Anim with layers txt_title, txt_message and btn_0..btn_2 (each with a
/// KeySprite and KeyTextField; track 0 appear, 1 press, 2 release). Keys: left/right move the
/// focus, confirm picks it, cancel picks the last button.
/// </summary>
public static class Dialog
{
	private const int kTrackAppear = 0;
	private const int kTrackPress = 1;
	private const int kTrackRelease = 2;
	private const int kTouchPriority = 30000;

	public static Anim prefab;

	public static CoroutineHandle Confirm(string title, string message, string yes, string no, Delegates.Action<bool> callback, bool vignette, BtnColor yesColor, BtnColor noColor)
	{
		// Button 0 is yes, so the callback gets true only for it. Cancel picks the last button,
		// which here means no.
		return Show(title, message, new string[] { yes, no }, new BtnColor[] { yesColor, noColor }, vignette, delegate(int choice) { callback(choice == 0); });
	}

	public static CoroutineHandle Choice(string title, string message, string choice0, string choice1, string choice2, Delegates.Action<int> callback, bool vignette, BtnColor color0, BtnColor color1, BtnColor color2)
	{
		return Show(title, message, new string[] { choice0, choice1, choice2 }, new BtnColor[] { color0, color1, color2 }, vignette, callback);
	}

	private static CoroutineHandle Show(string title, string message, string[] labels, BtnColor[] colors, bool vignette, Delegates.Action<int> callback)
	{
		return UpdateMgr.Inst.StartSequence(null, DoDialog(title, message, labels, colors, vignette, callback), SequenceType.RealTime, true);
	}

	private static IEnumerator DoDialog(string title, string message, string[] labels, BtnColor[] colors, bool vignette, Delegates.Action<int> callback)
	{
		if (vignette)
		{
			VignetteFX.Enable(true);
		}
		Anim anim = SceneHelper.Duplicate(prefab);
		anim["txt_title"].KeyTextField.DrawLocalizedText(title, false);
		anim["txt_message"].KeyTextField.DrawLocalizedText(message, false);

		UIButtonInfo[] buttons = new UIButtonInfo[labels.Length];
		// Loops over all three layers so that unused buttons are hidden. Confirm hides btn_2.
		for (int i = 0; i < 3; ++i)
		{
			AnimLayer layer = anim["btn_" + i];
			layer.EnableRendering(i < labels.Length);
			if (i < labels.Length)
			{
				layer.KeyTextField.DrawLocalizedText(labels[i], false);
				// Red and Green map to their colours, and every other BtnColor is blue.
				layer.KeySprite.modColor = colors[i] == BtnColor.Red ? new Color(1, 0, 0) : colors[i] == BtnColor.Green ? new Color(0, 1, 0) : new Color(0, 0, 1);
				buttons[i] = new UIButtonInfo(layer, kTrackPress, kTrackRelease);
			}
		}

		// Modal: the dialog takes every touch from the menus below it.
		ChainOfCommand.Callback buttonsCb = UIButtonInfo.MakeTouchCallback(buttons);
		ChainOfCommand.Callback touchCb = delegate(TouchRef touchRef)
		{
			buttonsCb(touchRef);
			// Always returns true, so lower-priority subscribers get no touches while the dialog
			// is open.
			return true;
		};
		TouchMgr.Inst.onTouchBegin.Subscribe(touchCb, kTouchPriority);
		anim.PlayTrack(kTrackAppear, 1, LoopType.Clamp);

		int focus = 0;
		int choice = -1;
		while (choice < 0)
		{
			// Yields before the first check, so nothing is read in the frame the dialog opens.
			yield return null;
			ButtonMgr keys = ButtonMgr.Inst;
			if (keys.leftButton.IsJustPressed)
			{
				// Focus is clamped to the range 0 to buttons.Length - 1 and does not wrap around.
				focus = Mathf.Max(focus - 1, 0);
			}
			if (keys.rightButton.IsJustPressed)
			{
				focus = Mathf.Min(focus + 1, buttons.Length - 1);
			}
			if (keys.confirmButton.IsJustPressed)
			{
				choice = focus;
			}
			if (keys.cancelButton.IsJustPressed)
			{
				// Later checks override earlier ones: cancel beats confirm, and a clicked button
				// beats both in the same frame.
				choice = buttons.Length - 1;
			}
			for (int i = 0; i < buttons.Length; ++i)
			{
				if (buttons[i].clicked)
				{
					choice = i;
				}
			}
		}
		TouchMgr.Inst.onTouchBegin.Unsubscribe(touchCb);
		Debug.Log("Dialog \"" + title + "\": " + labels[choice]);
		callback(choice);

		// The appear track is played with -1, and the loop below waits for AtStart before the
		// dialog object is destroyed.
		anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp);
		while (!anim.AtStart)
		{
			yield return null;
		}
		Object.Destroy(anim.gameObject);
		if (vignette)
		{
			VignetteFX.Enable(false);
		}
	}
}
