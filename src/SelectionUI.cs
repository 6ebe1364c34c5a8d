using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyboard and pad focus over a set of menu buttons; one selector per Index. The focus shows
/// (KeyboardMode) once a direction key is pressed, or at once where a navigation keyboard is
/// confirmed, until the next touch; confirm presses the focused button and clicks it on release.
/// </summary>
public class SelectionUI : MonoBehaviour
{
	public enum Index
	{
		Menu,
		Tutorial,
		Tutorial2
	}

	public enum State
	{
		Inactive,
		KeyboardMode
	}

	public static Dictionary<Index, SelectionUI> Inst = new Dictionary<Index, SelectionUI>();

	public Index index;
	public State state;

	private SelectableButtonInfo[] mInfos;
	private SelectableButtonInfo mCurrent;
	private bool mKeyboard;
	private AnimLayer mPressedLayer;
	private SelectableButtonInfo mPressed;
	private AnimLayer.OverlayInfo mPressOverlay;

	void Awake()
	{
		Inst[index] = this;
	}

	void OnDestroy()
	{
		SelectionUI current;
		if (Inst.TryGetValue(index, out current) && current == this)
		{
			Inst.Remove(index);
		}
	}

	public void ActivateMenuSelection(SelectableButtonInfo[] infos, SelectableButtonInfo initial = null)
	{
		DeactivateMenuSelection();
		mInfos = infos;
		if (initial == null && System.Array.IndexOf(infos, mCurrent) >= 0)
		{
			initial = mCurrent;
		}
		foreach (SelectableButtonInfo info in infos)
		{
			if (initial == null && IsAvailable(info))
			{
				initial = info;
			}
		}
		mCurrent = initial;
		mKeyboard |= ButtonMgr.Inst.ConfirmedHasNavigationKeyboard;
		Refresh();
	}

	public void DeactivateMenuSelection(SelectableButtonInfo target = null)
	{
		CancelPress();
		if (mInfos != null)
		{
			foreach (SelectableButtonInfo info in mInfos)
			{
				if (info != null)
				{
					info.selected = false;
				}
			}
		}
		if (target != null)
		{
			mCurrent = target;
		}
		mInfos = null;
		state = State.Inactive;
	}

	/// <summary>
	/// The focused button's hit sprite, or its layer's key sprite when it has none.
	/// </summary>
	public Sprite GetCurrentTarget()
	{
		if (mInfos == null || mCurrent == null)
		{
			return null;
		}
		return mCurrent.collisionSprite != null || mCurrent.layer == null ? mCurrent.collisionSprite : mCurrent.layer.KeySprite;
	}

	void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				mKeyboard = false;
			}
		}
		if (mInfos == null || mCurrent == null)
		{
			return;
		}

		bool up = Input.GetKeyDown(KeyCode.UpArrow);
		bool down = Input.GetKeyDown(KeyCode.DownArrow);
		bool left = ButtonMgr.Inst.leftButton.IsJustPressed;
		bool right = ButtonMgr.Inst.rightButton.IsJustPressed;
		if (state == State.Inactive)
		{
			// The first direction only shows the focus where it is.
			mKeyboard |= up || down || left || right;
		}
		else if (up)
		{
			MoveTo(mCurrent.up, mCurrent.up2);
		}
		else if (down)
		{
			MoveTo(mCurrent.down, null);
		}
		else if (left)
		{
			MoveTo(mCurrent.left, mCurrent.left2);
		}
		else if (right)
		{
			MoveTo(mCurrent.right, mCurrent.right2);
		}
		Refresh();

		ButtonMgr.Button confirm = ButtonMgr.Inst.confirmButton;
		if (state == State.KeyboardMode && confirm.IsJustPressed && mCurrent.layer != null)
		{
			mPressed = mCurrent;
			mPressedLayer = mCurrent.layer;
			mPressOverlay = mPressedLayer.OverlayPlay(mCurrent.pressOverlayTrack);
		}
		if (mPressed != null && !confirm.IsPressed)
		{
			SelectableButtonInfo pressed = mPressed;
			AnimLayer layer = mPressedLayer;
			CancelPress();
			layer.OverlayRewindReverse(pressed.releaseOverlayTrack);
			if (pressed.onClicked != null)
			{
				pressed.onClicked();
			}
		}
	}

	/// <summary>
	/// Moves the focus to target, or to fallback when target is missing, hidden or not in the set.
	/// </summary>
	private void MoveTo(SelectableButtonInfo target, SelectableButtonInfo fallback)
	{
		if (!IsAvailable(target))
		{
			target = fallback;
		}
		if (IsAvailable(target))
		{
			mCurrent = target;
		}
	}

	private bool IsAvailable(SelectableButtonInfo info)
	{
		if (info == null || info.layer == null || System.Array.IndexOf(mInfos, info) < 0)
		{
			return false;
		}
		Sprite sprite = info.collisionSprite != null ? info.collisionSprite : info.layer.KeySprite;
		return sprite != null ? sprite.visible && Anim.IsShown(sprite.transform) : Anim.IsShown(info.layer.transform);
	}

	private void CancelPress()
	{
		if (mPressed != null)
		{
			mPressedLayer.RemoveOverlay(mPressOverlay);
			mPressed = null;
			mPressedLayer = null;
			mPressOverlay = null;
		}
	}

	private void Refresh()
	{
		state = mKeyboard ? State.KeyboardMode : State.Inactive;
		foreach (SelectableButtonInfo info in mInfos)
		{
			if (info != null)
			{
				info.selected = state == State.KeyboardMode && info == mCurrent;
			}
		}
	}
}
