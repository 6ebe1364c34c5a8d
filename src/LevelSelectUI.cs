using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// DEPENDENCIES
// CoroutineHandle - to return Coroutines as if they were resources
// GameFlowMgr - to access game status (i.e. am I coming from the menu?)
// Jukebox - to play SFX
// LevelDatabase - to access level data (i.e. name, box number)
// LevelLoader - to access current level name
// LevelStats - to access game statistics
// SelectionUI - to receive touch selections
// UpdateMgr - to invoke this as a Coroutine
public class LevelSelectUI : MonoBehaviour
{
	// Range 0 : Actual box animations
	private const int kTrackAppear  = 0; // Bounce out when popping in
	private const int kTrackLoop    = 1; // Hover when current
	private const int kTrackPulse   = 2; // Permanent glow
	private const int kTrackPress   = 3; // "Pushed in" animation
	private const int kTrackRelease = 4; // Button release
	private const int kTrackVanish  = 5; // Instant hide for level resume confirmation

	private const bool IsLite = false;

	// PREFABS AND OBJECTS
	public Anim levelSelectPrefab; // Set by prefab
	public static LevelSelectUI Inst;

	public CoroutineHandle Show(int boxNum)
	{
		return UpdateMgr.Inst.StartSequence(null, DoMenu(boxNum));
	}

	void Awake()
	{
		Inst = this;
	}
	void OnDestroy()
	{
		if(Inst == this) {Inst = null;}
	}
	
	// Animate to indicate press (HOVER DOESN'T HAVE ONE)
	IEnumerator DoFakePress(AnimLayer button, int pressTrack, int releaseTrack)
	{
		AnimLayer.OverlayInfo overlay = button.OverlayPlay(pressTrack);
		while(!overlay.done)
		{
			yield return null;
		}
		
		// Release
		button.OverlayRewindReverse(releaseTrack);
	}

