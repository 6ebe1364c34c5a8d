/*
 * Runs the world-select menu as a coroutine. Show starts DoMenu, which clones the menu prefab,
 * wires up touch, key and selection navigation, and then loops once per frame until the player
 * closes the menu, enters a box's level select or returns to the title. Boxes sit on a horizontal
 * strip indexed by position. UpdateScroll moves a fractional scroll position from drags, momentum
 * and snapping, places and tints the boxes in reach, and binds the three box buttons to the boxes
 * left of, at and right of the centre. The touch callbacks and the public request methods only set
 * flags, which the DoMenu loop reads and clears on its next pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class WorldSelectUI : MonoBehaviour
{
	/// <summary>
	/// Track indices passed to PlayTrack and the overlay calls. The appear track plays forwards to
	/// open the menu and backwards to close it.
	/// </summary>
	const int kTrackAppear = 0;
	const int kTrackLoop = 1;
	const int kTrackPulse = 2;
	const int kTrackUnlock = 3;
	const int kTrackTitles = 4;
	const int kTrackPress = 5;
	const int kTrackRelease = 6;
	const int kTrackVanish = 7;

	/// <summary>
	/// Box numbers above kDummyStart, and negative ones, open no level select; DoMenu gives
	/// kAchievementBox and kPromoBox their own actions. The four world numbers below feed only the
	/// view counters.
	/// </summary>
	const int kDummyStart = 9000;
	const int kAchievementBox = -9001;
	const int kPromoBox = 9002;
	const int kSpaceBox = 1;
	const int kWestBox = 2;
	const int kOceanBox = 3;
	const int kBonusBox = 4;

	public Anim worldSelectPrefab;

	const bool IsLite = false;

	/// <summary>
	/// Requests set through Hide, EnterBox, GoLeft, GoRight and DisableBack. DoMenu clears every
	/// one except mExternalDisableBack when it starts, and clears the enter, left and right
	/// requests as it handles them.
	/// </summary>
	bool mExternalCancel;
	bool mExternalEnter;
	bool mSkipOutro;
	bool mExternalLeft;
	bool mExternalRight;
	bool mExternalDisableBack;
	
	public static WorldSelectUI Inst;
	
	/// <summary>
	/// True from the start of DoMenu until just before its prefab copy is destroyed.
	/// </summary>
	bool mIsActive;
	/// <summary>
	/// Shared by DoMenu, UpdateScroll and the touch callbacks. disableInertia makes the target snap
	/// straight to an integer. disableScrolling holds back drag deltas while a touch that began on
	/// a box may still be a tap. disableScrollingForUnlock pins the strip while an unlock plays.
	/// </summary>
	bool disableInertia;
	bool disableScrolling;
	bool disableScrollingForUnlock;
	float accumDisabledScrolling;
	
	/// <summary>
	/// Scratch copy of the boxes, re-sorted on each UpdateScroll call; kept between calls and
	/// reallocated only when the box count changes.
	/// </summary>
	UIBoxInfo[] boxesTemp;
	
	/// <summary>
	/// A clickable slot. clicked is set by touch or selection input and cleared by DoMenu after it
	/// acts. For the three box slots, layer and box are rebound on every UpdateScroll call to the
	/// box on the left, in the centre or on the right, and extraLayers holds that slot's lock
	/// layer.
	/// </summary>
	class UIButtonInfo
	{
		public AnimLayer layer;
		public bool clicked;
		public UIBoxInfo box;
		public AnimLayer[] extraLayers;
		
		public UIButtonInfo(AnimLayer btn)
		{
			layer = btn;
		}
	}

	/// <summary>
	/// Per-box state built once in DoMenu. xPosition is the box's index after sorting by box
	/// number, in the same units as scrollX. locked and unlockable change only when the unlock
	/// overlay started in UpdateScroll finishes.
	/// </summary>
	class UIBoxInfo
	{
		public AnimLayer layer;
		public int boxNum;
		public float xPosition;
		public bool inSpotlight;
		public bool locked;
		public bool unlockable;
		public int starsRequired;
		public WorldStats boxStats;
		public AnimLayer.OverlayInfo unlockingOverlay;
		public UIBoxInfo(AnimLayer box, int num)
		{
			layer = box;
			boxNum = num;
			// DoMenu overwrites this from the box's stats right after construction.
			locked = true;
		}
	}

	/// <summary>
	/// Times each box became the centred box since the menu opened or since the last box-selected
	/// event.
	/// </summary>
	private int achievementBoxViewCount = 0;
	private int spaceBoxViewCount = 0;
	private int westBoxViewCount = 0;
	private int oceanBoxViewCount = 0;
	private int bonusBoxViewCount = 0;
	private int promoBoxViewCount = 0;

	/// <summary>
	/// The overrides are matched against box stats numbers. The first picks the starting box, and
	/// the second picks a box to scroll to once the opening animation has finished.
	/// </summary>
	public CoroutineHandle Show (int boxNumOverride = -1, int boxNumDestOverride = -1)
	{
		return UpdateMgr.Inst.StartSequence(null, DoMenu(boxNumOverride, boxNumDestOverride), SequenceType.RealTime, true);
	}
	
	/// <summary>
	/// Only sets a flag, which the DoMenu loop acts on next pass. skipOutro is OR-ed, so a later
	/// Hide without it cannot undo an earlier one. When set while a level select is open, DoMenu
	/// stops waiting for it and exits without the iris-out.
	/// </summary>
	public void Hide(bool skipOutro = false)
	{
		mExternalCancel = true;
		mSkipOutro = mSkipOutro || skipOutro;
	}
	
	/// <summary>
	/// DoMenu then enters the centred box without yielding between loop passes, but only after any
	/// forced scroll (disableInertia) has settled.
	/// </summary>
	public void EnterBox()
	{
		mExternalEnter = true;
	}
	
	/// <summary>
	/// Back then acts as the title button instead of closing the menu. The menu also stays off the
	/// default layer until achievements or a box are entered. Nothing in this class clears the
	/// flag.
	/// </summary>
	public void DisableBack()
	{
		mExternalDisableBack = true;
	}
	
	/// <summary>
	/// Handled like a page-left press on the next loop pass, then cleared.
	/// </summary>
	public void GoLeft()
	{
		mExternalLeft = true;
	}
	
	/// <summary>
	/// Mirror of GoLeft for the box to the right.
	/// </summary>
	public void GoRight()
	{
		mExternalRight = true;
	}
	
	public bool IsActive ()
	{
		return mIsActive;
	}
	
	/// <summary>
	/// OnDestroy clears Inst only while it still points here, so a newer instance stays registered.
	/// </summary>
	void Awake ()
	{
		Inst = this;
	}
	
	void OnDestroy ()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	IEnumerator DoFakePress (AnimLayer button, int pressTrack, int releaseTrack)
	{
		AnimLayer.OverlayInfo overlay = button.OverlayPlay(pressTrack);
		while (!overlay.done)
		{
			yield return null;
		}
		button.OverlayRewindReverse(releaseTrack);
	}
	
	/// <summary>
	/// Clones the layer's object as a sibling whose name is the original's plus the suffix; a layer
	/// named lock with suffix L gives lockL. A null layer gives null.
	/// </summary>
	private AnimLayer DuplicateLayer(AnimLayer layer, string append)
	{
		if (layer == null)
		{
			return null;
		}
		
		Transform layerCopy = SceneHelper.Duplicate(layer.gameObject).transform;
		layerCopy.name = layer.gameObject.name + append;
		layerCopy.parent = layer.transform.parent;
		return layerCopy.GetComponent<AnimLayer>();
	}

	/// <summary>
	/// Wraps the layers in a new container under parent with an identity local transform. The name
	/// is each layer name plus an underscore, then group, so a single layer lockL gives
	/// lockL_group. UpdateScroll later moves this container, found as the parent of extraLayers[0],
	/// under the box its slot is bound to.
	/// </summary>
	private Transform GroupLayers(AnimLayer[] layers, Transform parent)
	{
		string groupName = string.Empty;
		
		foreach (AnimLayer l in layers)
		{
			groupName += l.name + "_";
		}

		groupName += "group";

		Transform group = new GameObject(groupName).transform;
		group.parent = parent;
		group.localPosition = Vector3.zero;
		group.localRotation = Quaternion.identity;
		group.localScale = Vector3.one;

		// move layers into group
		foreach (AnimLayer l in layers)
		{
			l.transform.parent = group;
		}

		return group;
	}

	/// <summary>
	/// Picking the button through the selection system sets the same clicked flag as a touch
	/// release, so DoMenu handles both inputs alike.
	/// </summary>
	SelectableButtonInfo CreateSelectableInfoFromUIInfo(UIButtonInfo btn)
	{
		return new SelectableButtonInfo
		{
			layer = btn.layer,
			pressOverlayTrack = kTrackPress,
			releaseOverlayTrack = kTrackRelease,
			onClicked = () => { btn.clicked = true; }
		};
	}

	/// <summary>
	/// The total-stars label shows only outside the aspect band 1.3667 to 1.75. So 4:3 (1.33) and
	/// 16:9 (1.78) show it, while 16:10 (1.6) hides it. It is re-checked every animated frame.
	/// </summary>
	void UpdateTotalTextVisible(Anim anim)
	{
		float aspect = (float)Screen.width / (float)Screen.height;
		anim["txt_total"].EnableRendering(aspect < 1.3667f || aspect > 1.75f);
	}

	IEnumerator DoMenu (int initialBoxNumOverride, int initialTargetBoxNumOverride)
	{
		// A fresh copy of the prefab, destroyed when this coroutine ends.
		Anim anim = SceneHelper.Duplicate(worldSelectPrefab);

		mIsActive = true;

		Iris irisIn = Instantiate(GameFlowMgr.Inst.irisPrefab) as Iris;
		irisIn.type = IrisType.TransitionIn;
		
		const bool lite = IsLite;
		FlareMgr.Inst.Enable(false);

		if (!lite)
		{
			UpdateTotalTextVisible(anim);
		}
		
		// Requests from an earlier showing are dropped here, so only requests made after this
		// point count.
		mExternalCancel = false;
		mExternalEnter = false;
		mSkipOutro = false;
		mExternalLeft = false;
		mExternalRight = false;
		disableInertia = false;
		disableScrolling = false;
		disableScrollingForUnlock = false;
		accumDisabledScrolling = 0;
		
		if (!mExternalEnter)
		{
			yield return null;
		}
		
		// The box slots start with no layer; UpdateScroll binds them to boxes every frame.
		UIButtonInfo btn_continue = new UIButtonInfo(anim["btn_continue"]);
		UIButtonInfo btn_title = new UIButtonInfo(anim["btn_title"]);
		UIButtonInfo btn_achievements = new UIButtonInfo(anim["btn_achievements"]);
		UIButtonInfo btn_buy = new UIButtonInfo(anim["btn_buy"]);
		UIButtonInfo btn_boxLeft = new UIButtonInfo(null);
		UIButtonInfo btn_boxMiddle = new UIButtonInfo(null);
		UIButtonInfo btn_boxRight = new UIButtonInfo(null);
		UIButtonInfo[] buttons = new UIButtonInfo [] { btn_continue, btn_title, btn_achievements, btn_buy };
		UIButtonInfo[] boxButtons = new UIButtonInfo [] { btn_boxLeft, btn_boxMiddle, btn_boxRight };
		
		SelectableButtonInfo select_btn_continue = CreateSelectableInfoFromUIInfo(btn_continue);
		SelectableButtonInfo select_btn_title = CreateSelectableInfoFromUIInfo(btn_title);
		SelectableButtonInfo select_btn_achievements = CreateSelectableInfoFromUIInfo(btn_achievements);
		SelectableButtonInfo select_btn_buy = CreateSelectableInfoFromUIInfo(btn_buy);
		SelectableButtonInfo select_btn_boxMiddle = CreateSelectableInfoFromUIInfo(btn_boxMiddle);
		SelectableButtonInfo[] selectInfos = new SelectableButtonInfo[] { select_btn_continue, select_btn_title, select_btn_achievements, select_btn_buy, select_btn_boxMiddle };

		// Selection graph: title and continue lead up to the centred box, and achievements and buy
		// lead down to it. The centred box leads down to title on the title scene and to continue
		// elsewhere. The left and right handlers below rewire its links.
		select_btn_title.right = select_btn_continue;
		select_btn_title.up = select_btn_boxMiddle;

		select_btn_continue.left = select_btn_title;
		select_btn_continue.up = select_btn_boxMiddle;

		select_btn_boxMiddle.down = LevelLoader.Inst.currentLevel == "Title" ? select_btn_title : select_btn_continue;
		select_btn_boxMiddle.up = select_btn_achievements;

		select_btn_achievements.right = select_btn_buy;
		select_btn_achievements.right2 = select_btn_boxMiddle;
		select_btn_achievements.down = select_btn_boxMiddle;

		select_btn_buy.left = select_btn_achievements;
		select_btn_buy.down = select_btn_boxMiddle;

		// Focus starts on the centred box. The loop keeps select_btn_boxMiddle's layer in step
		// with btn_boxMiddle as the strip scrolls.
		SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_boxMiddle);

		// duplicate lock button and add to box
		btn_boxMiddle.extraLayers = new AnimLayer[] { anim["lock"] };
		// The left and right slots get copies of the lock layer, so up to three locked boxes can
		// each show a lock.
		btn_boxLeft.extraLayers = new AnimLayer[] { DuplicateLayer(btn_boxMiddle.extraLayers[0], "L") };
		btn_boxRight.extraLayers = new AnimLayer[] { DuplicateLayer(btn_boxMiddle.extraLayers[0], "R") };

		// refresh text now that the dupe is created
		anim.Batch.Reinitialize(false);
		
		// The star total drives both the counter text and which star-threshold boxes become
		// unlockable below.
		int currentTotalStars = LevelStats.Inst.GetCurrentTotalStars();
		anim["num_stars"].KeyTextField.DrawLocalizedText(currentTotalStars.ToString(), false);
		
		// hide box title text
		anim["txt_dreamBoxTitle"].KeyTextField.EnableRendering(false);

		// setup scrolling
		int savedBoxNum = GamePrefs.Get("worldselect_curboxnum", -1);
		// With neither an override nor the saved box number (-1 when none is stored) matching, the
		// strip starts on the second position.
		float scrollX = 1;
		bool scrollXTargetSet = false;
		float scrollXTargetSetValue = 1;

		// A box is locked only when it has stats whose unlock animation has not yet been shown. A
		// box without stats starts unlocked and cannot be chosen as the start or target box below.
		BoxData[] boxData = LevelDatabase.Inst.boxData;
		UIBoxInfo[] boxes = new UIBoxInfo[boxData.Length];
		for (int i = 0; i < boxData.Length; i++)
		{
			boxes[i] = new UIBoxInfo(anim[boxData[i].flashLayerName], boxData[i].number);

			WorldStats boxStats = LevelStats.Inst.FindStatsForBox(boxData[i].number);
			boxes[i].boxStats = boxStats;
			boxes[i].locked = boxStats != null && !boxStats.unlockAnimationShown;
			boxes[i].starsRequired = boxData[i].starsRequired;

			// For a negative threshold, the box counts as reached once its first level's stats say
			// reached. With no levels, or no stats for that level, it counts as reached. A
			// threshold of 30 with 42 stars makes a locked box unlockable.
			bool progressionHasReachedBox = true;
			if (boxData[i].starsRequired < 0)
			{
				LevelData[] boxLevelData = LevelDatabase.Inst.GetLevelsInBox(boxData[i].number);
				if (boxLevelData.Length > 0)
				{
					LevelData firstLevelData = boxLevelData[0];
					SingleLevelStats firstLevelStats = LevelStats.Inst.FindStatsForLevel(firstLevelData.levelName);
					if (firstLevelData != null && firstLevelStats != null)
					{
						progressionHasReachedBox = firstLevelStats.reached;
					}
				}
			}

			// A star threshold unlocks a box once the total reaches it. A negative threshold means
			// the box unlocks once its first level has been reached.
			boxes[i].unlockable = boxes[i].locked && (boxData[i].starsRequired >= 0 ? boxData[i].starsRequired <= currentTotalStars : progressionHasReachedBox);
		}
		// Sorting by box number fixes each box's position, since the box at sorted index i gets
		// xPosition i. A scrollX of 2.0 centres the third box by number.
		System.Array.Sort(boxes, (a, b) => a.boxNum.CompareTo(b.boxNum));
		
		// The start override wins over the saved box whatever their order, because the saved box
		// moves scrollX only while no override has matched. The destination override is held until
		// after the opening animation.
		bool matchedinitialBoxNumOverride = false;
		for (int i = 0; i < boxes.Length; i++)
		{
			float xpos = i;
			boxes[i].xPosition = xpos;
			if (boxes[i].boxStats != null)
			{
				if (boxes[i].boxStats.boxNum == initialBoxNumOverride)
				{
					matchedinitialBoxNumOverride = true;
					scrollX = xpos;
				}
				if (boxes[i].boxStats.boxNum == savedBoxNum && !matchedinitialBoxNumOverride)
				{
					scrollX = xpos;
				}
				if (boxes[i].boxStats.boxNum == initialTargetBoxNumOverride)
				{
					scrollXTargetSet = true;
					scrollXTargetSetValue = xpos;
				}
			}
		}
		
		// The target starts at the position, so the strip is still until input or an override
		// moves it.
		float scrollXTarget = scrollX;
		
		// build the layer hierarchy
		// first: move all layers into appropriate containers that can be moved
		foreach (AnimLayer layer in anim.Layers)
		{
			// Each dreambox layer gets its own scroller container with an identity local
			// transform. The layer stays hidden until UpdateScroll shows it.
			if (layer.name.StartsWith("dreambox"))
			{
				Transform scroller = new GameObject(layer.name + "_scroller").transform;
				scroller.parent = layer.transform.parent;
				scroller.localPosition = Vector3.zero;
				scroller.localRotation = Quaternion.identity;
				scroller.localScale = Vector3.one;
				layer.transform.parent = scroller;
				layer.EnableRendering(false); // turn it off, then set it to true on first update
			}
		}
		
		// The three lock groups need a parent before UpdateScroll places them, so all three start
		// under the first dreambox layer.
		foreach (AnimLayer layer in anim.Layers)
		{
			if (layer.name.StartsWith("dreambox"))
			{
				GroupLayers(btn_boxMiddle.extraLayers, layer.transform);
				GroupLayers(btn_boxLeft.extraLayers, layer.transform);
				GroupLayers(btn_boxRight.extraLayers, layer.transform);
				break; // now theyre all enabled / disabled
			}
		}

		if (lite)
		{
			if (anim["txt_total"])
			{
				anim["txt_total"].EnableRendering(false);
			}
			if (anim["num_stars"])
			{
				anim["num_stars"].EnableRendering(false);
			}
			if (anim["icon_star"])
			{
				anim["icon_star"].EnableRendering(false);
			}
		}
		else
		{
			btn_buy.layer.EnableRendering(false);
		}
		btn_buy.layer.KeyTextField.SetMaxLines(2);

		// Holds the touches that began away from the normal buttons. UpdateScroll averages their
		// movement into scrolling, and several waits below last until the list is empty.
		List<TouchRef> activeTouches = new List<TouchRef>();
		AnimLayer.OverlayInfo pressOverlay = null;
		
		// A touch goes to the normal button with the highest Clickedness. A touch that hits none
		// scrolls the strip, and if it also starts on a box slot it may become a tap on that box.
		// The handler returns false on every path.
		ChainOfCommand.Callback touchCb = delegate (TouchRef touchRef)
		{
			Vector2 touchPos = touchRef.NormalizedPosition;

			UIButtonInfo pressedButton = null;
			float rollHi = 0;
			foreach (UIButtonInfo b in buttons)
			{
				// no input when animating out
				if (b.clicked)
				{
					return false;
				}

				if (b.layer == null)
				{
					continue;
				}
				
				// Only a Clickedness above zero counts, so a touch clear of every button leaves
				// pressedButton null.
				float r = b.layer.KeySprite.Clickedness(touchPos);
				if (r > rollHi)
				{
					pressedButton = b;
					rollHi = r;
				}
			}
			
			if (pressedButton != null && pressedButton.layer != null)
			{
				pressOverlay = pressedButton.layer.OverlayPlay(kTrackPress, true);
				// prevTouched records whether the finger is still over the button. While it is,
				// Clicked gets margins of 0.4 and 0.5; once it has left, both are zero. Moving off
				// removes the press overlay and plays the release, and moving back on replays the
				// press.
				bool prevTouched = true;
				Jukebox.Inst.PlaySFX("ButtonPress1");
				touchRef.onMove += (TouchRef touchRef2) =>
				{
					if (pressedButton.layer == null)
					{
						prevTouched = false;
						return;
					}
					
					Vector2 touchPos2 = touchRef2.NormalizedPosition;
					float roll = prevTouched ? 1 : 0;
					bool touched = pressedButton.layer.KeySprite.Clicked(touchPos2, 0.4f * roll, 0.5f * roll);
					if (touched && !prevTouched)
					{
						pressOverlay = pressedButton.layer.OverlayPlay(kTrackPress, true);
					}
					if (!touched && prevTouched)
					{
						pressedButton.layer.RemoveOverlay(pressOverlay);
						pressOverlay = null;
						pressedButton.layer.OverlayRewindReverse(kTrackRelease);
						Jukebox.Inst.PlaySFX("ButtonPress2");
					}
					prevTouched = touched;
				};
				// A release is a click only when the finger is still over the button; the click is
				// acted on in DoMenu's loop.
				touchRef.onRelease += (TouchRef touchRef2) =>
				{
					pressedButton.layer.RemoveOverlay(pressOverlay);
					pressOverlay = null;
					if (prevTouched)
					{
						pressedButton.layer.OverlayRewindReverse(kTrackRelease);
						pressedButton.clicked = true;
					}
				};
			}
			// no normal buttons pressed, yest touched is for scrolling
			else
			{
				// Every non-button touch scrolls, including one that starts on a box.
				activeTouches.Add(touchRef);
				touchRef.onRelease += (TouchRef touchRef2) => { activeTouches.Remove(touchRef); };
				
				foreach (UIButtonInfo button in boxButtons)
				{
					if (button.layer == null || disableScrollingForUnlock)
					{
						continue;
					}
					
					// Box taps are ignored while an unlock pins the strip. A touch starting on a
					// box holds back scrolling until it moves more than 0.03 (squared distance
					// 0.0009). If released before that, it is a tap that pulses the box, or its
					// lock layers when locked, and clicks that slot.
					if (button.layer.KeySprite.Clicked(touchPos))
					{
						UIButtonInfo pressedBox = button;
						disableScrolling = true;
						touchRef.onMove += (TouchRef touchRef2) =>
						{
							Vector2 touchPos2 = touchRef2.NormalizedPosition;
							if ((touchPos2 - touchPos).sqrMagnitude > 0.0009f)
							{
								disableScrolling = false;
							}
						};
						
						touchRef.onRelease += (TouchRef touchRef2) =>
						{
							if (disableScrolling)
							{
								if (pressedBox.layer != null && button.box != null)
								{
									if (!button.box.locked)
									{
										pressedBox.layer.OverlayPlay(kTrackPulse);
									}
									else if (pressedBox.extraLayers != null)
									{
										foreach (AnimLayer l in pressedBox.extraLayers)
										{
											l.OverlayPlay(kTrackPulse);
										}
									}
								}
								pressedBox.clicked = true;
							}
						};
					}
				}
			}
			
			return false;
		};
		// Unsubscribed once the loop exits, before the outro plays.
		TouchMgr.Inst.onTouchBegin.Subscribe(touchCb, 20045);

		// The strip keeps updating while the opening plays. After it ends, every dreambox layer is
		// pinned to the appear track at its final time while the whole anim switches to the loop
		// track. UpdateScroll releases the pin on the centred unlocked box.
		anim.PlayTrack(kTrackAppear, 1, LoopType.Clamp);
		if (!mExternalEnter)
		{
			while (!anim.AtEnd)
			{
				yield return null;
				UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
				if (!lite)
				{
					UpdateTotalTextVisible(anim);
				}
			}
			
			foreach (AnimLayer layer in anim.Layers)
			{
				if (layer.name.StartsWith("dreambox"))
				{
					layer.trackOverride = kTrackAppear;
					layer.timeOverride = anim.time;
				}
			}
			anim.PlayTrack(kTrackLoop, 1, LoopType.Loop);
		}

		// expect to be zero
		int prevVignetteRefCount = VignetteFX.RefCount;
		// VignetteFX is reference-counted. The count found here is released now and retaken the
		// same number of times on exit, so the menu runs without a vignette and leaves the count
		// as it found it.
		for (int i = 0; i < prevVignetteRefCount; ++i)
		{
			VignetteFX.Enable(false);
		}
		
		// With inertia off, the strip snaps to the destination override instead of drifting toward
		// it.
		if (scrollXTargetSet)
		{
			scrollXTarget = scrollXTargetSetValue;
			disableInertia = true;
		}
		
		Camera cam = Camera.main;
		// The camera's far clip and clear flags are saved here and restored after the loop; far
		// clip sits one unit beyond the near plane meanwhile.
		float oldFarDist = cam.farClipPlane;
		cam.farClipPlane = cam.nearClipPlane + 1;
		CameraClearFlags oldClearFlags = cam.clearFlags;
		
		// On the phone model matched here, the background and spotlight layers are hidden and the
		// camera keeps clearing; on other devices clearing is turned off.
		if (DeviceInfo.PhoneModel.ToLower().Contains("htc sensation"))
		{
			anim["background"].EnableRendering(false);
			anim["spotlightInner"].EnableRendering(false);
			anim["spotlightOuter"].EnableRendering(false);
		}
		else
		{
			cam.clearFlags = CameraClearFlags.Nothing;
		}
		
		// When DisableBack was called, the move to the default layer waits until achievements or a
		// box are entered. On exit the menu returns to the Menu layer.
		if (!mExternalDisableBack)
		{
			anim.gameObject.SetLayerRecursively((int)Layer.Default);
		}
		
		bool cancelClicked = false;
		bool pendingVignetteHide = false;
		int boxNum = -1;
		
		achievementBoxViewCount = spaceBoxViewCount = westBoxViewCount = oceanBoxViewCount = bonusBoxViewCount = promoBoxViewCount = 0;
		
		// Each pass yields one frame, except while an EnterBox request waits with no forced
		// scroll, so that request is handled without delay. Input becomes clicked flags first, and
		// the flags are then handled in order: cancel, continue, title, achievements, left, right,
		// centred box, buy.
		while (true)
		{
			if (!mExternalEnter || disableInertia)
			{
				yield return null;
			}
			
			UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
			
			if (!lite)
			{
				UpdateTotalTextVisible(anim);
			}
			
			// The centred slot's layer changes as the strip scrolls, so the selection entry is
			// re-pointed to it. collisionSprite is null when no box is bound.
			if (select_btn_boxMiddle.layer != btn_boxMiddle.layer)
			{
				select_btn_boxMiddle.layer = btn_boxMiddle.layer;
				select_btn_boxMiddle.collisionSprite = btn_boxMiddle.layer != null ? btn_boxMiddle.layer.KeySprite : null;
			}

			// The title and description are redrawn only when the rounded position reaches a new
			// box, and each such change counts one view. A text of _ is drawn as a single space.
			int newBoxNum = CalculateBoxNum(scrollX);
			if (newBoxNum != boxNum)
			{
				boxNum = newBoxNum;

				string titleId = string.Format("box{0}Title", boxNum);
				string title = Text.Inst[titleId];
				anim["txt_dreamBoxTitle"].KeyTextField.maxWidth = 600;
				anim["txt_dreamBoxTitle"].KeyTextField.EnableRendering(true);
				anim["txt_dreamBoxTitle"].KeyTextField.DrawLocalizedText(title == "_" ? " " : title);
				anim["txt_dreamBoxTitle"].OverlayRewind(kTrackTitles);
				
				string descId = string.Format("box{0}Description", boxNum);
				string desc = Text.Inst[descId];
				anim["txt_description"].KeyTextField.maxWidth = 900;
				anim["txt_description"].KeyTextField.DrawLocalizedText(desc == "_" ? " " : desc);
				anim["txt_description"].OverlayRewind(kTrackTitles);

				FlurryBoxViewCount(boxNum);

				Jukebox.Inst.PlaySFX("ComboMiss");
			}

			// Back closes the menu unless DisableBack was called. In that case it clicks the title
			// button, confirmation dialog included.
			if (mExternalCancel)
			{
				cancelClicked = true;
			}
			else if (ButtonMgr.Inst.cancelButton.IsJustPressed)
			{
				if (!mExternalDisableBack)
				{
					cancelClicked = true;
				}
				else
				{
					btn_title.clicked = true;
				}
			}

			// With no keyboard focus shown, confirm enters the box; with focus, the focused button
			// is clicked by the selection.
			if (SelectionUI.Inst[SelectionUI.Index.Menu].state == SelectionUI.State.Inactive && ButtonMgr.Inst.confirmButton.IsJustPressed)
			{
				btn_boxMiddle.clicked = true;
			}

			// Left comes from the arrow key while the centred box has focus, from page-left at any
			// time, or from GoLeft. It also rewires the centred box's up, up2 and down links
			// toward the buttons on that side.
			if ((select_btn_boxMiddle.selected && ButtonMgr.Inst.leftButton.IsJustPressed) || ButtonMgr.Inst.pageLeftButton.IsJustPressed || mExternalLeft)
			{
				btn_boxLeft.clicked = true;
				select_btn_boxMiddle.down = select_btn_title;
				select_btn_boxMiddle.up = select_btn_achievements;
				select_btn_boxMiddle.up2 = select_btn_buy;
				mExternalLeft = false;
			}

			if ((select_btn_boxMiddle.selected && ButtonMgr.Inst.rightButton.IsJustPressed) || ButtonMgr.Inst.pageRightButton.IsJustPressed || mExternalRight)
			{
				btn_boxRight.clicked = true;
				select_btn_boxMiddle.down = select_btn_continue;
				select_btn_boxMiddle.up = select_btn_buy;
				select_btn_boxMiddle.up2 = select_btn_achievements;
				mExternalRight = false;
			}
			
			// Cancel is checked before any clicked button, so it wins when both arrive on the same
			// pass.
			if (cancelClicked)
			{
				break;
			}

			// On the title scene, continue enters the centred box. Elsewhere it ends the pause and
			// closes the menu through the normal outro.
			if (btn_continue.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");
				if (LevelLoader.Inst.currentLevel == "Title")
				{
					btn_boxMiddle.clicked = true;
					btn_continue.clicked = false;
				}
				else
				{
					MainMenuUI.Inst.CancelPause(true);
					break;
				}
			}
			
			// On the title scene this reloads the title at once; elsewhere a yes/no dialog
			// decides, with selection off while it is up. After a no, focus returns to the title
			// button once the dialog's sequence has finished.
			if (btn_title.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");

				SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();

				bool confirmed = false;
				bool canceled = false;

				CoroutineHandle alert = null;

				if (LevelLoader.Inst.currentLevel != "Title")
				{
					Delegates.Action<bool> ccb = delegate(bool result) { if (result) confirmed = true; else canceled = true; };
					alert = Dialog.Confirm(Text.Inst["returnToTitleTitle"], Text.Inst["returnToTitleDescription"], Text.Inst["yes"], Text.Inst["no"], ccb, true, BtnColor.Green, BtnColor.Red);
					
					while (!confirmed && !canceled)
					{
						yield return null;
					}
				}
				if (canceled)
				{
					btn_title.clicked = false;
					yield return alert;
					SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_title);
				}
				else
				{
					// Music stops one frame before the pause is cancelled and the title level
					// loads.
					Jukebox.Inst.PlayNoMusic(0);
					yield return null;
					MainMenuUI.Inst.CancelPause(false);
					MainMenuUI.Inst.CurrentStatus = MainMenuUI.Status.Idle;
					GameFlowMgr.Inst.GoToLevel("Title", true, true);
					break;
				}
			}
			
			// Plays appear backwards and waits until it is at the start and every scroll touch has
			// lifted. Achievements then show under one vignette reference. Waiting for the effects
			// to fade happens only when no other holder remains. The menu then reopens and focus
			// returns to achievements.
			if (btn_achievements.clicked)
			{
				if (mExternalDisableBack)
				{
					anim.gameObject.SetLayerRecursively((int)Layer.Default);
				}
				
				SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
				
				anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp);
				Jukebox.Inst.PlaySFX("ButtonPress3");
				while (!anim.AtStart || (activeTouches.Count > 0))
				{
					yield return null;
					UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
					if (!lite)
					{
						UpdateTotalTextVisible(anim);
					}
				}

				VignetteFX.Enable(true);
				yield return MainMenuUI.Inst.ShowAchievements();
				VignetteFX.Enable(false);
				if (VignetteFX.RefCount == 0)
				{
					while (VignetteFX.IsShowingEffects)
					{
						yield return null;
					}
				}
				
				anim.PlayTrack(kTrackAppear, 1, LoopType.Clamp);
				SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_achievements);
				
				btn_achievements.clicked = false;
			}
			
			// A step targets the integer one box over and snaps there with inertia off, and the
			// clamp in UpdateScroll stops it at the ends. From scrollX 2.3, a left step targets 1.
			if (btn_boxLeft.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");
				scrollXTarget = MathUtil.Round(scrollX - 1);
				disableInertia = true;
				btn_boxLeft.clicked = false;
			}
			
			if (btn_boxRight.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");
				scrollXTarget = MathUtil.Round(scrollX + 1);
				disableInertia = true;
				btn_boxRight.clicked = false;
			}
			
			// An EnterBox request is acted on only after any forced scroll has settled.
			if (btn_boxMiddle.clicked || (mExternalEnter && !disableInertia))
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");

				// No level select for these numbers: the achievement box sets the achievements
				// click, which is handled on the next pass, and the promo box opens the games
				// link. Both log the box-selected event. CalculateBoxNum's 9999 also lands here.
				if (boxNum > kDummyStart || boxNum < 0)
				{
					if (boxNum == kAchievementBox)
					{
						btn_achievements.clicked = true;
					}
				
					if (boxNum == kPromoBox)
					{
						Link.GoToGames();
					}

					
					FlurryLogEventBoxSelected(achievementBoxViewCount, spaceBoxViewCount, westBoxViewCount, oceanBoxViewCount, bonusBoxViewCount, promoBoxViewCount, Text.Inst[string.Format("box{0}Title", boxNum)]);
					mExternalEnter = false;
				}
				else if (btn_boxMiddle.layer != null)
				{
					if (mExternalDisableBack)
					{
						anim.gameObject.SetLayerRecursively((int)Layer.Default);
					}
					
					SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
					
					// zoom to box and unlock
					if (mExternalEnter)
					{
						// For EnterBox the menu jumps to the start of appear without a pulse.
						// After one frame, a missing, still-locked or dummy box cancels the entry
						// and returns focus to the strip.
						anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp);
						anim.time = 0;
						
						// let 1 frame pass so everything is set up
						yield return null;
						mExternalEnter = false;
						
						if (btn_boxMiddle.box == null || btn_boxMiddle.box.locked || btn_boxMiddle.box.boxNum > kDummyStart)
						{
							btn_boxMiddle.clicked = false;
							SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_boxMiddle);
							continue;
						}
					}
					else
					{
						// A locked box cannot be entered by tap or confirm; only a finished unlock
						// clears locked.
						if (btn_boxMiddle.box != null && btn_boxMiddle.box.locked)
						{
							btn_boxMiddle.clicked = false;
							SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_boxMiddle);
							continue;
						}
					
						// show visual feedback for box being selected
						AnimLayer.OverlayInfo pulseOverlay = btn_boxMiddle.layer.OverlayPlay(kTrackPulse);
						foreach (AnimLayer subLayer in btn_boxMiddle.extraLayers)
						{
							if (subLayer == null)
							{
								continue;
							}
							
							subLayer.RemoveOverlays();
							subLayer.OverlayPlay(kTrackPulse);
						}
			
						// The wait lasts until appear is back at its start, the pulse has finished
						// and every scroll touch has lifted.
						anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp);
						while (!anim.AtStart || !pulseOverlay.done || activeTouches.Count > 0)
						{
							yield return null;
							UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
							if (!lite)
							{
								UpdateTotalTextVisible(anim);
							}
						}
					}

					// A vignette reference is taken for the level select; the screenshot is
					// redrawn when another holder already exists.
					VignetteFX.Enable(true);
					if (VignetteFX.RefCount > 1)
					{
				  		VignetteFX.RedrawScreenshot (); 
					}

					FlurryLogEventBoxSelected(achievementBoxViewCount, spaceBoxViewCount, westBoxViewCount, oceanBoxViewCount, bonusBoxViewCount, promoBoxViewCount, Text.Inst[string.Format("box{0}Title", boxNum)]);


					// Waits for the level select to finish. It stops early only after Hide(true)
					// with no EnterBox pending. That case breaks out below with
					// pendingVignetteHide set, which skips the iris-out.
					CoroutineHandle levelSelectSequence = LevelSelectUI.Inst.Show(boxNum);
					while (!levelSelectSequence.IsDone && (!mExternalCancel || !mSkipOutro || mExternalEnter))
					{
						yield return null;
					}
					
					VignetteFX.Enable(false);
					
					// Normal return: once the vignette effects fade (not waited for while EnterBox
					// is pending), scrolling is re-enabled. The opening replays unless EnterBox is
					// pending, and focus returns to the centred box.
					if (!mExternalCancel || !mSkipOutro)
					{
						if (VignetteFX.RefCount == 0)
						{
							if (!mExternalEnter)
							{
								while (VignetteFX.IsShowingEffects)
								{
									yield return null;
								}
							}
						}
						else
					    {
					  	    VignetteFX.RedrawScreenshot (); 
						}
						
						disableScrolling = false;
						disableScrollingForUnlock = false;
						
						if (!mExternalEnter)
						{
							anim.PlayTrack(kTrackAppear, 1, LoopType.Clamp);
							while (!anim.AtEnd)
							{
								yield return null;
								UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
								if (!lite)
								{
									UpdateTotalTextVisible(anim);
								}
							}
						}
						
						anim.PlayTrack(kTrackLoop, 1, LoopType.Loop);
						
						SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_btn_boxMiddle);
					}
					else
					{
						pendingVignetteHide = true;
						break;
					}

					
				}
				
				btn_boxMiddle.clicked = false;
			}
			
			// Opens the store link and stays in the menu.
			if (btn_buy.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");
				Link.GoToMarket();
				
				btn_buy.clicked = false;
			}
		}

		// Every break leads here: input handlers and selection are torn down and the camera
		// restored before the outro.
		TouchMgr.Inst.onTouchBegin.Unsubscribe(touchCb);
		SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();

		cam.farClipPlane = oldFarDist;
		cam.clearFlags = oldClearFlags;

		anim.gameObject.SetLayerRecursively((int)Layer.Menu);
		
		// The iris-out and the reverse appear track run together, and the coroutine waits for
		// both.
		if (!pendingVignetteHide)
		{
			Iris irisOut = Instantiate(GameFlowMgr.Inst.irisPrefab) as Iris;
			irisOut.type = IrisType.TransitionOut;
			irisOut.waitAfterFrames = 4;
			
			anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp);
			while (!anim.AtStart || !irisOut.done)
			{
				yield return null;
				UpdateScroll(ref scrollX, ref scrollXTarget, boxes, boxButtons, anim, activeTouches);
				if (!lite)
				{
					UpdateTotalTextVisible(anim);
				}
			}
		}
		
		mIsActive = false;
		
		// The next Show starts on this box number when no start override matches.
		GamePrefs.Set("worldselect_curboxnum", boxNum);
		
		Destroy(anim.gameObject);
		FlareMgr.Inst.Enable(true);

		while (VignetteFX.RefCount > 0) VignetteFX.Enable(false);
		// After all references are dropped above, the count found at the start is restored, and
		// the screenshot is redrawn when that count is not zero.
		for (int i = 0; i < prevVignetteRefCount; ++i)
		{
			VignetteFX.Enable(true);
		}
		if (VignetteFX.RefCount != 0)
		{
			VignetteFX.RedrawScreenshot();
		}
	}
	
	/// <summary>
	/// Rounds scrollX to an index into the database's box list and returns that entry's number, or
	/// 9999 when the index is out of range. With four boxes, scrollX 3.4 gives index 3.
	/// </summary>
	private int CalculateBoxNum(float scrollX)
	{
		int boxIndex = (int)MathUtil.Round(scrollX);
		return (boxIndex >= 0 && boxIndex < LevelDatabase.Inst.boxData.Length) ? LevelDatabase.Inst.boxData[boxIndex].number : 9999;
	}
	
	/// <summary>
	/// Advances the strip by one frame. The target is updated from drags, momentum or snapping,
	/// then clamped, and scrollX eases toward it. The three box slots are then unbound, the nearest
	/// boxes found, each box within 1.5 of the centre placed and tinted, and the slots rebound. Box
	/// unlocks also start and finish here, saving stats.
	/// </summary>
	void UpdateScroll (ref float scrollX, ref float scrollXTarget, UIBoxInfo[] boxes, UIButtonInfo[] boxButtons, Anim anim, List<TouchRef> touches)
	{
		int numBoxes = boxes.Length;
		
		// While an unlock plays, the target is pinned to the nearest integer and drags are
		// ignored.
		if (disableScrollingForUnlock)
		{
			scrollXTarget = MathUtil.Round(scrollX);
		}
		else if (touches.Count > 0)
		{
			float scrollDelta = 0;
			foreach (TouchRef t in touches)
			{
				// make it a touch vel
				// normaeized scren width == 2, so normlaize vector == 1
				scrollDelta -= t.NormalizedDelta.x / 0.5f;
			}
			// Each touch's x move is doubled and negated, then averaged over the touches. A move
			// of -0.25 in one frame adds 0.5 to the target.
			scrollDelta /= touches.Count;
			
			// While a possible box tap holds scrolling back, the drag accumulates and is added all
			// at once when scrolling resumes. Any touch movement ends forced snapping.
			if (!disableScrolling && !disableScrollingForUnlock)
			{
				scrollXTarget += scrollDelta + accumDisabledScrolling;
				accumDisabledScrolling = 0;
			}
			else
			{
				accumDisabledScrolling += scrollDelta;
			}
			
			disableInertia = false;
		}
		else
		{
			// With no touch, dist is how far the target leads scrollX. A slow strip near an
			// integer, or forced snapping, rounds the target; forced snapping ends once the lead
			// falls below 0.05. Otherwise the lead is added again for momentum, then drawn toward
			// the nearest integer.
			float dist = MathUtil.Dist(scrollXTarget, scrollXTarget + (scrollXTarget - scrollX));
			
			if (disableInertia || (dist < 0.5f && MathUtil.Dist(scrollXTarget, MathUtil.Round(scrollXTarget)) < 0.1f))
			{
				scrollXTarget = MathUtil.Round(scrollXTarget);
				if (dist < 0.05f)
				{
					disableInertia = false;
				}
			}
			else
			{
				scrollXTarget = Ease.Towards(scrollXTarget, scrollXTarget + (scrollXTarget - scrollX), 0.9998f);
				scrollXTarget = Ease.Towards(scrollXTarget, MathUtil.Round(scrollXTarget), 0.9f);
			}
			
			accumDisabledScrolling = 0;
		}
		
		// With four boxes the target stays within -0.49 to 3.49, so it always rounds to a valid
		// index from 0 to 3.
		if (scrollXTarget < -0.49f)
		{
			scrollXTarget = -0.49f;
		}
		
		if (scrollXTarget > numBoxes - 0.51f)
		{
			scrollXTarget = numBoxes - 0.51f;
		}
		
		scrollX = Ease.Towards(scrollX, scrollXTarget, 0.9999f);
		
		foreach (UIButtonInfo bb in boxButtons)
		{
			bb.layer = null;
		}
		
		if (boxesTemp == null || boxesTemp.Length != boxes.Length)
		{
			boxesTemp = new UIBoxInfo[boxes.Length];
		}
		
		//// simple hack where we hide out of view boxes or move them to off screen ////
		
		float scrollX_ = scrollX;
		Array.Copy(boxes, boxesTemp, boxes.Length);
		// Sorted farthest first, so the loops below walk the boxes from the edges inward.
		Array.Sort(boxesTemp, (a, b) => MathUtil.Dist(b.xPosition, scrollX_).CompareTo(MathUtil.Dist(a.xPosition, scrollX_)));
		
		// pick out the 3 closest boxes to center for the 3 available button slots
		float closestValue = Mathf.Infinity;
		float prevValue = Mathf.Infinity;
		float nextValue = Mathf.Infinity;
		
		// first find the absolute closest, then make sure prev and next are different from it
		UIBoxInfo closest = null;
		foreach (UIBoxInfo b in boxesTemp)
		{
			float dist = MathUtil.Dist(b.xPosition, scrollX);

			if (dist < closestValue)
			{
				closestValue = dist;
				closest = b;
			}
		}
		
		// prev must lie left of the centre and next right of it, and neither may be the closest.
		// At the strip's ends one stays null and its slot stays unbound.
		UIBoxInfo prev = null;
		foreach (UIBoxInfo b in boxesTemp)
		{
			float dist = MathUtil.Dist(b.xPosition, scrollX);
			if (dist < prevValue && b.xPosition < scrollX && b != closest)
			{
				prevValue = dist;
				prev = b;
			}
		}
		
		UIBoxInfo next = null;
		foreach (UIBoxInfo b in boxesTemp)
		{
			float dist = MathUtil.Dist(b.xPosition, scrollX);
			if (dist < nextValue && b.xPosition > scrollX && b != closest && b != prev)
			{
				nextValue = dist;
				next = b;
			}
		}
		
		// now hide all but the 3 boxes closest to the center
		foreach (UIButtonInfo button in boxButtons)
		{
			// Every lock layer is hidden here; only those of locked boxes bound to a slot are
			// shown again below.
			if (button.extraLayers != null)
			{
				foreach (AnimLayer l in button.extraLayers)
				{
					if (l == null)
					{
						continue;
					}
					
					l.EnableRendering(false);
				}
			}
		}
		
		float scaleX = anim.transform.GetChild(0).localScale.x;
		
		foreach (UIBoxInfo b in boxesTemp)
		{
			if (b.layer == null)
			{
				continue;
			}
			
			float dist = MathUtil.Dist(b.xPosition, scrollX);
			if (dist > 1.5f)
			{
				b.layer.EnableRendering(false);
			}
			else
			{
				// Neighbouring boxes sit half the canvas width apart, divided by the first child's
				// x scale. With a 1024-wide canvas at scale 1, a box 0.5 right of centre lands 256
				// units right. Half the symbol's width is then subtracted, and the difference from
				// the sprite root's x becomes the parent's offset.
				float offsetX = (b.xPosition - scrollX) * anim.Batch.canvasWidth * 0.5f / scaleX;
				float width = anim.Batch.GetAtlas().symbols[b.layer.KeySprite.symbol].size.x;
				float center = offsetX - width * 0.5f;
				
				float offset = center - b.layer.KeySprite.Root.localPosition.x;

				Transform parent = b.layer.Root.parent;
				parent.localPosition = new Vector3(offset, 0, 0);
				
				b.layer.EnableRendering(true);
				
				// Slot 0 is prev, 1 the closest and 2 next; -1 marks a box that is drawn but not
				// bound.
				int boxButtonIndex = -1;
				if (b == prev)
				{
					boxButtonIndex = 0;
				}
				if (b == closest)
				{
					boxButtonIndex = 1;
				}
				if (b == next)
				{
					boxButtonIndex = 2;
				}
				
				// The centred unlocked box is unpinned and follows the live anim. Any other box,
				// or a locked centred one, is pinned to the end of appear, but only while the anim
				// time is within 0.1 of its start or end.
				if (boxButtonIndex == 1 && !b.locked && b.layer.trackOverride.HasValue)
				{
					b.layer.trackOverride.HasValue = false;
					b.layer.timeOverride.HasValue = false;
				}
				else if (boxButtonIndex != 1 || b.locked)
				{
					if (!b.layer.trackOverride.HasValue)
					{
						if (anim.time < 0.1f ||
						    anim.time > anim.length - 0.1f)
						{
							b.layer.trackOverride = kTrackAppear;
							b.layer.timeOverride = b.layer.CurrentTrackLength;
						}
					}
				}
				
				// Becoming centred pulses the box and its lock layers once, unless EnterBox is
				// pending; inSpotlight blocks further pulses while the box stays centred.
				if (boxButtonIndex == 1 && !b.inSpotlight)
				{
					if (!mExternalEnter)
					{

						b.layer.OverlayPlay(kTrackPulse);
						foreach (AnimLayer subLayer in boxButtons[boxButtonIndex].extraLayers)
						{
							if (subLayer == null)
							{
								continue;
							}

							subLayer.RemoveOverlays();
							subLayer.OverlayPlay(kTrackPulse);
						}
					}
                    b.inSpotlight = true;
				}
                else if (boxButtonIndex != 1)
                {
                    b.inSpotlight = false;
                }

                // Brightness falls with distance, and the centred box is lifted. Distance 0 gives
                // 1 and distance 1 gives 0.37; a spotlit box at 0.2 gives 0.874, then 0.9055. The
                // lock layers get the same tint below.
                float v = 1 - dist * 0.63f;
				if (b.inSpotlight)
				{
					v = v * 0.75f + 0.25f;
				}
				Color tint = new Color(v, v, v);
				
				foreach (Sprite s in b.layer.Sprites)
				{
					s.modColor = tint;
				}

				foreach (TextField t in b.layer.Texts)
				{
					t.modColor = tint;
				}

				if (boxButtonIndex >= 0 && boxButtonIndex < boxButtons.Length)
				{
					boxButtons[boxButtonIndex].box = b;
					boxButtons[boxButtonIndex].layer = b.layer;
					// A locked box's lock group moves under the box's own parent at zero offset,
					// so the lock follows the box along the strip.
					if (boxButtons[boxButtonIndex].extraLayers != null && b.locked)
					{
						boxButtons[boxButtonIndex].extraLayers[0].transform.parent.parent = b.layer.transform.parent;
						boxButtons[boxButtonIndex].extraLayers[0].transform.parent.localPosition = Vector3.zero;

						// An unlock starts on the first frame an unlockable box is centred. It
						// plays the unlock overlay on box and lock, marks the animation shown and
						// saves stats, and pins scrolling. Since the flag is saved at once, the
						// box opens unlocked next time even if the menu closes mid-animation.
						if (b.unlockable && b.inSpotlight)
						{
							if (b.unlockingOverlay == null)
							{
								b.unlockingOverlay = b.layer.OverlayPlay(kTrackUnlock, true);
								
								foreach (AnimLayer subLayer in boxButtons[boxButtonIndex].extraLayers)
								{
									if (subLayer == null)
									{
										continue;
									}

									subLayer.OverlayPlay(kTrackUnlock, true);
								}
								
								if (b.boxStats != null)
								{
									b.boxStats.unlockAnimationShown = true;
									LevelStats.Inst.Save();
								}
								
								disableScrollingForUnlock = true;
							}
							else if (b.unlockingOverlay.done)
							{
								disableScrollingForUnlock = false;
								b.unlockingOverlay = null;
								b.locked = false;
								b.unlockable = false;
							}
						}

						// Locked boxes show their lock layers, which copy the box's pinned track,
						// time and tint. During EnterBox they stay hidden once an unlock has
						// started.
						if (mExternalEnter ? b.locked && b.unlockingOverlay == null : b.locked)
						{
							foreach (AnimLayer subLayer in boxButtons[boxButtonIndex].extraLayers)
							{
								if (subLayer == null)
								{
									continue;
								}

								subLayer.EnableRendering(true);
								subLayer.trackOverride = b.layer.trackOverride;
								subLayer.timeOverride = b.layer.timeOverride;
								if (subLayer.Sprites != null)
								{
									foreach (Sprite s in subLayer.Sprites)
									{
										s.modColor = tint;
									}
								}
								if (subLayer.Texts != null)
								{
									foreach (TextField text in subLayer.Texts)
									{
										text.modColor = tint;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Only these six box numbers are counted.
	/// </summary>
	void FlurryBoxViewCount(int boxNum)
	{
		if (boxNum == kSpaceBox)
		{
			spaceBoxViewCount++;
		}
		else if (boxNum == kWestBox)
		{
			westBoxViewCount++;
		}
		else if (boxNum == kOceanBox)
		{
			oceanBoxViewCount++;
		}
		else if (boxNum == kBonusBox)
		{
			bonusBoxViewCount++;
		}
		else if (boxNum == kAchievementBox)
		{
			achievementBoxViewCount++;
		}
		else if (boxNum == kPromoBox)
		{
			promoBoxViewCount++;
		}
	}

	/// <summary>
	/// Runs only when an analytics instance exists. It ends two timed events and sends a
	/// box-selected event, then a level-select event with the viewed boxes, control, difficulty and
	/// both day counts removed. The view counters are reset only in that case.
	/// </summary>
	void FlurryLogEventBoxSelected(int viewAchievement, int viewSpace, int viewWest, int viewOcean, int viewBonus, int viewPromo, string boxSelected)
	{
		if (Flurry.Inst != null)
		{
			Flurry.Inst.endTimedEvent("GameStart_ControlSelected");
			Flurry.Inst.endTimedEvent("Funnel_BoxMenu");

			Dictionary<string, string> flurryParams = new Dictionary<string, string>();

			string firstPlaykey = "FirstPlayedDate";
			string lastPlayKey = "LastPlayedDate";

			// Today's OLE Automation day number is subtracted from these stored values: a value 10
			// below today gives 10. A missing value of 0 yields today's full day number.
			int firstPlayDate = GamePrefs.Get(firstPlaykey, 0);
			int lastPlayDate = GamePrefs.Get(lastPlayKey, 0);

			int today = (int)DateTime.Today.ToOADate();
			// The counts are joined in the order achievement, space, west, ocean, bonus, promo, as
			// in 0,2,1,0,0,0.
			string boxViewed = viewAchievement + "," + viewSpace + "," + viewWest + "," + viewOcean + "," + viewBonus + "," + viewPromo;
			flurryParams.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
			flurryParams.Add(FlurryHelper.keys.keyPaid, "True");
			flurryParams.Add(FlurryHelper.keys.keyDaysSince1stPlay, "" + (today - firstPlayDate));
			flurryParams.Add(FlurryHelper.keys.keyDaysSinceLastPlay, "" + (today - lastPlayDate));
			flurryParams.Add(FlurryHelper.keys.keyDifficulty, Options.Inst.difficulty.ToString());
			flurryParams.Add(FlurryHelper.keys.keyControlSelected, Options.Inst.controlScheme.ToString());
			flurryParams.Add(FlurryHelper.keys.keyBoxViewed, boxViewed);
			flurryParams.Add(FlurryHelper.keys.keyBoxSelected, boxSelected);
			Flurry.Inst.logEvent("GameStart_BoxSelected", flurryParams, true);
			
			flurryParams.Remove(FlurryHelper.keys.keyBoxViewed);
			flurryParams.Remove(FlurryHelper.keys.keyControlSelected);
			flurryParams.Remove(FlurryHelper.keys.keyDifficulty);
			flurryParams.Remove(FlurryHelper.keys.keyDaysSinceLastPlay);
			flurryParams.Remove(FlurryHelper.keys.keyDaysSince1stPlay);
			Flurry.Inst.logEvent("Funnel_LevelSelect", flurryParams, true);

			achievementBoxViewCount = spaceBoxViewCount = westBoxViewCount = oceanBoxViewCount = bonusBoxViewCount = promoBoxViewCount = 0;
		}
	}
}
