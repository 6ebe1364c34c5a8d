/*
 * Tracks achievements during a level, shows each new unlock as a pop-up, and saves their states
 * through GamePrefs. LevelStart subscribes counters to game events and starts a sampler that
 * records the control scheme every seven seconds. Unlock moves a Locked achievement to Unlocked
 * and queues it in mPops, and PostCollisionUpdate feeds that queue to DoPop one entry at a time.
 * When a pop finishes, its achievement becomes Popped. At level end, UnlockAchievementsLevelEnd
 * checks the level-wide conditions, and LevelEnd's DoEndLevel shows the pending pops, may offer a
 * once-a-day share, and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inherits LocalizableText so the DB table can be filled from rows and its titles and descriptions
/// exported per language.
/// </summary>
public class FBAchievement : LocalizableText
{
	#region Public Data Structures

	/// <summary>
	/// Member names must match sprite GameObject names under the icon prefab's "base" node. DoPop
	/// hides every sprite named neither "base" nor InGameImage.ToString(), so renaming a member
	/// hides its icon.
	/// </summary>
	public enum InGameImage
	{
		AccelerometerUser,
		ActivateMechSuit,
		BarrelRoller,
		BarrelRollerExtreme,
		BonusNinjaSkills,
		CalamariConnoisseur,
		CarpetBomber,
		ClassicUser,
		ClawKiller,
		ComboCrazy,
		ComboKid,
		ComboKing,
		DeepSeaNinjaSkills,
		DoABArrelRoll,
		FreezerBurn,
		GiantSquidToy,
		GoodNightSleep,
		InkBotKiller,
		Millionaire,
		NinjaSkills,
		NinjaSkillsSensei,
		PeaceMaker,
		PerfectNightSleep,
		PowerNapper,
		RabbitHole1,
		RabbitHole10,
		RabbitHole20,
		RobotankToy,
		ScorpionToy,
		SeafoodSpecialist,
		SheriffShowdown,
		SleeperHold,
		SliderUser,
		SpaceNinjaSkills,
		SpacePatrol,
		SuperSleeperHold,
		SushiChef,
		TankExpert,
		WildWestNinjaSkills,
		ZCollecotCaptain,
		ZCollectorCorpral,
		ZCollectorGeneral,
		ZCollectorKing,
		ZCollectorMaster,
		ZCollectorSergeant,
        EvilInkBot
	}

	/// <summary>
	/// Unlock moves an achievement from Locked to Unlocked, and DoPop moves it to Popped.
	/// DoEndLevel moves it to Shared after a successful post or a "no" answer, and Clear resets
	/// everything to Locked.
	/// </summary>
	public enum State
	{
		Locked,
		Unlocked,
		Popped,
		Shared
	}

	/// <summary>
	/// Only ID and state are persisted. Load matches records to DB by ID, so a record for an
	/// unknown ID is skipped, and a DB entry with no record keeps its current state.
	/// </summary>
	public class SavedData : IStorable
	{
		public string ID;
		public State state;

		#region IStorable implementation
		
		/// <summary>
		/// The copy is shallow, but the fields are an immutable string and an enum, so the clone
		/// shares nothing that can change.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
		
		#endregion
	}

	/// <summary>
	/// One row of the achievement table. _state is private without SerializeField, so Unity does
	/// not serialize it with the row; it comes from SavedData instead.
	/// </summary>
	[Serializable]
	public class Achievement
	{
		public string ID;
		public string LinkToImage;
		public bool Lite;
		public bool Chrome;
		public InGameImage InGameImage;
		public int OpenFeintID;
		public string TitleEnglish;
		public string DescriptionEnglish;
		public string TitleJapanese;
		public string DescriptionJapanese;
		public string TitleKorean;
		public string DescriptionKorean;
		public string TitleChinese;
		public string DescriptionChinese;
		public string TitleFrench;
		public string DescriptionFrench;
		public string TitleGerman;
		public string DescriptionGerman;
		public string TitleItalian;
		public string DescriptionItalian;
		public string TitleSpanish;
		public string DescriptionSpanish;
		public string TitleRussian;
		public string DescriptionRussian;

		private State _state;
		public State state
		{
			get { return _state; }
			set
			{
				_state = value;
			}
		}

		/// <summary>
		/// Falls back to TitleEnglish when the chosen translation is string.Empty or the language
		/// has no case. A null translation is not equal to string.Empty, so it is returned as null.
		/// </summary>
		public string GetTitle(Language lang)
		{
			string str = string.Empty;
			switch (lang)
			{
			case Language.English:
				str = TitleEnglish;
				break;
			case Language.Japanese:
				str = TitleJapanese;
				break;
			case Language.Korean:
				str = TitleKorean;
				break;
			case Language.Chinese:
				str = TitleChinese;
				break;
			case Language.French:
				str = TitleFrench;
				break;
			case Language.German:
				str = TitleGerman;
				break;
			case Language.Italian:
				str = TitleItalian;
				break;
			case Language.Spanish:
				str = TitleSpanish;
				break;
			case Language.Russian:
				str = TitleRussian;
				break;
			}
			if (str == string.Empty)
				str = TitleEnglish;
			return str;
		}

		/// <summary>
		/// Applies the same fallback as GetTitle, but to the description fields.
		/// </summary>
		public string GetDescription(Language lang)
		{
			string str = string.Empty;
			switch (lang)
			{
			case Language.English:
				str = DescriptionEnglish;
				break;
			case Language.Japanese:
				str = DescriptionJapanese;
				break;
			case Language.Korean:
				str = DescriptionKorean;
				break;
			case Language.Chinese:
				str = DescriptionChinese;
				break;
			case Language.French:
				str = DescriptionFrench;
				break;
			case Language.German:
				str = DescriptionGerman;
				break;
			case Language.Italian:
				str = DescriptionItalian;
				break;
			case Language.Spanish:
				str = DescriptionSpanish;
				break;
			case Language.Russian:
				str = DescriptionRussian;
				break;
			}
			if (str == string.Empty)
				str = DescriptionEnglish;
			return str;
		}

		/// <summary>
		/// Re-reads Text.Inst.currentLanguage on every access, so a language change shows up
		/// without reloading.
		/// </summary>
		public string Title
		{
			get { return GetTitle(Text.Inst.currentLanguage); }
		}

		public string Description
		{
			get { return GetDescription(Text.Inst.currentLanguage); }
		}

		public void SetFromSavedData(SavedData savedData)
		{
			state = savedData.state;
		}

		public void SetToSavedData(SavedData savedData)
		{
			savedData.ID = ID;
			savedData.state = state;
		}
	}

	#endregion

	#region Constants

	private const string DEFAULT_URL = "http://www.gamestudio.example/games/";

	#endregion

	#region Private Data

	private static FBAchievement sInst;

	/// <summary>
	/// GamePrefs key for the SavedData array. It is also the prefix of the "_rabbitHoles" and
	/// "mLastAsked" keys, so changing it orphans all saved progress.
	/// </summary>
	private const string KEY = "FBAchivementSavedData";
	/// <summary>
	/// Seconds PostCollisionUpdate waits before showing pops. The countdown restarts at the level
	/// start and whenever a tutorial message or HudUI watching blocks the pops.
	/// </summary>
	private const float DELAY = 10;
	/// <summary>
	/// Whole days required between share prompts. The check truncates the OADate difference, so 1.9
	/// days counts as 1 and 0.99 counts as 0.
	/// </summary>
	private const int DAY_INTERVAL = 1;

	/// <summary>
	/// Used as a set of PauseEvent uniqueIDs (key equals value). It is saved and loaded, so it
	/// counts rabbit holes across all levels, unlike the per-level counters.
	/// </summary>
	private Dictionary<string, string> mRabbitHoles = new Dictionary<string, string>();

	#endregion

	#region Public Data

	public Anim popUpPrefab;
	public Anim iconPrefab;
	public Achievement[] DB;

	#endregion

	#region Private Data

	/// <summary>
	/// Built in Awake from DB. A duplicate ID makes Dictionary.Add throw there.
	/// </summary>
	private Dictionary<string, Achievement> mDict;
	/// <summary>
	/// Unlocked achievements waiting to be shown. Load creates it and seeds it with saved Unlocked
	/// entries, so pops not shown in a session appear in the next one. Unlock depends on Load
	/// having run first.
	/// </summary>
	private List<Achievement> mPops;
	/// <summary>
	/// Non-null while a DoPop sequence runs. HandlePops checks it so that only one pop is on screen
	/// at a time.
	/// </summary>
	private CoroutineHandle mPopHandle;
	private float mDelayTimer;
	/// <summary>
	/// OADate of the last "later" or "no" answer. After a share it is set to 0, so the next check
	/// finds a huge day gap and is not delayed.
	/// </summary>
	private double mLastAsked;
	private int mJackDamageCount;
	private int mJackRollCount;
	private int mBombCount;
	private int mStasisBombCount;
	private int mZComboCount;
	private int mJellyKillCount;
	/// <summary>
	/// Only when the level was started from its beginning can the no-damage ninja achievements
	/// unlock.
	/// </summary>
	private bool mIsFromBeginning;
	private CoroutineHandle mProbe;
	/// <summary>
	/// Counts of seven-second samples per control scheme, taken by Probe and reset each time Probe
	/// starts.
	/// </summary>
	private int mClassicCount;
	private int mAccelerometerCount;
	private int mSliderCount;

	#endregion

	#region Public Interface

	/// <summary>
	/// Looked up lazily on the Facebook GameObject if Awake has not yet set sInst.
	/// </summary>
	public static FBAchievement Inst
	{
		get
		{
			if (sInst == null)
			{
				sInst = Facebook.Inst.gameObject.GetComponent<FBAchievement>();
			}
			return sInst;
		}
	}

	public bool MessageShowing
	{
		get
		{
			return mPopHandle != null;
		}
	}

	public int JackDamageCount
	{
		get
		{
			return mJackDamageCount;
		}
	}

	public void Clear()
	{
		for (int i = 0; i < DB.Length; i++)
		{
			DB[i].state = State.Locked;
		}
		Save();
	}

	/// <summary>
	/// Returns false within a day of the last prompt; otherwise true if any achievement is Unlocked
	/// or Popped. Example: mLastAsked 100.2 and now 100.9 gives a difference of 0.7, which
	/// truncates to 0 and returns false.
	/// </summary>
	public bool IsThereAchievement()
	{
		double daysSinceLastAsked = DateTime.Now.ToOADate() - mLastAsked;
		if ((int)daysSinceLastAsked < DAY_INTERVAL)
		{
			return false;
		}
		for (int i = 0; i < DB.Length; i++)
		{
			if (DB[i].state == State.Popped ||
			    DB[i].state == State.Unlocked)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unknown IDs are ignored, and only Locked entries change, so repeated unlocks never queue a
	/// second pop. Nothing is saved here; DoEndLevel saves at level end.
	/// </summary>
	public void Unlock(string id)
	{
		Achievement achievement;
		if (mDict.TryGetValue(id, out achievement))
		{
			if (achievement.state == State.Locked)
			{
				achievement.state = State.Unlocked;
				mPops.Add(achievement);
			}
		}
	}

	/// <summary>
	/// Call once per level before the events fire. All the counters restart here, so every
	/// threshold below must be reached within a single level.
	/// </summary>
	public void LevelStart(bool fromBeginning)
	{
		GameEventMgr.Inst.ListenForEvent(GameEventType.Achievement, EventCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.GotDamaged, DamageCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.DidBarrelRoll, RollCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.FireWeapon, ShootCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.RabbitHole, RabbitHoleCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.GotZCombo, ZComboCallback);
		GameEventMgr.Inst.ListenForEvent(GameEventType.KilledEnemy, KilledEnemyCallback);
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
		mDelayTimer = DELAY;
		mJackDamageCount = 0;
		mJackRollCount = 0;
		mBombCount = 0;
		mStasisBombCount = 0;
		mZComboCount = 0;
		mJellyKillCount = 0;
		mIsFromBeginning = fromBeginning;
		// Kept so that LevelEnd or UnlockAchievementsLevelEnd can stop the sampler.
		mProbe = UpdateMgr.Inst.StartSequence(null, Probe());
	}

	private void KilledEnemyCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		// Only kills reported with data "Jelly" count. PeaceMaker on level 21 needs the count to
		// stay at zero.
		if (data == "Jelly")
		{
			mJellyKillCount++;
		}
	}

	private void ZComboCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		mZComboCount++;
		// Exact equality fires each unlock once, as the count passes it. The tenth combo unlocks
		// ComboKid, the twentieth ComboCrazy, and the thirtieth ComboKing.
		if (mZComboCount == 10)
		{
			Unlock("ComboKid");
		}
		else if (mZComboCount == 20)
		{
			Unlock("ComboCrazy");
		}
		else if (mZComboCount == 30)
		{
			Unlock("ComboKing");
		}
	}

	private void RabbitHoleCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		// Only PauseEvent senders count, and each uniqueID counts once ever. The first hole found
		// unlocks RabbitHole1, and the tenth distinct hole, possibly in a later session, unlocks
		// RabbitHole10.
		PauseEvent pauseEvent = sender as PauseEvent;
		if (pauseEvent != null && !mRabbitHoles.ContainsKey(pauseEvent.uniqueID))
		{
			mRabbitHoles[pauseEvent.uniqueID] = pauseEvent.uniqueID;
			int count = mRabbitHoles.Count;
			if (count == 1)
			{
				Unlock("RabbitHole1");
			}
			else if (count == 10)
			{
				Unlock("RabbitHole10");
			}
			else if (count == 20)
			{
				Unlock("RabbitHole20");
			}
		}
	}

	private void ShootCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		// Bomb and StasisBomb counts are kept separately. The fifth fire of either in one level
		// unlocks its achievement.
		if (data == "Bomb")
		{
			mBombCount++;
			if (mBombCount == 5)
			{
				Unlock("CarpetBomber");
			}
		}
		else if (data == "StasisBomb")
		{
			mStasisBombCount++;
			if (mStasisBombCount == 5)
			{
				Unlock("FreezerBurn");
			}
		}
	}

	private void DamageCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		// Every GotDamaged event counts, whatever its data. Any nonzero value blocks the ninja
		// achievements.
		mJackDamageCount++;
	}

	private void RollCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		// The thresholds are 10, 30 and 60 rolls within one level.
		mJackRollCount++;
		if (mJackRollCount == 10)
		{
			Unlock("DoABarrelRoll");
		}
		else if (mJackRollCount == 30)
		{
			Unlock("BarrelRoller");
		}
		else if (mJackRollCount == 60)
		{
			Unlock("BarrelRollerExtreme");
		}
	}

	/// <summary>
	/// Stops the sampler first, so the control-scheme counts stop changing. Returns the
	/// end-of-level sequence so the caller can wait on it.
	/// </summary>
	public CoroutineHandle LevelEnd(bool isSkipping)
	{
		if (mProbe != null)
		{
			UpdateMgr.Inst.StopSequence(mProbe);
			mProbe = null;
		}
		return UpdateMgr.Inst.StartSequence(null, DoEndLevel(isSkipping), SequenceType.RealTime);
	}

	/// <summary>
	/// Runs until it is stopped and takes one sample every seven seconds. A PlaystationPhone with
	/// its slide open counts as classic. Otherwise VirtualGamePad counts as classic, TouchSlide as
	/// slider, and any other scheme as accelerometer.
	/// </summary>
	private IEnumerator Probe()
	{
		mClassicCount = mAccelerometerCount = mSliderCount = 0;
		while (true)
		{
			yield return WaitTimer.Wait(7);
			if (DeviceInfo.IsPlaystationPhone && DeviceInfo.IsSlideOpen)
			{
				mClassicCount++;
			}
			else
			{
				ControlScheme scheme = ControlUI.Inst.GetControlScheme();
				if (scheme == ControlScheme.VirtualGamePad)
				{
					mClassicCount++;
				}
				else if (scheme == ControlScheme.TouchSlide)
				{
					mSliderCount++;
				}
				else
				{
					mAccelerometerCount++;
				}
			}
		}
	}

	/// <summary>
	/// With null lvlData, this only stops the sampler.
	/// </summary>
	public void UnlockAchievementsLevelEnd(LevelData lvlData)
	{
		
		if (mProbe != null)
		{
			UpdateMgr.Inst.StopSequence(mProbe);
			mProbe = null;
		}
		if (lvlData != null)
		{
			if (mJellyKillCount == 0 && lvlData.globalLevelNumber == 21)
			{
				Unlock("PeaceMaker");
			}
			SingleLevelStats singleLevelStats = LevelStats.Inst.FindStatsForLevel(lvlData.levelName);
			if (singleLevelStats != null)
			{
				LevelDifficultyStats bestStats = singleLevelStats.GetBestStats();
				if (bestStats.highestScore >= 1000000)
				{
					Unlock("Millionaire");
				}
			}
			// The level-specific achievements need the easiest difficulty played to be neither
			// Easy nor Medium. The level numbers differ, so at most one of them unlocks.
			Difficulty easiestCurrentLevelDifficulty = Jack.Inst.EasiestCurrentLevelDifficulty;
			if (easiestCurrentLevelDifficulty != Difficulty.Easy && easiestCurrentLevelDifficulty != Difficulty.Medium)
			{
				if (lvlData.globalLevelNumber == 10)
				{
					Unlock("TankExpert");
				}
				else if (lvlData.globalLevelNumber == 20)
				{
					Unlock("ClawKiller");
				}
				else if (lvlData.globalLevelNumber == 30)
				{
					Unlock("CalamariConnoisseur");
				}
				else if (lvlData.globalLevelNumber == 40)
				{
					Unlock("InkBotKiller");
				}
				else if (lvlData.globalLevelNumber == 8)
				{
					Unlock("SpacePatrol");
				}
				else if (lvlData.globalLevelNumber == 18)
				{
					Unlock("SheriffShowdown");
				}
				else if (lvlData.globalLevelNumber == 26)
				{
					Unlock("SushiChef");
				}
				else if (lvlData.globalLevelNumber == 28)
				{
					Unlock("SeafoodSpecialist");
				}
			}
			// Each scheme must be strictly ahead of both others, so ties unlock nothing. Example:
			// classic 5, accelerometer 5, slider 2 unlocks none.
			if (mClassicCount > mAccelerometerCount && mClassicCount > mSliderCount)
			{
				Unlock("ClassicUser");
			}
			if (mAccelerometerCount > mClassicCount && mAccelerometerCount > mSliderCount)
			{
				Unlock("AccelerometerUser");
			}
			if (mSliderCount > mAccelerometerCount && mSliderCount > mClassicCount)
			{
				Unlock("SliderUser");
			}
			// Every flag starts true and is cleared by any counted level that falls short. Levels
			// in box 0 and levels with no stats are skipped, so unplayed levels never clear a
			// flag.
			bool allCompleted = true;
			bool allPerfect = true;
			bool allZStars = true;
			bool box1ZStars = true;
			bool box2ZStars = true;
			bool box3ZStars = true;
			bool box4ZStars = true;
			foreach (LevelData levelData in LevelDatabase.Inst.data)
			{
				if (levelData.box != 0)
				{
					SingleLevelStats levelStats = LevelStats.Inst.FindStatsForLevel(levelData.levelName);
					if (levelStats != null)
					{
						LevelDifficultyStats levelBest = levelStats.GetBestStats();
						// Completion and perfection look only at boxes 1–3. Box 4 affects only
						// box4ZStars.
						if (!levelBest.HasCompletionStar() && levelData.box >= 1 && levelData.box <= 3)
						{
							allCompleted = false;
						}
						if (levelData.box >= 1 && levelData.box <= 3)
						{
							if (!levelBest.HasCompletionStar() || !levelBest.HasZStar(levelData) || !levelBest.HasSpeedStar(levelData))
							{
								allPerfect = false;
							}
						}
						if (!levelBest.HasZStar(levelData))
						{
							if (levelData.box >= 1 && levelData.box <= 3)
							{
								allZStars = false;
							}
							if (levelData.box == 1)
							{
								box1ZStars = false;
							}
							else if (levelData.box == 2)
							{
								box2ZStars = false;
							}
							else if (levelData.box == 3)
							{
								box3ZStars = false;
							}
							else if (levelData.box == 4)
							{
								box4ZStars = false;
							}
						}
					}
				}
			}
			// ZCollectorMaster needs any one box with every Z star. ZCollectorKing needs all of
			// boxes 1–3.
			if (box1ZStars || box2ZStars || box3ZStars || box4ZStars)
			{
				Unlock("ZCollectorMaster");
			}
			if (allZStars)
			{
				Unlock("ZCollectorKing");
			}
			if (allCompleted)
			{
				Unlock("GoodNightSleep");
			}
			if (allPerfect)
			{
				Unlock("PerfectNightSleep");
			}
			// NinjaSkills unlocks for any shooting level. At most one level-specific variant is
			// added by global level number.
			if (mJackDamageCount == 0 && mIsFromBeginning)
			{
				if (lvlData.type == LevelType.Shooting)
				{
					Unlock("NinjaSkills");
				}
				if (lvlData.globalLevelNumber == 8)
				{
					Unlock("SpaceNinjaSkills");
				}
				else if (lvlData.globalLevelNumber == 18)
				{
					Unlock("WildWestNinjaSkills");
				}
				else if (lvlData.globalLevelNumber == 28)
				{
					Unlock("DeepSeaNinjaSkills");
				}
				else if (lvlData.globalLevelNumber == 35)
				{
					Unlock("BonusNinjaSkills");
				}
				else if (lvlData.globalLevelNumber == 38)
				{
					Unlock("NinjaSkillsSensei");
				}
			}
			// Needs a Speed level finished with a HudUI game time under 80.
			if (lvlData.type == LevelType.Speed && HudUI.Inst != null && HudUI.Inst.gameTime < 80f)
			{
				Unlock("PowerNapper");
			}
		}
	}

	/// <summary>
	/// Pumps HandlePops every frame until no pop is running and the queue is empty, so every
	/// pending pop is shown before the prompt. Title and Bootstrap scenes skip everything,
	/// including the save.
	/// </summary>
	private IEnumerator DoEndLevel(bool isSkipping)
	{
		
		if (LevelLoader.Inst.currentLevel == "Title" || LevelLoader.Inst.currentLevel.StartsWith("Bootstrap"))
		{
			yield break;
		}
		if (LevelLoader.Inst.currentLevel != "Title" && !LevelLoader.Inst.currentLevel.StartsWith("Bootstrap"))
		{
			while (mPopHandle != null || (mPops != null && mPops.Count > 0))
			{
				HandlePops();
				yield return null;
			}
		}
		// The prompt appears only when the player is not skipping, at least one achievement is
		// Popped, and a full day has passed since the last answer.
		bool askShare = false;
		if (!isSkipping)
		{
			int count = 0;
			for (int i = 0; i < DB.Length; i++)
			{
				if (DB[i].state == State.Popped)
				{
					count++;
				}
			}
			if (LevelLoader.Inst.currentLevel != "Title" && count > 0)
			{
				double daysSinceLastAskedTime = DateTime.Now.ToOADate() - mLastAsked;
				if ((int)daysSinceLastAskedTime >= DAY_INTERVAL)
				{
					askShare = true;
				}
			}
		}
		if (askShare)
		{
			int response = -1;
			string achievementName = string.Empty;
			// Ends as the last Popped title in DB order, and is used only in the analytics events.
			for (int i = 0; i < DB.Length; i++)
				if (DB[i].state == State.Popped)
					achievementName = DB[i].Title;
			yield return Dialog.Choice(Text.Inst["AchievementShareTitle"], Text.Inst["AchievementShareMsg"], Text.Inst["yes"], Text.Inst["later"], Text.Inst["no"], delegate(int value)
				{
					response = value;
				}, true, BtnColor.Green, BtnColor.Blue, BtnColor.Red);
			// Responses 0, 1 and anything else match the yes, later and no buttons. If the
			// callback never sets a value, response stays −1 and takes the "no" branch.
			if (response == 0)
			{
				FlurryHelper.Inst.FlurryLogFacebookShareEvent("Facebook_AchievementShared_ReturnToGame", achievementName, true, -1);
				// Lists every Popped title with a "<center></center>" separator, and uses the
				// first Popped entry's image link.
				string achiNames = "<center></center>";
				string linkToImage = string.Empty;
				for (int i = 0; i < DB.Length; i++)
				{
					if (DB[i].state == State.Popped)
					{
						achiNames = achiNames + DB[i].Title + "<center></center>";
						if (linkToImage == string.Empty)
						{
							linkToImage = DB[i].LinkToImage;
						}
					}
				}
				string url = DEFAULT_URL;
				News.Feed feed = News.GetFeed("LinkFromFacebook");
				if (feed != null)
				{
					url = feed.Link;
				}
				Facebook.FBRequest request = Facebook.Inst.PostMessageAndLink(true, string.Empty, linkToImage, url, Text.Inst["AchievementFBTitle"], Text.Inst["AchievementFBMsg"], achiNames);
				while (!request.isDone)
				{
					yield return null;
				}
				// Only a successful post marks the entries Shared. On failure they stay Popped,
				// and because mLastAsked is reset to 0, the next level end asks again.
				if (request.errorCode == Facebook.ErrorCode.None)
				{
					for (int i = 0; i < DB.Length; i++)
					{
						if (DB[i].state == State.Popped)
						{
							DB[i].state = State.Shared;
						}
					}
				}
				mLastAsked = 0.0;
				if (Flurry.Inst != null)
				{
					Flurry.Inst.endTimedEvent("Facebook_AchievementShared_ReturnToGame");
				}
			}
			else if (response == 1)
			{
				mLastAsked = DateTime.Now.ToOADate();
			}
			else
			{
				// "No" marks the entries Shared without posting, so they are never offered again.
				for (int i = 0; i < DB.Length; i++)
				{
					if (DB[i].state == State.Popped)
					{
						DB[i].state = State.Shared;
					}
				}
				mLastAsked = DateTime.Now.ToOADate();
			}
			FlurryHelper.Inst.FlurryLogFacebookShareEvent("Facebook_AchievementShare", achievementName, false, response);
		}
		Save();
	}
	
	/// <summary>
	/// For Achievement events, the data string is the achievement ID.
	/// </summary>
	private void EventCallback(UnityEngine.Object sender, GameEventType type, string data)
	{
		if (type == GameEventType.Achievement)
		{
			Unlock(data);
		}
	}

	/// <summary>
	/// The head entry stays in mPops until DoPop finishes its hold. An interrupted pop therefore
	/// retries the same achievement next time.
	/// </summary>
	private void HandlePops()
	{
		if (mPops != null && mPops.Count > 0 && mPopHandle == null)
		{
			Achievement target = mPops[0];
			mPopHandle = UpdateMgr.Inst.StartSequence(null, DoPop(target), SequenceType.RealTime, true);
		}
	}

	/// <summary>
	/// Runs every frame during a level. A tutorial message or HudUI watching restarts the full
	/// DELAY rather than just pausing it.
	/// </summary>
	private void PostCollisionUpdate()
	{
		if (mDelayTimer > 0f)
		{
			mDelayTimer -= UpdateMgr.Inst.deltaTime;
			return;
		}
		if (TutorialUI.Inst.MessageShowing)
		{
			mDelayTimer = DELAY;
			return;
		}
		if (HudUI.Inst != null)
		{
			if (HudUI.Inst.IsWatching)
			{
				mDelayTimer = DELAY;
				return;
			}
		}
		if (LevelLoader.Inst.currentLevel == "Title" || LevelLoader.Inst.currentLevel.StartsWith("Bootstrap"))
		{
			return;
		}
		HandlePops();
	}

	/// <summary>
	/// Builds the pop-up and icons hidden, yielding a frame between steps. After each step it
	/// checks for a tutorial message and, if one is showing, destroys what exists and clears
	/// mPopHandle. The achievement is marked Popped and dequeued only if no tutorial interrupts the
	/// two-second hold. The pop then plays in reverse, is destroyed, and a half-second gap follows
	/// before mPopHandle is cleared.
	/// </summary>
	private IEnumerator DoPop(Achievement target)
	{
		Anim anim = null;
		Anim icons = null;
		if (TutorialUI.Inst.MessageShowing)
		{
			if (anim != null)
			{
				UnityEngine.Object.Destroy(anim.gameObject);
			}
			if (icons != null)
			{
				UnityEngine.Object.Destroy(icons.gameObject);
			}
			mDelayTimer = DELAY;
			mPopHandle = null;
		}
		else
		{
			anim = SceneHelper.Duplicate<Anim>(popUpPrefab);
			anim.EnableRendering(false, true);
			yield return null;
			if (TutorialUI.Inst.MessageShowing)
			{
				if (anim != null)
				{
					UnityEngine.Object.Destroy(anim.gameObject);
				}
				if (icons != null)
				{
					UnityEngine.Object.Destroy(icons.gameObject);
				}
				mDelayTimer = DELAY;
				mPopHandle = null;
			}
			else
			{
				icons = SceneHelper.Duplicate<Anim>(iconPrefab);
				icons.EnableRendering(false, true);
				yield return null;
				if (TutorialUI.Inst.MessageShowing)
				{
					if (anim != null)
					{
						UnityEngine.Object.Destroy(anim.gameObject);
					}
					if (icons != null)
					{
						UnityEngine.Object.Destroy(icons.gameObject);
					}
					mDelayTimer = DELAY;
					mPopHandle = null;
				}
				else
				{
					anim.Batch.GetTextField("txt_achievement").DrawLocalizedText(Text.Inst["AchievementPop"], false);
					anim.Batch.GetTextField("txt_achievementYellow").DrawLocalizedText(target.Title, false);
					RescaleScreenFX scaler = icons.GetComponentInChildren<RescaleScreenFX>();
					scaler.xAnchor = RescaleScreenFX.XAnchor.Center;
					scaler.yAnchor = RescaleScreenFX.YAnchor.Top;
					// The Follower object holds the icon base under the scaler and tracks the
					// pop-up's "achievment" node, 240 units to its left.
					GameObject go = new GameObject("Follower");
					Follower follower = go.AddComponent<Follower>();
					Transform trans = go.transform;
					trans.parent = scaler.transform;
					trans.localPosition = Vector3.zero;
					trans.localRotation = Quaternion.identity;
					trans.localScale = Vector3.one;
					icons["base"].transform.parent = trans;
					follower.target = anim["achievment"].transform;
					follower.offset = new Vector3(-240f, 0f, 0f);
					yield return null;
					if (TutorialUI.Inst.MessageShowing)
					{
						if (anim != null)
						{
							UnityEngine.Object.Destroy(anim.gameObject);
						}
						if (icons != null)
						{
							UnityEngine.Object.Destroy(icons.gameObject);
						}
						mPopHandle = null;
					}
					else
					{
						anim.EnableRendering(true, true);
						icons.EnableRendering(true, true);
						Sprite[] iconSprites = icons["base"].Sprites;
						for (int i = 0; i < iconSprites.Length; i++)
						{
							if (iconSprites[i].gameObject.name != "base" && iconSprites[i].gameObject.name != target.InGameImage.ToString())
							{
								iconSprites[i].visible = false;
							}
						}
						yield return null;
						Jukebox.Inst.PlaySFX("AchievementPop");
						anim.PlayTrack(0, 1f, LoopType.Clamp);
						icons.PlayTrack(0, 1f, LoopType.Clamp);
						while (!anim.AtEnd)
						{
							yield return null;
						}
						float waitTime = 0f;
						while (waitTime < 2f && !TutorialUI.Inst.MessageShowing)
						{
							yield return null;
							waitTime += UpdateMgr.Inst.unscaledDeltaTime;
						}
						if (!TutorialUI.Inst.MessageShowing)
						{
							// If a tutorial ended the hold early, the achievement stays Unlocked
							// and queued, so it pops again later.
							target.state = State.Popped;
							mPops.Remove(target);
						}
						anim.PlayTrack(0, -1f, LoopType.Clamp);
						icons.PlayTrack(0, -1f, LoopType.Clamp);
						while (!anim.AtStart)
						{
							yield return null;
						}
						UnityEngine.Object.Destroy(anim.gameObject);
						UnityEngine.Object.Destroy(icons.gameObject);
						waitTime = 0f;
						while (waitTime < 0.5f && !TutorialUI.Inst.MessageShowing)
						{
							yield return null;
							waitTime += UpdateMgr.Inst.unscaledDeltaTime;
						}
						mPopHandle = null;
					}
				}
			}
		}
	}

	#endregion

	#region System Overrides
	
	/// <summary>
	/// A second instance destroys itself. The first one builds mDict and survives scene loads.
	/// </summary>
	void Awake()
	{
		if (sInst != null)
		{
			UnityEngine.Object.Destroy(gameObject);
			return;
		}
		mDict = new Dictionary<string, Achievement>();
		for (int i = 0; i < DB.Length; i++)
		{
			mDict.Add(DB[i].ID, DB[i]);
		}
		sInst = this;
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// Waits for GamePrefs to finish loading, because Load reads from it.
	/// </summary>
	IEnumerator Start()
	{
		while (!GamePrefs.sIsLoaded)
		{
			yield return null;
		}
		Load();
	}
	
	/// <summary>
	/// Applies saved states, restores the rabbit-hole set, rebuilds mPops from Unlocked entries,
	/// and reads mLastAsked. The default of 0 means the first prompt is never delayed.
	/// </summary>
	private void Load()
	{
		SavedData[] data = GamePrefs.Get<SavedData[]>(KEY, null);
		if (data != null)
		{
			for (int i = 0; i < data.Length; i++)
			{
				Achievement achievement;
				if (mDict.TryGetValue(data[i].ID, out achievement))
				{
					achievement.SetFromSavedData(data[i]);
				}
			}
		}
		mRabbitHoles.Clear();
		string[] rabbits = GamePrefs.Get<string[]>(KEY + "_rabbitHoles", null);
		if (rabbits != null)
		{
			for (int i = 0; i < rabbits.Length; i++)
			{
				mRabbitHoles[rabbits[i]] = rabbits[i];
			}
		}
		mPops = new List<Achievement>();
		for (int i = 0; i < DB.Length; i++)
		{
			if (DB[i].state == State.Unlocked)
			{
				mPops.Add(DB[i]);
			}
		}
		mLastAsked = GamePrefs.Get<double>(KEY + "mLastAsked", 0.0);
	}
	
	/// <summary>
	/// Writes one record per DB entry. The rabbit-hole list is written only when it is non-empty,
	/// and GamePrefs.Save is called last, after all three keys are set.
	/// </summary>
	public void Save()
	{
		SavedData[] data = new SavedData[DB.Length];
		for (int i = 0; i < DB.Length; i++)
		{
			data[i] = new SavedData();
			DB[i].SetToSavedData(data[i]);
		}
		GamePrefs.Set<SavedData[]>(KEY, data);
		int count = mRabbitHoles.Count;
		if (count > 0)
		{
			string[] rabbits = new string[count];
			int i = 0;
			foreach (KeyValuePair<string, string> item in mRabbitHoles)
			{
				rabbits[i] = item.Key;
				i++;
			}
			GamePrefs.Set<string[]>(KEY + "_rabbitHoles", rabbits);
		}
		GamePrefs.Set<double>(KEY + "mLastAsked", mLastAsked);
		GamePrefs.Save();
	}
	
	public void ReUnlockAchieved()
	{
		for (int i = 0; i < DB.Length; i++)
		{
			Achievement achi = DB[i];
			if (achi.state == State.Unlocked)
			{
			}
		}
	}
	#endregion

	#region LocalizableText Inherited Members

	/// <summary>
	/// Titles fill the first half and descriptions the second. With three achievements the result
	/// is [t0, t1, t2, d0, d1, d2].
	/// </summary>
	public override string[] GetTexts(Language lang)
	{
		string[] all = new string[DB.Length * 2];
		for (int i = 0; i < DB.Length; i++)
		{
			all[i] = DB[i].GetTitle(lang);
			all[i + DB.Length] = DB[i].GetDescription(lang);
		}
		return all;
	}

	/// <summary>
	/// Rows that are not Achievement become null through the as cast. mDict is built in Awake and
	/// is not rebuilt here.
	/// </summary>
	public override void SetDataFromGoogleDoc(object[] data)
	{
		DB = new Achievement[data.Length];
		for (int i = 0; i < DB.Length; i++)
		{
			DB[i] = (data[i] as Achievement);
		}
	}
	
	/// <summary>
	/// Reports Achievement as the row type that SetDataFromGoogleDoc expects in its array.
	/// </summary>
	public override Type GetDataType()
	{
		return typeof(Achievement);
	}

	#endregion
}
