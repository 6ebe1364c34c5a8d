using UnityEngine;

/// <summary>
/// The in-game HUD: energy, Z count and combos, score, game time, progress and a watched enemy's
/// energy bar. State only; running out of energy ends the level as failed.
/// </summary>
public class HudUI : MonoBehaviour
{
    public static HudUI Inst;

    private const int kPointsPerZ = 10;
    private const float kHitFadeTime = 0.5f;

    public float zEnergy = 1f;
    public int collectedZCount;
    public int extraScore;
    public float gameTime;
    public float progress;
    public float hitFade;
    public bool IsWatching;

    private bool mGameTimePaused;
    private Enemy mWatchedEnemy;
    private string mEnergyBarSpriteName;

    /// <summary>
    /// Each collected Z is worth kPointsPerZ; extraScore holds the bonuses (enemies, rings, notes).
    /// </summary>
    public int score
    {
        get { return collectedZCount * kPointsPerZ + extraScore; }
    }

    void Awake()
    {
        Inst = this;
    }

    void Start()
    {
        UpdateMgr.Inst.postCollisionUpdate += OnUpdate;
    }

    void OnDestroy()
    {
        if (UpdateMgr.Inst != null)
        {
            UpdateMgr.Inst.postCollisionUpdate -= OnUpdate;
        }
        if (Inst == this)
        {
            Inst = null;
        }
    }

    /// <summary>
    /// Runs on unpaused frames: the hit fade clears on real time, game time counts on the game
    /// clock during play unless a level event has paused it.
    /// </summary>
    private void OnUpdate()
    {
        hitFade = Mathf.Max(0f, hitFade - UpdateMgr.Inst.unscaledDeltaTime / kHitFadeTime);
        if (!mGameTimePaused && GameFlowMgr.Inst != null && GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.GamePlay)
        {
            gameTime += UpdateMgr.Inst.deltaTime;
        }
    }

    public float QueryEnergy()
    {
        return zEnergy;
    }

    public void GainEnergy(float amount, bool showEffect = true)
    {
        zEnergy = Mathf.Clamp01(zEnergy + amount);
    }

    /// <summary>
    /// Returns the energy actually lost.
    /// </summary>
    public float LoseEnergy(float amount)
    {
        float lost = Mathf.Clamp(amount, 0f, zEnergy);
        zEnergy -= lost;
        if (lost > 0f)
        {
            hitFade = 1f;
        }
        if (zEnergy <= 0f && GameFlowMgr.Inst != null)
        {
            GameFlowMgr.Inst.EndGame(false);
        }
        return lost;
    }

    public void CancelHitFade()
    {
        hitFade = 0f;
    }

    public void IncrementZCount(int count)
    {
        collectedZCount += count;
    }

    /// <summary>
    /// The combo count and its notice belong to TutorialUI.
    /// </summary>
    public void IncrementCombos(Vector3 position)
    {
        if (TutorialUI.Inst != null)
        {
            TutorialUI.Inst.IncrementCombos(position);
        }
    }

    public void PauseGameTimeCount(bool pause)
    {
        mGameTimePaused = pause;
    }

    public void SetProgress(float progress)
    {
        this.progress = progress;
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
