/*
 * Links music speed to Jack's speed and punishes slow play. The Start coroutine waits for Jack,
 * drives the beat box in real time through the menus, transforms it one unscaled second after the
 * Intro begins, and subscribes PostCollisionUpdate once GamePlay starts. Each update then sets the
 * pitch from Jack's speed, pins his idle and target speed to minSpeed, caps his speed at maxSpeed,
 * and deals damage on a fixed interval while he is too slow.
 */
using UnityEngine;
using System.Collections;

public class MusicLevel : MonoBehaviour {
	private const float initialDamageGracePeriod = 5f; 
    private const float damageGracePeriod = 1f; 
    private const float damageInterval = 0.35f; 
    
    [System.NonSerialized]
    public bool stop = false;
    
    private BeatBox mBeatBox;
    
    public float minSpeed = 5f; 
    public float minSpeedForNormalMusic = 24f; 
    public float maxSpeed = 45f; 
    public float damageRate = 0.075f; 

    /// <summary>
    /// Starting at -5 delays the first interval check until 5.35 s into gameplay.
    /// </summary>
    private float timeAccum = -initialDamageGracePeriod;

    public static MusicLevel Inst = null;
    
    private void Awake() { 
        Inst = this; 
    }

    private IEnumerator Start() {
        while (Jack.Inst == null) yield return null;

        mBeatBox = Jack.Inst.SetBeatBox();
        mBeatBox.PauseAnimation(true);
        
        while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.Intro) {
            mBeatBox.RealTimeUpdate();
            yield return null;
        }
        
        float time = 0;
        while (time < 1f) {
            yield return null;
            time += UpdateMgr.Inst.unscaledDeltaTime;
        }
        
        mBeatBox.Transform();

        while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay) {
            mBeatBox.RealTimeUpdate();
            yield return null;
        }

        mBeatBox.PauseAnimation(false);
        UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;

        stop = false;
    }

    private void OnDestroy() {
        UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
    }

    private void PostCollisionUpdate() {
        AudioSource music = Jukebox.Inst.GetCurrentMusic();
        if (music == null) return;

        // Pitch returns to normal whenever gameplay is not running or stop is set.
        if (stop || GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay) {
            music.pitch = 1f;
            return;
        }
        
        // Speed 12 against a threshold of 24 gives pitch 0.5. At or above 24 the pitch is 1.
        float musicPitch = MathUtil.RescaleClamped(Jack.Inst.speed, 0f, minSpeedForNormalMusic, 0f, 1f);

        music.pitch = musicPitch;
        mBeatBox.SetTimeScale(musicPitch, Jack.Inst.speed < minSpeedForNormalMusic);
        Jack.Inst.idleSpeed = minSpeed;
        Jack.Inst.mTargetSpeed = minSpeed;

        if (Jack.Inst.speed > maxSpeed) Jack.Inst.speed = maxSpeed;

        timeAccum += UpdateMgr.Inst.deltaTime;
 
        // While slow, each 0.35 s tick deals 0.075 × 0.35 ≈ 0.026 damage. A check made while fast
        // pushes the next check a further second away, 1.35 s in all.
        if (timeAccum >= damageInterval) {
            timeAccum -= damageInterval;
            if (Jack.Inst.speed < minSpeedForNormalMusic) Jack.Inst.TakeDamage(damageRate*damageInterval);
            else timeAccum -= damageGracePeriod;
        }    
    }
}
