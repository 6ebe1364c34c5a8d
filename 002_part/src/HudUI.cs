using UnityEngine;

/// <summary>
/// The in-game HUD: energy, Z count and combos, score, game time, progress and a watched enemy's
/// energy bar.
/// </summary>
public class HudUI : MonoBehaviour
{
    public static HudUI Inst;

    public float zEnergy;
    public int collectedZCount;
    public int extraScore;
    public float gameTime;
    public bool IsWatching;

    private bool mGameTimePaused;
    private float mProgress;
    private Enemy mWatchedEnemy;
    private string mEnergyBarSpriteName;

    void Awake()
    {
        Inst = this;
    }

    public float QueryEnergy()
    {
        return zEnergy;
    }

    public void GainEnergy(float amount, bool showEffect = true)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Returns the energy actually lost.
    /// </summary>
    public float LoseEnergy(float amount)
    {
        throw new System.NotImplementedException();
    }

    public void CancelHitFade()
    {
        throw new System.NotImplementedException();
    }

    public void IncrementZCount(int count)
    {
        collectedZCount += count;
    }

    public void IncrementCombos(Vector3 position)
    {
        throw new System.NotImplementedException();
    }

    public void PauseGameTimeCount(bool pause)
    {
        mGameTimePaused = pause;
    }

    public void SetProgress(float progress)
    {
        mProgress = progress;
    }

    public void WatchEnemyEnergy(Enemy enemy, string energyBarSpriteName)
    {
        mWatchedEnemy = enemy;
        mEnergyBarSpriteName = energyBarSpriteName;
        IsWatching = true;
    }

    public void UnwatchEnemyEnergy(Enemy enemy)
    {
        if (mWatchedEnemy == enemy)
        {
            mWatchedEnemy = null;
            IsWatching = false;
        }
    }
}
