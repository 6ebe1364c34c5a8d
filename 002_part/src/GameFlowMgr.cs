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

    [System.NonSerialized]
    public IEnumerator customSequence;

    private Status mStatus;
    private string mNextLevel;

    void Awake()
    {
        Inst = this;
    }

    public Status GetStatus()
    {
        return mStatus;
    }

    public string GetNextLevel()
    {
        return mNextLevel;
    }

    /// <summary>
    /// Sets the next level; with load it also leaves for it.
    /// </summary>
    public void GoToLevel(string levelName, bool load, bool fade)
    {
        mNextLevel = levelName;
        if (load || fade)
        {
            throw new System.NotImplementedException();
        }
    }

    public void EndGame(bool completed)
    {
        throw new System.NotImplementedException();
    }
}
