using UnityEngine;

/// <summary>
/// The logical buttons and steering axis that menus and gameplay read each frame.
/// </summary>
public class ButtonMgr : MonoBehaviour
{
    public static ButtonMgr Inst;

    public class Button
    {
        public bool IsPressed;
        public bool IsJustPressed;
        public bool doubleTapSucceded;
        public bool doubleTapFailed;
        public bool maybeDoubleTapStarted;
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

    void Awake()
    {
        Inst = this;
    }
}
