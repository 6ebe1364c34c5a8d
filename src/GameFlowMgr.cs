using System.Collections;
using UnityEngine;

/// <summary>
/// Owns the flow of a level (intro, starting delay, play, pause, end) and moves between levels.
/// </summary>
public class GameFlowMgr : MonoBehaviour
{
    public static GameFlowMgr Inst;

    public enum Status
    {
        Intro,
        StartingDelay,
        GamePlay,
        Pause
    }

    public static int Checkpoint;
    public static bool Checkpoint_hadWeapon;
    public static float Checkpoint_gameTime;
    public static int Checkpoint_zCount;
    public static int Checkpoint_extraScore;
    public static int Checkpoint_zComboCount;

    public Iris irisPrefab;
    public float introDuration = 2.5f;
    public float startingDelayDuration = 1.5f;

    /// <summary>
    /// Set by a scene (the title) in its Start; it then runs instead of the intro and starting delay.
    /// </summary>
    [System.NonSerialized]
    public IEnumerator customSequence;

    private Status mStatus;
    private string mNextLevel;
    private bool mEnding;

    void Awake()
    {
        Inst = this;
    }

    /// <summary>
    /// Sets up the level in the order its parts need, restarts at the checkpoint if one was
    /// reached, then runs the flow on real time.
    /// </summary>
    void Start()
    {
        SceneMgr.Inst.Initialize();
        SceneMgr.Inst.PreAllocate();
        if (Checkpoint > 0)
        {
            RestoreCheckpoint();
        }
        Jack.Inst.Initialize();
        EnemyMgr.Inst.Initialize();
        if (TutorialUI.Inst != null)
        {
            TutorialUI.Inst.Initialize();
        }
        UpdateMgr.Inst.postCollisionUpdate += UpdateStreams;
        UpdateMgr.Inst.StartSequence(null, DoFlow(), SequenceType.RealTime);
    }

    void OnDestroy()
    {
        if (UpdateMgr.Inst != null)
        {
            UpdateMgr.Inst.postCollisionUpdate -= UpdateStreams;
        }
        if (Inst == this)
        {
            Inst = null;
        }
    }

    private void UpdateStreams()
    {
        SceneMgr.Inst.UpdateStreams();
    }

    private void RestoreCheckpoint()
    {
        SceneMgr.Inst.RestoreCheckpoint(Checkpoint);
        HudUI.Inst.gameTime = Checkpoint_gameTime;
        HudUI.Inst.collectedZCount = Checkpoint_zCount;
        HudUI.Inst.extraScore = Checkpoint_extraScore;
        if (TutorialUI.Inst != null)
        {
            TutorialUI.Inst.ZComboCount = Checkpoint_zComboCount;
        }
    }

    /// <summary>
    /// Intro, then starting delay, then play, where Pause follows the pause menu. A custom
    /// sequence skips the first two and runs beside the play status.
    /// </summary>
    private IEnumerator DoFlow()
    {
        Debug.Log("GameFlow: " + mStatus);
        // Scenes hand over their custom sequence in their Start, which may come after this one.
        yield return null;
        if (customSequence != null)
        {
            UpdateMgr.Inst.StartSequence(null, customSequence, SequenceType.RealTime);
        }
        else
        {
            if (HasAchievements())
            {
                FBAchievement.Inst.LevelStart(Checkpoint == 0);
            }
            yield return WaitTimer.Wait(introDuration);
            SetStatus(Status.StartingDelay);
            yield return WaitTimer.Wait(startingDelayDuration);
        }
        while (true)
        {
            bool paused = MainMenuUI.Inst != null && MainMenuUI.Inst.CurrentStatus == MainMenuUI.Status.Paused;
            SetStatus(paused ? Status.Pause : Status.GamePlay);
            yield return null;
        }
    }

    private void SetStatus(Status status)
    {
        if (mStatus != status)
        {
            mStatus = status;
            Debug.Log("GameFlow: " + status);
        }
    }

    /// <summary>
    /// The achievements object lives on the social network's object.
    /// </summary>
    private static bool HasAchievements()
    {
        return Facebook.Inst != null && FBAchievement.Inst != null;
    }

    public Status GetStatus()
    {
        return mStatus;
    }

    /// <summary>
    /// The level set by GoToLevel, otherwise the one after the current level in the level
    /// database, or "Title" after the last one.
    /// </summary>
    public string GetNextLevel()
    {
        if (mNextLevel != null)
        {
            return mNextLevel;
        }
        if (LevelDatabase.Inst != null && LevelDatabase.Inst.data != null)
        {
            bool found = false;
            foreach (LevelData level in LevelDatabase.Inst.data)
            {
                if (found)
                {
                    return level.levelName;
                }
                found = level.levelName == LevelLoader.Inst.currentLevel;
            }
        }
        return "Title";
    }

    /// <summary>
    /// Sets the next level; with load it also leaves for it, behind a closing iris with fade, once
    /// the world select has finished its exit.
    /// Leaving for another level forgets the checkpoint.
    /// </summary>
    public void GoToLevel(string levelName, bool load, bool fade)
    {
        mNextLevel = levelName;
        if (load)
        {
            if (levelName != LevelLoader.Inst.currentLevel)
            {
                Checkpoint = 0;
            }
            UpdateMgr.Inst.StartSequence(null, DoLoad(levelName, fade), SequenceType.RealTime, true);
        }
    }

    private IEnumerator DoLoad(string levelName, bool fade)
    {
        if (fade && irisPrefab != null)
        {
            Iris iris = Instantiate(irisPrefab) as Iris;
            iris.type = IrisType.TransitionOut;
            while (!iris.done)
            {
                yield return null;
            }
        }
        // The world select saves the box it shows at the end of its exit.
        while (WorldSelectUI.Inst != null && WorldSelectUI.Inst.IsActive())
        {
            yield return null;
        }
        LevelLoader.Inst.LoadLevel(levelName);
    }

    /// <summary>
    /// Ends the level once (a music level's music stops driving Jack) and records its stats:
    /// completed goes on to the next level after the end cutscene, failed restarts this level from
    /// the last checkpoint.
    /// </summary>
    public void EndGame(bool completed)
    {
        if (mEnding)
        {
            return;
        }
        mEnding = true;
        Debug.Log("GameFlow: EndGame " + (completed ? "completed" : "failed"));
        HudUI.Inst.PauseGameTimeCount(true);
        if (MusicLevel.Inst != null)
        {
            MusicLevel.Inst.stop = true;
        }
        UpdateMgr.Inst.StartSequence(null, DoEndGame(completed), SequenceType.RealTime);
    }

    private IEnumerator DoEndGame(bool completed)
    {
        string level = LevelLoader.Inst.currentLevel;
        LevelData levelData = LevelDatabase.Inst != null ? LevelDatabase.Inst[level] : null;
        string next = level;
        if (LevelStats.Inst != null)
        {
            LevelStats.Inst.RecordLevelEnd(level, Jack.Inst.EasiestCurrentLevelDifficulty, completed, HudUI.Inst.collectedZCount, HudUI.Inst.gameTime, HudUI.Inst.score);
        }
        if (completed)
        {
            Checkpoint = 0;
            Jack.Inst.OnGameComplete();
            if (HasAchievements())
            {
                FBAchievement.Inst.UnlockAchievementsLevelEnd(levelData);
            }
            yield return Jack.Inst.DoEndingClock(false);
            next = GetNextLevel();
            Title.showEndingQueued = next == "Title" && levelData != null;
        }
        if (HasAchievements())
        {
            yield return FBAchievement.Inst.LevelEnd(!completed);
        }
        GoToLevel(next, true, true);
    }
}
