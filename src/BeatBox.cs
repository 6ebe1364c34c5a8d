/*
 * Wraps the AnimationPlayer found among the object's children so other code can set its time
 * scale, pause it, play the transform clip and drive its real-time update.
 */
using UnityEngine;

// Note that this is redundant and only exists to make the timeScale usable
public class BeatBox : MonoBehaviour {
    private AnimationPlayer mPlayer;
    private void Awake() {
        mPlayer = GetComponentInChildren<AnimationPlayer>();
    }

    public void Transform() {
        mPlayer.SetTo("transform", false);
    }

    public void SetTimeScale(float scale, bool stop) {
        if (stop) {
            if (mPlayer.timeScale != 0) {
                ClipState state = mPlayer.CurrentState as ClipState;
                // With stop set, time freezes only when there is no clip state or the playback
                // position modulo clip length is under 0.1, near a loop boundary; otherwise the
                // given scale applies, and a later call checks again.
                if (state == null || state.GetCurrentTime() % state.clip.length < 0.1f) {
                    mPlayer.timeScale = 0;
                } else {
                    mPlayer.timeScale = scale;
                }
            }
        } else {
            mPlayer.timeScale = scale;
        }
    }

    public void PauseAnimation(bool pause) {
        if (pause) {
            mPlayer.Pause();
        } else {
            mPlayer.Unpause();
        }
    }

    public void RealTimeUpdate() {
        mPlayer.RealTimeUpdate();
    }
}
