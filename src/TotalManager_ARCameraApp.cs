/*
 * Runs an AR camera app that cycles through a list of enabled stages, each a pair of scenario and
 * UI objects, when a chosen hand gesture is held, and animates a collapsible instruction overlay
 * for the current stage. Awake subscribes to the gesture-processed and shock-wave-finished events
 * and sets the frame rate, and Start then builds the enabled stage list, activates its first
 * entry, collapses its instruction and fades out a welcome image. A stage switch advances the
 * index at once, but with a shock-wave effect assigned the new stage is only activated when that
 * effect reports it has finished. The instruction methods share m_CurrentInstruction and
 * m_IsInstructionMoving, and they store each overlay's expanded size in its GameObject name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using PELTARO;

public class TotalManager_ARCameraApp : MonoBehaviour {
    //-- fake singleton
    public static  TotalManager_ARCameraApp Instance = null;

    /// <summary>
    /// Instance is set at construction so that Stage.Active can reach the manager without a scene
    /// lookup; the most recently constructed component wins.
    /// </summary>
    public TotalManager_ARCameraApp() {
        Instance = this;
    }

    //-- user defined variables -------------------------------------------------
    public static bool          IsLowEndDevice       = false;
    /// <summary>
    /// Time of the last back press that did not exit; a second press less than one second later
    /// quits.
    /// </summary>
    private float                m_FirstTapBackTime  = 0;

    //deltatime低通
    float m_AverageDeltaTime = 0;

    //-- stage data structure ----------------------------------------------------
    [System.Serializable]
    public class Stage {
        public string Name;
        public bool Enabled;
        public GameObject Scenario;
        public GameObject UI;
        public RectTransform Instructions;

        /// <summary>
        /// Filled by _InitValidGestureTitles with every interaction gesture under Scenario,
        /// duplicates included, so the serialized list must not be null.
        /// </summary>
        public List<DetectedGesture.GestureTitle> ValidGestureTitles;
                                                       
        public Stage(){}

        /// <summary>
        /// Null Scenario or UI parts are skipped; activating also plays the switch sound through
        /// Instance, so Instance must already be set.
        /// </summary>
        public void Active(bool flag) {
            if (Scenario != null) {
                Scenario.SetActive(flag);
            }
            if (UI != null) {
                UI.SetActive(flag);
            }
            if (flag && TotalManager_ARCameraApp.Instance.StageSwitchAudio != null) {
                TotalManager_ARCameraApp.Instance.StageSwitchAudio.Play();
            }
        }
    }
    //-- Stage settings --------------------------------------------------------
    public Stage[]           StageArray;
    /// <summary>
    /// Holds only the StageArray entries marked Enabled, in array order, and m_CurrentStageIndex
    /// indexes this list rather than StageArray. At least one stage must be enabled, since Start
    /// reads element 0.
    /// </summary>
    private List<Stage>     m_EnabledStageList;
    private int             m_CurrentStageIndex = 0;

    //-- audio -----------------------------------------------------------------
    public AudioSource       StageSwitchAudio;

    //-- effect ----------------------------------------------------------------
    public CameraFilterPack_Distortion_ShockWaveManual StageSwitchEffect;


    //-- gesture setting -------------------------------------------------------
    private DetectedGesture.GestureTitle m_Gesture_ChangeStage = DetectedGesture.GestureTitle.okay;
    /// <summary>
    /// Reset on every processed gesture that is not a confident change-stage gesture, so Time.time
    /// minus this value is how long that gesture has been held without a break.
    /// </summary>
    private float m_GestureBeganTime = 0f;
    private float m_TimeThreshold = 1f;
    /// <summary>
    /// Set after a switch and cleared only when a different gesture is detected, so holding the
    /// gesture keeps it from switching again and again.
    /// </summary>
    private bool                               m_GestureJustTriggered         = false;

    //-- welcome para ----------------------------------------------------------
    [SerializeField] GameObject     m_WelcomeMessageObject;

    //-- instruction transform para ---------------------------------------------
    public float                 InstructionExpandDuration;
    public float                 InstructionShrinkDuration;
    public int                   InstructionShrinkWidth;
    public int                   InstructionShrinkHeight;
    public Ease                  InstructionExpandEaseType;
    public Ease                  InstructionShrinkEaseType;
    public float                 InstructionFinalAlpha;
    public Ease                  InstructionAlphaEaseType;
    private RectTransform        m_CurrentInstruction;            //-- Rect is valid only when GameObject is activated
    /// <summary>
    /// While a tween runs, ShowInstruction and HideCurrentInstruction return at once, so
    /// overlapping animations never fight over sizeDelta.
    /// </summary>
    private bool                 m_IsInstructionMoving            = false;
    public  Button               m_InstructionButton;

    /// <summary>
    /// Collapses the current stage's overlay with no animation and records its expanded size in its
    /// name if that is still missing. Example: "Help_1" with an 800x600 rect is renamed
    /// "Help_1_800_600", and with a shrink size of 100x75 the background scale becomes 0.125 by
    /// 0.125.
    /// </summary>
    private void HideCurrentInstructionImmediately() {
        m_CurrentInstruction = m_EnabledStageList[m_CurrentStageIndex].Instructions;
        if (m_CurrentInstruction != null) {
            RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
            CanvasGroup backGroundCanvasGroup = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<CanvasGroup>();
            
            var tokens = m_CurrentInstruction.gameObject.name.Split('_');              //-- name of gameobject follows format: xxx_x_{width}_{height}
            // With a name of any other token count the sizes stay 1, so the background scale
            // equals the shrink width and height.
            float width = 1, height= 1;
            if (tokens.Length == 2) {
                // This must read the rect before sizeDelta is shrunk below, because afterwards the
                // full size survives only in the name that ShowInstruction parses.
                m_CurrentInstruction.gameObject.name = string.Format("{0}_{1}_{2}_{3}", tokens[0], tokens[1], m_CurrentInstruction.rect.width, m_CurrentInstruction.rect.height);
                width = m_CurrentInstruction.rect.width;
                height = m_CurrentInstruction.rect.height;
            }
            else if (tokens.Length == 4) {
                width = float.Parse(tokens[2]);
                height = float.Parse(tokens[3]);
            }

            m_CurrentInstruction.sizeDelta = new Vector2(InstructionShrinkWidth, InstructionShrinkHeight);
            if (backGroundCanvasGroup != null) {
                backGroundCanvasGroup.alpha = 0;
            }
            if (backGroundImageRect != null) {
                // The background is scaled by shrunk size over full size, so it shrinks in
                // proportion to the box.
                float xScale = InstructionShrinkWidth / width;
                float yScale = InstructionShrinkHeight / height;
                backGroundImageRect.localScale = new Vector3(xScale,yScale,1);
            }
            // Clearing this makes the next button click expand the overlay.
            m_CurrentInstruction = null;
            m_IsInstructionMoving = false;
        }
        if (m_InstructionButton != null) {
            m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.disabledSprite;
        }
    }

    //-- Call back functions for Overlay transformation -------------------------
    public delegate void OnTransformComplete();
    /// <summary>
    /// Entry point with no callback, used by the button toggle and by screen taps.
    /// </summary>
    public void HideCurrentInstruction() {
        HideCurrentInstruction(null);
    }
    /// <summary>
    /// When a tween is already running it returns without running the callback. When nothing is
    /// shown the callback runs at once; otherwise it runs after the size tween completes.
    /// </summary>
    private void HideCurrentInstruction(OnTransformComplete callback) {
        if (m_IsInstructionMoving) return;
        if (m_CurrentInstruction != null) { //-- if some instruction is showing, then hide it
            m_IsInstructionMoving = true;
            // The name is encoded here just as in the immediate hide, so a later ShowInstruction
            // finds four tokens.
            var tokens = m_CurrentInstruction.gameObject.name.Split('_');
            if (tokens.Length == 2) {   //-- if not named
                m_CurrentInstruction.gameObject.name = string.Format("{0}_{1}_{2}_{3}", tokens[0], tokens[1], m_CurrentInstruction.rect.width, m_CurrentInstruction.rect.height);
            }
            CanvasGroup backGroundCanvasGroup = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<CanvasGroup>();
            RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();
            // Ratios are taken from the rect before the tween shrinks it.
            float xScale = InstructionShrinkWidth / m_CurrentInstruction.rect.width;
            float yScale = InstructionShrinkHeight / m_CurrentInstruction.rect.height;
            // A local copy lets the lambdas keep working on this rect after m_CurrentInstruction
            // is cleared on completion.
            RectTransform instruction = m_CurrentInstruction;
            DOTween.To(() => instruction.sizeDelta,
                x => instruction.sizeDelta = x, new Vector2(InstructionShrinkWidth, InstructionShrinkHeight), InstructionShrinkDuration).
                SetEase(InstructionShrinkEaseType).
                OnComplete(() => {   //-- since the instruction is hide, set the Rect to null to avoid confusion and extra gesture checking
                    m_IsInstructionMoving = false;
                    m_CurrentInstruction = null;
                    if (callback != null) callback();
                }).
                Play();
            if (backGroundCanvasGroup != null) {
                DOTween.To(() => backGroundCanvasGroup.alpha,
                    x => backGroundCanvasGroup.alpha = x, 0, InstructionShrinkDuration)
                    .SetEase(InstructionAlphaEaseType)
                    .Play();
            }
            if (backGroundImageRect != null) {
                DOTween.To(() => backGroundImageRect.localScale,    //-- background of instruction
                    x => backGroundImageRect.localScale = x, new Vector3(xScale, yScale, 1), InstructionShrinkDuration)
                    .SetEase(InstructionShrinkEaseType)
                    .Play();
            }
        } else {
            if (callback != null) callback();
        }
        if (m_InstructionButton != null) {
            m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.disabledSprite;
        }
    }
    
    /// <summary>
    /// Expands the current stage's overlay to the size stored in its name, so "Help_1_800_600"
    /// grows back to 800x600 while its background fades to full alpha and scale 1. With no
    /// instructions, or a name without four tokens, nothing animates and the callback is never run.
    /// </summary>
    private void ShowInstruction(OnTransformComplete callback) {
        if (m_IsInstructionMoving) return;
        Stage stage = m_EnabledStageList[m_CurrentStageIndex];
        if (stage.Instructions != null) {
            m_CurrentInstruction = stage.Instructions;
            var tokens = m_CurrentInstruction.gameObject.name.Split('_');  //-- name of gameobject follows format: xxx_x_{width}_{height}
            if (tokens.Length != 4) {
                return;
            }
            // float.Parse throws if the stored tokens are not numbers.
            float width = float.Parse(tokens[2]), height = float.Parse(tokens[3]);
            // The moving flag is raised only after parsing succeeds, so an early return above
            // never leaves it stuck.
            m_IsInstructionMoving = true;
            CanvasGroup backGroundCanvasGroup = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<CanvasGroup>();
            RectTransform backGroundImageRect = m_CurrentInstruction.gameObject.transform.GetChild(0).GetComponent<RectTransform>();

            // The alpha and scale tweens run as long as this size tween; only this tween clears the
            // moving flag.
            DOTween.To(() => stage.Instructions.sizeDelta,
                x => stage.Instructions.sizeDelta = x, new Vector2(width, height), InstructionExpandDuration)
                .SetEase(InstructionExpandEaseType)
                .OnComplete(() => {
                    m_IsInstructionMoving = false;
                    if (callback != null) callback();
                })
                .Play();
            if (backGroundCanvasGroup != null) {
                DOTween.To(() => backGroundCanvasGroup.alpha,
                    x => backGroundCanvasGroup.alpha = x, 1, InstructionExpandDuration)   
                    .SetEase(InstructionAlphaEaseType)
                    .Play();
            }
            if (backGroundImageRect != null) {
                DOTween.To(() => backGroundImageRect.localScale,    //-- background of instruction
                    x => backGroundImageRect.localScale = x, new Vector3(1, 1, 1), InstructionExpandDuration)
                    .SetEase(InstructionExpandEaseType)
                    .Play();
            }
            if (m_InstructionButton != null) {
                m_InstructionButton.GetComponent<Image>().sprite = m_InstructionButton.spriteState.pressedSprite;
            }
        }
    }

    /// <summary>
    /// m_CurrentInstruction stays set until a hide tween completes, so a click during that hide
    /// calls HideCurrentInstruction again, which returns because of the moving flag.
    /// </summary>
    public void OnInstructionButtonClicked() {
        if (m_CurrentInstruction != null) {
            HideCurrentInstruction();   //-- if some instruction is shown, then hide
        } else {
            ShowInstruction(null);
        }
    }

    //-- main methods -----------------------------------------------------------
    void Awake() {
        TickCounter.instance.StartCount("TotalManager_ARCameraApp_Awake");

        // Keeps the screen from dimming while the camera runs.
        Screen.sleepTimeout                  = SleepTimeout.NeverSleep;
        // These static event subscriptions are undone in OnDestroy so the events stop calling this
        // component once it is gone.
        GarviNiaColorGesture.OnGestureProcessed += GestureProcessedCallback;     //-- gesture event subscription
        CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished += EffectFinishedCallback;		

        // processorFrequency is in MHz, so mobile devices under 2200 MHz are capped at 15 fps,
        // while the others get -1, the platform default rate.
        if (Application.isMobilePlatform  && SystemInfo.processorFrequency < 2200) {
            IsLowEndDevice = true;
            Debug.Log("Low end Android device settings enabled.");
        }
        if (IsLowEndDevice)  _LockFPS(15);
        else                        _LockFPS(-1);

        TickCounter.instance.EndCount("TotalManager_ARCameraApp_Awake");        
    }

    void OnDestroy() {
        GarviNiaColorGesture.OnGestureProcessed -= GestureProcessedCallback;
        CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished -= EffectFinishedCallback;
    }

    /// <summary>
    /// The stage list must be built first, since activation, gesture collection and the instruction
    /// collapse all index it.
    /// </summary>
    void Start() {
        TickCounter.instance.StartCount("TotalManager_ARCameraApp_Start");

        // Update stage
        _InitStageList();
        // Index 0 is the first enabled stage, and activating it also plays the switch sound.
        _ActiveStage(m_CurrentStageIndex);

        // Update gesture
        _InitValidGestureTitles();

        // Update instruction
        HideCurrentInstructionImmediately();

        // Show welcome message
        StartCoroutine(_ShowWelcomeMessageThenHide());

        TickCounter.instance.EndCount("TotalManager_ARCameraApp_Start");
    }

    /// <summary>
    /// Every stage in StageArray is deactivated here, disabled ones too, so those never appear.
    /// Instruction objects are made active because their rect is only valid while active, and
    /// HideCurrentInstructionImmediately reads it.
    /// </summary>
    void _InitStageList() {
        m_EnabledStageList = new List<Stage>();
        for (int i = 0; i < StageArray.Length; ++i) {
            if (StageArray[i].Enabled) {
                m_EnabledStageList.Add(StageArray[i]);
            }

            StageArray[i].Active(false);

            if (StageArray[i].Instructions != null) {
                StageArray[i].Instructions.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The image stays opaque for solidTime = 8 - 3 = 5 seconds, then fades over the last 3 seconds
    /// at a rate of 1/3 alpha per second, and is deactivated at 8 seconds.
    /// </summary>
    IEnumerator _ShowWelcomeMessageThenHide() {
        m_WelcomeMessageObject.SetActive(true);
        Image welcomeImage = m_WelcomeMessageObject.GetComponent<Image>();
        float currentTime = Time.time;
        float maximumTime = 8.0f;
        float solidTime = maximumTime - 3.0f;
        float colorAlphaChange = 1.0f / (maximumTime - solidTime);
        //-- awake in solidTime
        yield return new WaitForSeconds(solidTime);
        //-- the phase to turn its alpha to 0
        while (Time.time - currentTime >= solidTime && Time.time - currentTime < maximumTime) {
            yield return new WaitForEndOfFrame();
            // Example: 6.5 seconds after the start, alpha = 1 - (1/3)(6.5 - 5) = 0.5.
            welcomeImage.color = new Color(welcomeImage.color.r, welcomeImage.color.g, welcomeImage.color.b, 1.0f - colorAlphaChange * (Time.time - currentTime - solidTime));
        }
        m_WelcomeMessageObject.SetActive(false);
    }


    /// <summary>
    /// For each enabled stage that has a Scenario, it appends the gesture of each interaction of
    /// each GestureObject found under it.
    /// </summary>
    void _InitValidGestureTitles() {
        for (int i = 0; i < m_EnabledStageList.Count; ++i) {
            if (m_EnabledStageList[i].Scenario == null) continue;
            GestureObject[] gestureObjectList = m_EnabledStageList[i].Scenario.GetComponentsInChildren<GestureObject>();
            for (int j = 0; j < gestureObjectList.Length; ++j) {
                for (int k = 0; k < gestureObjectList[j].AllInteractions.Count; ++k) {
                    DetectedGesture.GestureTitle gestureTitle = gestureObjectList[j].AllInteractions[k].Gesture;
                    m_EnabledStageList[i].ValidGestureTitles.Add(gestureTitle);
                }
            }
        }
    }

    void _LockFPS(int fps) {
        // targetFrameRate has no effect while vSync is on, so vSync is turned off first.
        QualitySettings.vSyncCount           = 0;       //-- basic requirement of setting frame rate
        Application.targetFrameRate          = fps;
    }


    /// <summary>
    /// A single touch that begins outside any UI element collapses the overlay, while taps on UI
    /// such as the instruction button are left to those elements.
    /// </summary>
    void Update() { //-- Android back button
        if (_DetectExit()) {
            Application.Quit();
        }

        //-- in case of image overlay being shown in full screen mode
        if (Input.touchCount == 1) {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
                if (!EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)){
                    HideCurrentInstruction();
                }
            }
        }
    }


    /// <summary>
    /// Example: the okay gesture first appears at t=10.0; calls at 10.4 and 10.9 do nothing, and
    /// the call at 11.05 is over 1 s, so it switches and blocks repeats. A frame with no gesture
    /// resets the timer but keeps the block, so the stage changes again only after some other
    /// gesture has been seen.
    /// </summary>
    public void GestureProcessedCallback() {    //-- callback function, invoked when a gesture has been processed
        if (!isActiveAndEnabled) return;
        if (GarviNiaColorGesture.FirstGesture.Exists && GarviNiaColorGesture.FirstGesture.Title == m_Gesture_ChangeStage 
        && GarviNiaColorGesture.FirstGesture.Confidence >= 0.5f) {
                                     //-- if change stage gesture is last for 1 second, then trigger the stage change to next stage
            if (Time.time - m_GestureBeganTime > m_TimeThreshold && !m_GestureJustTriggered) {
                _SwitchStage();
                
            }
        } else {
            m_GestureBeganTime = Time.time;
            if (GarviNiaColorGesture.FirstGesture.Exists && GarviNiaColorGesture.FirstGesture.Title != m_Gesture_ChangeStage) {   //-- recover the change stage gesture
                m_GestureJustTriggered = false;
            }
        }
    }


    /// <summary>
    /// With one enabled stage the index wraps back to itself and it returns after the first
    /// collapse. Otherwise the second collapse acts on the new stage's overlay, and activation
    /// happens now only when no shock-wave effect is assigned.
    /// </summary>
    void _SwitchStage() {//-- current stage to next stage
        HideCurrentInstructionImmediately();
        //-- cycling update the index
        int currentIndex = m_CurrentStageIndex;
        m_CurrentStageIndex += 1;
        if (m_CurrentStageIndex >= m_EnabledStageList.Count) m_CurrentStageIndex = 0;
        if (currentIndex == m_CurrentStageIndex) return;

        HideCurrentInstructionImmediately();

        if (TotalManager_ARCameraApp.Instance.StageSwitchEffect != null) {
            TotalManager_ARCameraApp.Instance.StageSwitchEffect.TriggerOnce();
        } else {
            _ActiveStage(m_CurrentStageIndex);
        }
        m_GestureJustTriggered = true;
       }

    /// <summary>
    /// The target stage is activated before the others are deactivated, and only the target plays
    /// the switch sound.
    /// </summary>
    void _ActiveStage(int stage) {
        m_EnabledStageList[stage].Active(true);
        for (int i = 0; i < m_EnabledStageList.Count; ++i) {
            if (i != stage) {
                m_EnabledStageList[i].Active(false);
            }
        }
    }


    /// <summary>
    /// Runs when the shock wave ends and activates the index _SwitchStage already advanced, so the
    /// scenario changes only after the effect.
    /// </summary>
    void EffectFinishedCallback() {
        if (!isActiveAndEnabled) return;
        _ActiveStage(m_CurrentStageIndex);
    }

    /// <summary>
    /// Keeps an exponential average of frame time with weight 0.1, seeded by the first deltaTime.
    /// Example: an average of 0.02 and a delta of 0.04 give 0.022, logged as about 45.5 fps.
    /// </summary>
    void _PrintFPS() {
        if (m_AverageDeltaTime != 0f) {
            m_AverageDeltaTime = m_AverageDeltaTime * 0.9f + Time.deltaTime * 0.1f;
            Debug.Log("fps: " + 1f/m_AverageDeltaTime);
        }
        else {
            m_AverageDeltaTime = Time.deltaTime;
        }
    }

    /// <summary>
    /// Only on Android, where Escape is the back key: the first press shows a toast and records the
    /// time, and a second press within one second returns true. Because the stored time starts at
    /// 0, a press within the first second after launch exits at once.
    /// </summary>
    bool _DetectExit() {
        if (Application.platform == RuntimePlatform.Android) {
            //Escape on android means back key
            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (Time.time - m_FirstTapBackTime < 1.0f) {
                    return true;
                } else {
                    GarviNiaColorGesture.Instance.MakeAndroidToast("Double tap back button to exit.", true);
                    m_FirstTapBackTime = Time.time;
                }
            }
            return false;
        }
        return false;
    }


}//-- end of TotalManager_ARCameraApp.cs
