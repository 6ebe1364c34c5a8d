/*
 * A note pickup that, when Jack touches it, starts the in-game music if none is playing and a
 * MusicLevel exists. It adds speed, emits particles, gives energy and sometimes score, then flies
 * its rings off while easing toward the player's target joint before unspawning. OnWake caches
 * joints and initial transforms once and registers the collision handler, and OnSleep restores
 * them for reuse. Collected exposes the flag that blocks a second collect.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class MusicNote : ParametricTransform
{
    /// <summary>
    /// Added to Jack's speed on each collect.
    /// </summary>
    public const float speedBoostAmt = 18f;
    /// <summary>
    /// Energy passed to HudUI.GainEnergy on each collect.
    /// </summary>
    public const float healAmt = 0.05f;

    private bool mCollected;

    private Transform mOuterRing;
    private Transform mInnerRing;

    private Vector3 mInitialOuterScale;
    private Vector3 mInitialInnerScale;
    private Vector3 mInitialInnerPos;

    public bool Collected
    {
        get { return mCollected; }
    }

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        if (firstTime)
        {
            Transform root = transform;
            mOuterRing = root.Find("joint1");
            mInnerRing = root.Find("joint2");

            mInitialOuterScale = mOuterRing.localScale;
            mInitialInnerScale = mInnerRing.localScale;
            mInitialInnerPos = mInnerRing.localPosition;

            CollisionBody.SetupCallbacks(this, OnCollision, null);
        }
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (mCollected)
            return;

        // Matches by userData being the Jack instance, not by collision tag.
        if (other.userData == Jack.Inst)
        {
            if (!Jukebox.Inst.IsMusicPlaying() && MusicLevel.Inst != null)
            {
                Jukebox.Inst.PlayMusic("ingame", 0.2f);
            }
         
            UpdateMgr.Inst.StartSequence(this, DoCollect(Jack.Inst.ParametricTransform.target));
        }
    }

    private IEnumerator DoCollect(Transform playerJoint)
    {
        mCollected = true;

        Jack.Inst.speed += speedBoostAmt;
        Jack.Inst.musicNoteParticlesR.Emit();
        Jack.Inst.musicNoteParticlesL.Emit();

        HudUI.Inst.GainEnergy(healAmt);

        // The 20 bonus score is withheld while a tutorial message is showing.
        if (TutorialUI.Inst.MessageShowing == false)
            HudUI.Inst.extraScore += 20;

        Jack.Inst.ResetXTap();
        DisablePlacementStreamDespawn();
        DisableAutoDespawnAtDistance();

        StartManualRender();

        Transform root = transform;
        float dt = UpdateMgr.Inst.deltaTime;

        float duration = 0.16f;

        // A random up-leaning direction: x in [-1, 1], y 1, normalized; x = 1 gives about (0.707,
        // 0.707, 0).
        Vector3 direction = new Vector3(Random.Range(-1f, 1f), 1f, 0f);
        direction.Normalize();

        for (float t = 0f; t < duration; t += dt)
        {
            float progress = t / duration;

            mInnerRing.localScale = (1f - progress * progress) * mInitialInnerScale;
            // The inner ring drifts up to one unit along that direction while both rings shrink by
            // 1 - progress squared; at progress 0.5 they are at 75% scale with offset 0.5.
            mInnerRing.localPosition = mInitialInnerPos + direction * progress;

            mOuterRing.localScale = (1f - progress * progress) * mInitialOuterScale;
            
            root.position = Ease.Towards(root.position + Jack.Inst.WorldDiff, playerJoint.position, 0.985f);

            yield return null;

            dt = UpdateMgr.Inst.deltaTime;
        }

        StopManualRender();
        SpawnMgr.Inst.Unspawn(this);

        yield break;
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        // Reset so the next wake can collect again; scales and inner position return to the values
        // captured on first wake.
        mCollected = false;

        mInnerRing.localScale = mInitialInnerScale;
        mInnerRing.localPosition = mInitialInnerPos;
        mOuterRing.localScale = mInitialOuterScale;
    }
}
