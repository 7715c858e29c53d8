/*
 * Routes the capture button's click to PhotoManager or VideoManager according to a static function
 * mode; both of those start a countdown through CountingDownManager. CountingDownManager reads the
 * same mode when its countdown ends. VideoManager calls UpdateSprite just before starting or
 * stopping the recorder.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Button))]
[RequireComponent(typeof(UnityEngine.UI.Image))]
public class ButtonMediaController : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently constructed component; VideoManager reaches UpdateSprite through
    /// it.
    /// </summary>
    public static ButtonMediaController Instance = null;
    private UnityEngine.UI.Button m_Button = null;
    private UnityEngine.UI.Image m_Image = null;

    public enum FunctionMode
    {
        Photo = 0,
        Video
    }

    // Modify this mode to switch buttons
    private static FunctionMode m_FunctionMode = FunctionMode.Video;

    [SerializeField]
    private Sprite m_SpriteNormal = null;
    [SerializeField]
    private Sprite m_SpritePressed = null;
    [SerializeField]
    private Sprite m_SpriteSelected = null;

    public static FunctionMode CurrentFunctionMode { get { return m_FunctionMode; } }

    public ButtonMediaController()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        m_Button = GetComponent<UnityEngine.UI.Button>();
        m_Image = GetComponent<UnityEngine.UI.Image>();
        m_Image.sprite = m_SpriteNormal;

        // SpriteState is a struct returned by value, so the change only takes effect once the
        // edited copy is assigned back.
        UnityEngine.UI.SpriteState state = m_Button.spriteState;
        state.pressedSprite = m_SpritePressed;
        m_Button.spriteState = state;
    }

    public void OnButtonClicked()
    {
        switch (m_FunctionMode)
        {
            case FunctionMode.Photo:
                {
                    PhotoManager.Instance.OnTriggered();
                    break;
                }
            case FunctionMode.Video:
                {
                    VideoManager.Instance.OnTriggered();
                    break;
                }
        }
    }

    public void UpdateSprite()
    {
        switch (m_FunctionMode)
        {
            // Photo mode keeps whatever sprites Start installed.
            case FunctionMode.Photo:
                break;
            case FunctionMode.Video:
                {
                    // The flag still holds the old state here. True means recording is about to
                    // stop, so the normal look returns. False means it is about to start, so the
                    // selected sprite is used both at rest and when pressed.
                    if (VideoManager.InVideoRecording)
                    {
                        m_Image.sprite = m_SpriteNormal;
                        UnityEngine.UI.SpriteState state = m_Button.spriteState;
                        state.pressedSprite = m_SpritePressed;
                        m_Button.spriteState = state;
                    }
                    else
                    {
                        m_Image.sprite = m_SpriteSelected;
                        UnityEngine.UI.SpriteState state = m_Button.spriteState;
                        state.pressedSprite = m_SpriteSelected;
                        m_Button.spriteState = state;
                    }

                    break;
                }
        }
    }
}
