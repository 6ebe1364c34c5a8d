using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The logical buttons and steering axis that menus and gameplay read each frame, from the keys,
/// the touches of the chosen control scheme and the tilt.
/// </summary>
public class ButtonMgr : MonoBehaviour
{
    public static ButtonMgr Inst;

    /// <summary>
    /// A second press this soon after the first is a double tap.
    /// </summary>
    private const float kDoubleTapTime = 0.25f;

    /// <summary>
    /// Sideways tilt (acceleration x) that steers fully.
    /// </summary>
    private const float kFullTilt = 0.5f;

    public class Button
    {
        public bool IsPressed;
        public bool IsJustPressed;
        public bool doubleTapSucceded;
        public bool doubleTapFailed;
        public bool maybeDoubleTapStarted;

        private float mTapTime;

        /// <summary>
        /// A press opens the double-tap window: a second press inside it succeeds, its end fails.
        /// Both results last one frame.
        /// </summary>
        internal void Set(bool pressed, float dt)
        {
            IsJustPressed = pressed && !IsPressed;
            IsPressed = pressed;
            doubleTapSucceded = false;
            doubleTapFailed = false;
            if (maybeDoubleTapStarted)
            {
                mTapTime += dt;
                if (IsJustPressed)
                {
                    doubleTapSucceded = true;
                    maybeDoubleTapStarted = false;
                }
                else if (mTapTime > kDoubleTapTime)
                {
                    doubleTapFailed = true;
                    maybeDoubleTapStarted = false;
                }
            }
            else if (IsJustPressed)
            {
                maybeDoubleTapStarted = true;
                mTapTime = 0f;
            }
        }
    }

    public Button confirmButton = new Button();
    public Button cancelButton = new Button();
    public Button pauseButton = new Button();
    public Button pageLeftButton = new Button();
    public Button pageRightButton = new Button();
    public Button leftButton = new Button();
    public Button rightButton = new Button();
    public Button leftRollButton = new Button();
    public Button rightRollButton = new Button();
    public Button shootButton = new Button();
    public Button bombButton = new Button();
    public Button switchWeaponButton = new Button();
    public Button switchBombButton = new Button();
    public Button selectWeapon1Button = new Button();
    public Button selectWeapon2Button = new Button();
    public Button selectWeapon3Button = new Button();
    public Button selectBomb1Button = new Button();
    public Button selectBomb2Button = new Button();
    public Button selectBomb3Button = new Button();

    public float xAxis;
    public bool ConfirmedHasNavigationKeyboard;

    private KeyValuePair<Button, KeyCode[]>[] mKeyMap;
    private HashSet<Button> mTouched = new HashSet<Button>();

    void Awake()
    {
        Inst = this;
        mKeyMap = new KeyValuePair<Button, KeyCode[]>[]
        {
            Keys(confirmButton, KeyCode.Return),
            Keys(cancelButton, KeyCode.Escape),
            Keys(pauseButton, KeyCode.P),
            Keys(pageLeftButton, KeyCode.PageUp),
            Keys(pageRightButton, KeyCode.PageDown),
            Keys(leftButton, KeyCode.LeftArrow, KeyCode.A),
            Keys(rightButton, KeyCode.RightArrow, KeyCode.D),
            Keys(leftRollButton, KeyCode.Q),
            Keys(rightRollButton, KeyCode.E),
            Keys(shootButton, KeyCode.Space),
            Keys(bombButton, KeyCode.B),
            Keys(switchWeaponButton, KeyCode.C),
            Keys(switchBombButton, KeyCode.V),
            Keys(selectWeapon1Button, KeyCode.Alpha1),
            Keys(selectWeapon2Button, KeyCode.Alpha2),
            Keys(selectWeapon3Button, KeyCode.Alpha3),
            Keys(selectBomb1Button, KeyCode.Alpha4),
            Keys(selectBomb2Button, KeyCode.Alpha5),
            Keys(selectBomb3Button, KeyCode.Alpha6),
        };
    }

    private static KeyValuePair<Button, KeyCode[]> Keys(Button button, params KeyCode[] keys)
    {
        return new KeyValuePair<Button, KeyCode[]>(button, keys);
    }

    void Update()
    {
        ControlScheme scheme = Options.Inst != null ? Options.Inst.controlScheme : ControlScheme.VirtualGamePad;
        float slide = ReadTouches(scheme);

        foreach (KeyValuePair<Button, KeyCode[]> entry in mKeyMap)
        {
            bool pressed = false;
            foreach (KeyCode key in entry.Value)
            {
                pressed |= Input.GetKey(key) || Input.GetKeyDown(key);
            }
            ConfirmedHasNavigationKeyboard |= pressed;
            entry.Key.Set(pressed || mTouched.Contains(entry.Key), Time.deltaTime);
        }

        xAxis = (rightButton.IsPressed ? 1f : 0f) - (leftButton.IsPressed ? 1f : 0f);
        Jack jack = Jack.Inst;
        if (xAxis == 0f && scheme == ControlScheme.TouchSlide && !float.IsNaN(slide))
        {
            xAxis = slide;
            if (jack != null)
            {
                jack.usingSliderThisFrame = true;
            }
        }
        else if (xAxis == 0f && scheme == ControlScheme.Accelerometer)
        {
            xAxis = Mathf.Clamp(Input.acceleration.x / kFullTilt, -1f, 1f);
            if (jack != null)
            {
                jack.usingAccelerometerThisFrame = true;
            }
        }
    }

    /// <summary>
    /// The on-screen controls, live only while a level is in play: the pause button in the top-left
    /// corner (a tenth of the width, the top 15%); otherwise the right half of the screen
    /// shoots (with tilt steering, the whole screen does). On the left half the game pad has left
    /// (first quarter) and right (second quarter); the slider returns -1..1 across it, or NaN.
    /// </summary>
    private float ReadTouches(ControlScheme scheme)
    {
        mTouched.Clear();
        float slide = float.NaN;
        GameFlowMgr flow = GameFlowMgr.Inst;
        if (flow == null || flow.GetStatus() != GameFlowMgr.Status.GamePlay || flow.customSequence != null)
        {
            return slide;
        }
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                continue;
            }
            float x = touch.position.x / Screen.width;
            if (x < 0.1f && touch.position.y / Screen.height > 0.85f)
            {
                mTouched.Add(pauseButton);
            }
            else if (x >= 0.5f || scheme == ControlScheme.Accelerometer)
            {
                mTouched.Add(shootButton);
            }
            else if (scheme == ControlScheme.TouchSlide)
            {
                slide = Mathf.Clamp(x * 4f - 1f, -1f, 1f);
            }
            else
            {
                mTouched.Add(x < 0.25f ? leftButton : rightButton);
            }
        }
        return slide;
    }
}