	IEnumerator DoMenu(int boxNum)
	{
		// Backdrop
		VignetteFX.Enable(true);
		if(VignetteFX.RefCount > 1) {VignetteFX.RedrawScreenshot();} // Second time, the Grid requests screenshot before VignetteFX is even enabled

		// Drop menu
		Anim anim = SceneHelper.Duplicate(levelSelectPrefab);
		yield return null; // AnimLayers look for the autoplay track on the next Update
		
		// Levels
		LevelData[] levelData = LevelDatabase.Inst.GetLevelsInBox(boxNum);
		
		// Back/Continue buttons
		UIButtonInfo btn_back = new UIButtonInfo(anim["btn_back"], kTrackPress, kTrackRelease, .4f, .4f, 0f, 0f);
		UIButtonInfo btn_continue = new UIButtonInfo(anim["btn_continue"], kTrackPress, kTrackRelease, .4f, .4f, 0f, 0f);
		UIButtonInfo btn_buy = new UIButtonInfo(anim["btn_buy"], kTrackPress, kTrackRelease, .1f, .2f, 0f, 0f);
		
		// Level buttons
		List<AnimLayer> levelLayers = new List<AnimLayer>();
		foreach(AnimLayer layer in anim.Layers)
		{
			if(layer.name.StartsWith("level"))
			{
				levelLayers.Add(layer);
			}
		}
		UIButtonInfo[] levels = new UIButtonInfo[levelLayers.Count];
		for(int i = 0; i < levelLayers.Count; ++ i)
		{
			levels[i] = new UIButtonInfo(levelLayers[i], kTrackPress, kTrackRelease, .2f, .2f, 0f, 0f);
			levels[i].collisionSprite = levels[i].layer.FindSprite("levelPanel"); // Indicator for where to touch
		}
		// Ordering relies on the layer names sorting into grid order with a plain string compare.
		// "level10" sorts before "level2", so names must share a padded width for the rows to come
		// out right.
		System.Array.Sort(levels, delegate(UIButtonInfo a, UIButtonInfo b) { return a.layer.name.CompareTo(b.layer.name); }); // Put levels in order from left to right, top to bottom
		UIButtonInfo[] nonLevelButtons = new UIButtonInfo[]{btn_back, btn_continue, btn_buy};
		
		// Build array of all buttons
		UIButtonInfo[] buttons = new UIButtonInfo[levels.Length + nonLevelButtons.Length];
		System.Array.Copy(nonLevelButtons, 0, buttons, 0, nonLevelButtons.Length);
		System.Array.Copy(levels,          0, buttons, nonLevelButtons.Length, levels.Length);
		
		// "Buy" text goes on two lines
		btn_buy.layer.KeyTextField.SetMaxLines(2);
		// Buy starts hidden. Nothing in this method turns it back on, though its selection links
		// and click handling stay wired.
		btn_buy.layer.EnableRendering(false);
		
		// Find current number of stars the player has earned across this box
		int numerStars = 0;
		int denomStars = 0;
		foreach(LevelData data in levelData)
		{
			SingleLevelStats levelStats = LevelStats.Inst.FindStatsForLevel(data.levelName);
			// Stats missing for a level simply add nothing to either star count.
			if(levelStats != null) // Redundant safety measure
			{
				levelStats.CountStars(ref numerStars, ref denomStars, data);
			}
		}
		anim["currentNum"].KeyTextField.DrawLocalizedText(numerStars.ToString(), false);
		anim["_"].KeyTextField.DrawLocalizedText("/", false);
		anim["totalNum"].KeyTextField.DrawLocalizedText(denomStars.ToString(), false);

		// The box we're actually in might not be the default level for the box (currentLevelData != suggestedLevel)
		LevelData currentLevelData = LevelDatabase.Inst[LevelLoader.Inst.currentLevel];
		
		// Suggested - find next incomplete level in the box
		LevelData suggestedLevel = null;
		// There is no break, so the last reached level that is still not completed wins. With
		// levels 2 and 4 both reached and incomplete, level 4 is suggested.
		foreach(LevelData data in levelData)
		{
			SingleLevelStats levelStats = LevelStats.Inst.FindStatsForLevel(data.levelName);
			if(levelStats != null  &&  levelStats.reached) // Redundant safety measure, but also means it's not suggested
			{
				LevelDifficultyStats bestStats = levelStats.GetBestStats();
				if(bestStats != null  &&  !bestStats.completed) {suggestedLevel = data;}
			}
		}
		
		// Find next level in this box with incomplete stars
		if(suggestedLevel == null)
		{
			// Unlike the pass above, this takes the first reached level missing a Z or speed star,
			// and stops there.
			foreach(LevelData data in levelData)
			{
				SingleLevelStats levelStats = LevelStats.Inst.FindStatsForLevel(data.levelName);
				if(levelStats != null  &&  levelStats.reached)
				{
					LevelDifficultyStats bestStats = levelStats.GetBestStats();
					if(bestStats != null  &&  (!bestStats.HasZStar(data) || !bestStats.HasSpeedStar(data))) {suggestedLevel = data; break;}
				}
			}
		}
		
		// Finally, if there are no levels in this box to suggest, but we're here, obviously the same box is suggested
		if(suggestedLevel == null) {suggestedLevel = currentLevelData;}
		
		// May not be suggested level, but is indeed the level being played
		LevelData playLevel = MainMenuUI.Inst.CurrentStatus == MainMenuUI.Status.Paused ? currentLevelData : suggestedLevel;
		// -1 means nothing to preselect and nothing for Continue to press. It stays -1 when
		// neither the played nor the suggested level is in this box's shown slots.
		int playLevelIndex = -1;
		
		// In case of Dream 1, the title is bigger
		anim["txt_dreamBoxTitle"].KeyTextField.maxWidth = 600f;
		anim["txt_dreamBoxTitle"].KeyTextField.DrawLocalizedText(Text.Inst[string.Format("box{0}Title", boxNum)]);
		
		// Populate the buttons
		for(int i = 0; i < levels.Length; ++ i)
		{
			AnimLayer layer = levels[i].layer;
			// The layout may have more level slots than the box has levels. Extra slots are hidden
			// but still get selectables and adjacency below.
			if(i >= levelData.Length)
			{
				// Hide unnecessary levels
				layer.EnableRendering(false);
			}
			else
			{
				// Sprites
				Sprite stars3Sprite  = layer.FindSprite("perfectNightSLeep");
				Sprite stars2Sprite  = layer.FindSprite("greatNightSleep");
				Sprite stars1Sprite  = layer.FindSprite("goodNightSleep");
				Sprite currentSprite = layer.FindSprite("currentLevel");
				Sprite lockedSprite  = layer.FindSprite("locked");
				
				// All animation images are default off
				stars3Sprite.EnableRendering(false);
				stars2Sprite.EnableRendering(false);
				stars1Sprite.EnableRendering(false);
				currentSprite.EnableRendering(false);
				lockedSprite.EnableRendering(false);
				
				LevelData data = levelData[i];
				SingleLevelStats levelStats = LevelStats.Inst.FindStatsForLevel(data.levelName);
				LevelDifficultyStats bestStats = levelStats.GetBestStats();
				bool starCompletion = bestStats.HasCompletionStar();
				bool starZs         = bestStats.HasZStar(data);
				bool starSpeed      = bestStats.HasSpeedStar(data);
				int  numStars = (starCompletion ? 1 : 0) + (starZs ? 1 : 0) + (starSpeed ? 1 : 0);
				
				// The level being played takes the "current" marker even if it is locked or
				// starred. The star icons below still show its stars.
				bool youAreHere = data == playLevel;
				
				// Decide what to show on the level icon
				if(youAreHere)
				{
					currentSprite.EnableRendering(true);
				}
				else if(!levelStats.reached)
				{
					lockedSprite.EnableRendering(true);
					levels[i].allowed = false; // Recognized by touch event
				}
				else if(numStars == 3)
				{
					stars3Sprite.EnableRendering(true);
				}
				else if(numStars == 2)
				{
					stars2Sprite.EnableRendering(true);
				}
				else if(numStars == 1)
				{
					stars1Sprite.EnableRendering(true);
				}
				
				if(youAreHere)
				{
					// This box represents the current level (you're here)
					layer.OverlayLoop(kTrackPulse); // Add the pulse animation
					playLevelIndex = i;
				}
				else if(data == suggestedLevel)
				{
					// This box represents the next suggested level
					layer.OverlayLoop(kTrackLoop); // Add the hover animation
					// Only takes the suggested slot if the played level has not already claimed
					// it. If the played level comes later in the array, it overwrites this.
					if(playLevelIndex == -1) {playLevelIndex = i;} // Default to selecting this level, but default to current level
				}
				
				// Show empty or filled icons according to state
				layer.FindSprite("star_completionFull")  .EnableRendering( starCompletion);
				layer.FindSprite("star_completionEmpty") .EnableRendering(!starCompletion && levelStats.reached);
				layer.FindSprite("star_zFull")           .EnableRendering( starZs);
				layer.FindSprite("star_zEmpty")          .EnableRendering(!starZs && levelStats.reached);
				layer.FindSprite("star_timeFull")        .EnableRendering( starSpeed);
				layer.FindSprite("star_timeEmpty")       .EnableRendering(!starSpeed && levelStats.reached);
				
				// Absolute level number
				layer.FindTextField("txt_levelNum").DrawLocalizedText(data.globalLevelNumber.ToString());
			}
		}
		
		// Selectables
		SelectableButtonInfo select_btn_back = UIButtonInfo.CreateSelectableInfo(btn_back);
		SelectableButtonInfo select_btn_continue = UIButtonInfo.CreateSelectableInfo(btn_continue);
		SelectableButtonInfo select_btn_buy = UIButtonInfo.CreateSelectableInfo(btn_buy);
		SelectableButtonInfo[] select_levels = new SelectableButtonInfo[levels.Length];
		for(int i = 0; i < select_levels.Length; ++ i)
		{
			select_levels[i] = UIButtonInfo.CreateSelectableInfo(levels[i]);
		}
		SelectableButtonInfo select_topLeftLevel     = (select_levels.Length == 0) ? null : select_levels[0];
		// The grid is two rows of five. Index 4 ends the top row and index 5 starts the bottom
		// row. With fewer than six levels, the bottom-left target falls back to the first level.
		SelectableButtonInfo select_topRightLevel    = (select_levels.Length == 0) ? null : select_levels[MathUtil.Min(4, select_levels.Length - 1)];
		SelectableButtonInfo select_bottomLeftLevel  = (select_levels.Length == 0) ? null : (select_levels.Length > 5) ? select_levels[5] : select_levels[0];
		SelectableButtonInfo select_bottomRightLevel = (select_levels.Length == 0) ? null : select_levels[select_levels.Length - 1];

		// Top row
		select_btn_back   .right = select_topLeftLevel;
		select_btn_buy    .left  = select_topRightLevel;
		
		// Bottom row
		select_btn_back    .up    = select_bottomLeftLevel;
		select_btn_continue.left  = select_bottomRightLevel;
		
		// Center
		select_btn_back.down     = select_btn_continue;
		select_btn_continue.down = select_btn_back;
		select_btn_buy.down      = select_topRightLevel;
		
		// Top two rows adjacency
		select_btn_continue.up = select_bottomRightLevel;
		
		// Regular levels adjacency computed together
		for(int i = 0; i < select_levels.Length; ++ i)
		{
			if(i - 1 >= 0) {select_levels[i].left  = select_levels[i - 1];}
			if(i + 1 < select_levels.Length) {select_levels[i].right = select_levels[i + 1];}
			// The ±5 steps move between the two rows of five. For example, level 7 goes up to
			// level 2.
			if(i - 5 >= 0) {select_levels[i].up    = select_levels[i - 5];}
			if(i + 5 < select_levels.Length) {select_levels[i].down  = select_levels[i + 5];}
		}

		// Top row adjacency
		for(int i = 0; i < 5     ; ++ i) if(i < select_levels.Length && select_levels[i] != null) {select_levels[i].up  = select_btn_buy   ;}
		
		// Bottom row adjacency
		for(int i = 5; i < 7     ; ++ i) if(i < select_levels.Length && select_levels[i] != null) {select_levels[i].down = select_btn_back  ;}
		// Bottom row: columns 5 and 6 drop to Back, columns 7 to 9 drop to Continue. Index 9 also
		// wraps right to Continue.
		for(int i = 7; i < 10    ; ++ i) if(i < select_levels.Length && select_levels[i] != null) {select_levels[i].down = select_btn_continue;}
		for(int i = 9; i < 10    ; ++ i) if(i < select_levels.Length && select_levels[i] != null) {select_levels[i].right= select_btn_continue;}
		
		// Only the first level links left to Back. Other rows' left edges keep i - 1, so index 5
		// moves left to index 4.
		for(int i = 0; i < 1     ; ++ i) if(i < select_levels.Length && select_levels[i] != null) {select_levels[i].left = select_btn_back    ;}
		
		SelectableButtonInfo[] nonLevelSelectInfos = new SelectableButtonInfo[]{select_btn_back, select_btn_continue, select_btn_buy};
		
		// Build array of all SelectableButtonInfos; this gets handed off to SelectionUI
		SelectableButtonInfo[] selectInfos = new SelectableButtonInfo[select_levels.Length + nonLevelSelectInfos.Length];
		System.Array.Copy(nonLevelSelectInfos, 0, selectInfos, 0, nonLevelSelectInfos.Length);
		System.Array.Copy(select_levels,       0, selectInfos, nonLevelSelectInfos.Length, select_levels.Length);
		
		// Take over the selection mechanism
		SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, (playLevelIndex != -1) ? (select_levels[playLevelIndex]) : (null));
		
