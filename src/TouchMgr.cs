/*
 * Each frame, Update keeps one TouchRef per finger id, with its position scaled by the screen size
 * into the 0 to 1 range. A new TouchRef goes to onTouchBegin, and later frames update its delta
 * and position. They call onMove on movement, or onRelease when the finger ends, is canceled or
 * vanishes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns screen touches into TouchRefs and offers each new one to onTouchBegin.
/// </summary>
public class TouchMgr : MonoBehaviour
{
	public static TouchMgr Inst;

	public ChainOfCommand onTouchBegin = new ChainOfCommand();

	private Dictionary<int, TouchRef> mTouches = new Dictionary<int, TouchRef>();

	void Awake()
	{
		Inst = this;
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	void Update()
	{
		List<int> seen = new List<int>();
		foreach (Touch touch in Input.touches)
		{
			seen.Add(touch.fingerId);
			// On a 480 by 320 screen, pixel (240, 80) gives (0.5, 0.25).
			Vector2 position = new Vector2(touch.position.x / Screen.width, touch.position.y / Screen.height);
			TouchRef touchRef;
			// An unknown finger id counts as new even when its phase is not Began.
			if (touch.phase == TouchPhase.Began || !mTouches.TryGetValue(touch.fingerId, out touchRef))
			{
				touchRef = new TouchRef();
				touchRef.NormalizedPosition = position;
				mTouches[touch.fingerId] = touchRef;
				onTouchBegin.Fire(touchRef);
				continue;
			}

			touchRef.NormalizedDelta = position - touchRef.NormalizedPosition;
			touchRef.NormalizedPosition = position;
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				Release(touch.fingerId);
			}
			else if (touch.phase == TouchPhase.Moved && touchRef.onMove != null)
			{
				touchRef.onMove(touchRef);
			}
		}

		// A finger that vanished without an end is released too.
		foreach (int fingerId in new List<int>(mTouches.Keys))
		{
			// The keys are iterated from a copy because Release removes entries from mTouches.
			if (!seen.Contains(fingerId))
			{
				Release(fingerId);
			}
		}
	}

	private void Release(int fingerId)
	{
		TouchRef touchRef = mTouches[fingerId];
		mTouches.Remove(fingerId);
		if (touchRef.onRelease != null)
		{
			touchRef.onRelease(touchRef);
		}
	}
}