		// Respond to button presses
		ChainOfCommand.Callback touchCb = UIButtonInfo.MakeTouchCallback(buttons);
		TouchMgr.Inst.onTouchBegin.Subscribe(touchCb, 20046);
		
		// Wait for the level selection panel to roll in
		anim.PlayTrack(kTrackAppear, 1f, LoopType.Clamp);
		// Input is subscribed before the intro ends, so clicks made during the roll-in are seen on
		// the first loop pass.
		while(!anim.AtEnd)
		{
			yield return null;
		}
		
		// Sometimes you might want to skip the out animation (e.g. when clicking back - you'll have to wait extra time)
		bool skipOutro = false;
		
		// Main logic
		while(true)
		{
			yield return null;
			
			// Keyboard back, cancel
			if(ButtonMgr.Inst.cancelButton.IsJustPressed)
			{
				btn_back.clicked = true;
				// Waits for the whole press animation before the click is acted on further down
				// this same pass.
				yield return UpdateMgr.Inst.StartSequence(null, DoFakePress(btn_back.layer, kTrackPress, kTrackRelease));
			}
			if(ButtonMgr.Inst.pauseButton.IsJustPressed)
			{
				btn_continue.clicked = true;
				yield return UpdateMgr.Inst.StartSequence(null, DoFakePress(btn_continue.layer, kTrackPress, kTrackRelease));
			}

			// Keyboard Previous Box, Next Box
			if(ButtonMgr.Inst.pageLeftButton.IsJustPressed || ButtonMgr.Inst.pageRightButton.IsJustPressed)
			{
				// Box 1 has no previous box, so page-left there is ignored. Page-right is always
				// passed to the world select.
				if(boxNum > 1 || ButtonMgr.Inst.pageRightButton.IsJustPressed)
				{
					skipOutro = true;
					WorldSelectUI.Inst.EnterBox();
					if(ButtonMgr.Inst.pageLeftButton.IsJustPressed)
					{
						WorldSelectUI.Inst.GoLeft();
					}
					else
					{
						WorldSelectUI.Inst.GoRight();
					}
					break; // Leave the DoMenu
				}
			}
			
			// Back
			if(btn_back.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress4");
				break;
			}
			
			// Restart or Continue
			if(btn_continue.clicked)
			{
				// Ding ding
				Jukebox.Inst.PlaySFX("ButtonPress3");
				
				// Coming from dream menu
				if(GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.GamePlay  ||  GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.Pause)
				{
					// Don't treat "continue" like it's going toward the title if you're in Dream -1
					if(!LevelLoader.Inst.currentLevel.StartsWith("Title"))
					{
						SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
						MainMenuUI.Inst.CancelPause(true);

						Iris irisOut = (Iris)Instantiate(GameFlowMgr.Inst.irisPrefab);
						irisOut.type = IrisType.TransitionOut;
						irisOut.waitAfterFrames = 4;
						
						while(!irisOut.done)
						{
							yield return null;
						}
						
						WorldSelectUI.Inst.Hide(true);
						
						skipOutro = true;
						break;
					}
				}
				
				// Outside gameplay, or in the Title level, Continue acts as a click on the
				// preselected level. That click is handled in the level loop later in this same
				// pass.
				if(playLevelIndex != -1)
				{
					levels[playLevelIndex].clicked = true;
					yield return UpdateMgr.Inst.StartSequence(null, DoFakePress(levels[playLevelIndex].layer, kTrackPress, kTrackRelease));
				}
				btn_continue.clicked = false;
			}
			
			bool confirmed;
			bool canceled;
			
			// Levels
			for(int i = 0; i < System.Math.Min(levels.Length, levelData.Length); ++ i)
			{
				UIButtonInfo levelButton = levels[i];
				
				if(levelButton.clicked)
				{
					// Deactive as quickly as possible via keyboard input
					SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
					
					// Ding ding
					Jukebox.Inst.PlaySFX("ButtonPress3");
					
					LevelData data = levelData[i];
					confirmed = false;
					canceled = false;
					
					// In the middle of the level, you will get a confirm that you want to go to another level
					if(GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.GamePlay  ||  GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.Pause)
					{
						if(data == currentLevelData  &&  LevelLoader.Inst.currentLevel != "Title") // You can pause during the title screen and it won't ask to resume
						{
							// The vanish track hides Back and Continue while the resume dialog
							// is up.
							btn_back.layer.trackOverride = kTrackVanish;
							anim["txt_back"].trackOverride = kTrackVanish;
							btn_continue.layer.trackOverride = kTrackVanish;
							anim["txt_continue"].trackOverride = kTrackVanish;
							
							btn_back.layer.OverridePlay();
							anim["txt_back"].OverridePlay();
							btn_continue.layer.OverridePlay();
							anim["txt_continue"].OverridePlay();
							
							// Result 1 only confirms, so the selected level is reloaded. Result 0
							// only cancels, which resumes the paused level through the back path.
							// Result 2 sets both, closing the dialog without leaving.
							Delegates.Action<int> ccb = delegate(int result)
							{
								confirmed = result == 1  ||  result == 2;
								canceled  = result == 0  ||  result == 2;
							};
							
							CoroutineHandle alert = Dialog.Choice(
								Text.Inst["resumeLevelTitle"],
								Text.Inst["resumeLevelDescription"],
								Text.Inst["resumeLevelYes"], Text.Inst["resumeLevelNo"], Text.Inst["resumeLevelCancel"],
								ccb, false, BtnColor.Green, BtnColor.Blue, BtnColor.Red);
							
							// The callback runs later, so poll until the dialog reports a choice.
							while(!confirmed  &&  !canceled)
							{
								yield return null;
							}
							
							if(canceled)
							{
								// BACK
								if(!confirmed)
								{
									btn_back.clicked = true;
									
									MainMenuUI.Inst.CancelPause(true);
									
									Iris irisOut = (Iris)Instantiate(GameFlowMgr.Inst.irisPrefab);
									irisOut.type = IrisType.TransitionOut;
									irisOut.waitAfterFrames = 4;
									
									while(!irisOut.done)
									{
										yield return null;
									}
									
									WorldSelectUI.Inst.Hide(true);
									
									skipOutro = true;
									// This break leaves only the level loop, not the menu loop.
									// btn_back.clicked set above makes the next pass exit through
									// the Back branch. skipOutro keeps the panel from animating
									// out.
									break;
								}
								// NOT BACK
								else
								{
									btn_back.layer.DeactivateOverrides();
									anim["txt_back"].DeactivateOverrides();
									btn_continue.layer.DeactivateOverrides();
									anim["txt_continue"].DeactivateOverrides();
									
									// Rewinding the vanish track brings the buttons back after the
									// overrides are dropped.
									btn_back.layer.OverlayRewind(kTrackVanish);
									anim["txt_back"].OverlayRewind(kTrackVanish);
									btn_continue.layer.OverlayRewind(kTrackVanish);
									anim["txt_continue"].OverlayRewind(kTrackVanish);
									
									// The dialog must finish closing before selection is
									// reactivated below. Canceled stays true, so the level is not
									// loaded.
									yield return alert;
								}
							}
						}
					}
				
					// Can't invoke inside again because of Dialog.Choice, so the condition is outside
					if(!levelButton.allowed)
					{
						// Locked levels reach here too, including through Continue. They restore
						// the selection and do nothing else.
						canceled = true; // Don't need a new variable
					}
					
					if(!canceled)
					{
						Jukebox.Inst.PlayNoMusic();
						
						// Solves cases where you're "it's time to sleep" and select a level (both selections activate)
						btn_back.clicked = true; // Can't reset while we're in this loop, but we can bypass it

						// The menu loop only ends on the next pass, through the Back check. Hiding
						// the world select here keeps its effects from showing during that frame.
						WorldSelectUI.Inst.Hide(false); // Starts early as possible to give airbrush fx time to never appear
	
						MainMenuUI.Inst.CancelPause(false); // In case you're calling from the pause screen
	
						MainMenuUI.Inst.CurrentStatus = MainMenuUI.Status.Idle; // Set back to idle after pausing on Ticket Passed / Game Over
	
						// Go to appropriate level
						GameFlowMgr.Checkpoint = 0;
						GameFlowMgr.Inst.GoToLevel(data.levelName, true, true);
						FlurryLogEventLevelSelected(
                           data.levelName);
						// As in the Back path, this leaves only the level loop. btn_back.clicked makes the
						// next pass end the menu.
						break;
                    }
                    else
                    {
						// Clears the click so the same level is not handled again next pass. The
						// cursor returns to the level just tried.
						SelectionUI.Inst[SelectionUI.Index.Menu].ActivateMenuSelection(selectInfos, select_levels[i]); // May have been canceled or not allowed
						levelButton.clicked = false;
					}
				}
			}
			
			if (btn_buy.clicked)
			{
				Jukebox.Inst.PlaySFX("ButtonPress3");

				Link.GoToMarket();
				btn_buy.clicked = false;
			}
		}
		
		// Remove super selection
		TouchMgr.Inst.onTouchBegin.Unsubscribe(touchCb);
		SelectionUI.Inst[SelectionUI.Index.Menu].DeactivateMenuSelection();
	
		// Exit menu
		if(!skipOutro)
		{
			// A skipped outro goes straight to destroying the panel. Those paths have already
			// covered the screen with an iris or world transition.
			anim.PlayTrack(kTrackAppear, -1, LoopType.Clamp); // Negative speed reverses same track
			while(!anim.AtStart)
			{
				yield return null;
			}
		}
		Destroy(anim.gameObject);
		
		// End backdrop
		VignetteFX.Enable(false);
		// The vignette is reference counted. Only the last user waits for it to fade. Any
		// remaining user gets a fresh screenshot instead.
		if(VignetteFX.RefCount == 0)
		{
			// Vignette may or may not be on
			if(!skipOutro)
			{
				// If it is, don't leave this Coroutine while it's still active
				while(VignetteFX.IsShowingEffects)
				{
					yield return null;
				}
			}
		}
		else
		{
			VignetteFX.RedrawScreenshot();
		}
	}
	
	private void FlurryLogEventLevelSelected(string levelSelected)
	{
		if (Flurry.Inst != null)
		{
			Flurry.Inst.endTimedEvent("GameStart_BoxSelected");
			Flurry.Inst.endTimedEvent("Funnel_LevelSelect");
			
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string firstPlayKey = "FirstPlayedDate";
			string lastPlayKey = "LastPlayedDate";
			int firstPlayed = GamePrefs.Get(firstPlayKey, 0);
			int lastPlayed = GamePrefs.Get(lastPlayKey, 0);
			// These are day counts since the OLE Automation epoch. If today is 45010 and
			// FirstPlayedDate is 45000, the days since first play is 10. A missing pref reads as
			// 0, so the difference equals today's full day count.
			int today = (int)System.DateTime.Today.ToOADate();
			
			dictionary.Add(FlurryHelper.keys.keyFirstPlay, FlurryHelper.Inst.firstPlay.ToString());
			// Always reported as paid here.
			dictionary.Add(FlurryHelper.keys.keyPaid, "True");
			dictionary.Add(FlurryHelper.keys.keyDaysSince1stPlay, (today - firstPlayed).ToString());
			dictionary.Add(FlurryHelper.keys.keyDaysSinceLastPlay, (today - lastPlayed).ToString());
			dictionary.Add(FlurryHelper.keys.keyDifficulty, Options.Inst.difficulty.ToString());
			dictionary.Add(FlurryHelper.keys.keyControlSelected, Options.Inst.controlScheme.ToString());
			dictionary.Add(FlurryHelper.keys.keyLevelSelected, levelSelected);
			Flurry.Inst.logEvent("GameStart_LevelSelected", dictionary, true);
		}
	}
}
