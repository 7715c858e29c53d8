/*
 * Runs the demo's stage cycle. Each Stage groups a scenario and its UI, only one stage is active
 * at a time, and holding the okay gesture advances to the next StageTitle, wrapping at the end.
 * With a shock-wave effect set, the switch waits for the effect's finished event before activating
 * the new stage; otherwise the new stage is activated at once.
 */
using System.Collections.Generic;
using static DetectedGesture;
using UnityEngine;

public class TotalManager_MiteZoPlusDemo : MonoBehaviour
{
    public static TotalManager_MiteZoPlusDemo Instance = null;

    private float m_FirstTapBackTime = 0.0f;
    private float m_AverageDeltaTime = 0.0f;

    [System.Serializable]
    public class Stage
    {
        public GameObject Scenario;
        public GameObject UI;
        public List<GestureTitle> ValidGestureTitles;

        public void Active(bool flag)
        {
            if (Scenario != null)
                Scenario.SetActive(flag);

            if (UI != null)
                UI.SetActive(flag);

            // Audio plays only when activating, so one switch sounds once even though the other
            // stages are deactivated in the same pass.
            if (flag && TotalManager_MiteZoPlusDemo.Instance.StageSwitchAudio != null)
                TotalManager_MiteZoPlusDemo.Instance.StageSwitchAudio.Play();
        }
    }

    public enum StageTitle
    {
        Valentine = 0,
        NewYear,
        Christmas,
        Thanksgiving
    }


    public Stage[] StageArray;
    public StageTitle CurrentStage = StageTitle.Valentine;

    public AudioSource StageSwitchAudio = null;
    public CameraFilterPack_Distortion_ShockWaveManual StageSwitchEffect = null;

    // When some gesture triggers some interaction, switch to the current stage

    // for assistant
    private float m_GestureBeganTime = 0.0f;
    private bool m_GestureJustTriggered = false;

    private GestureTitle m_Gesture_ChangeStage = GestureTitle.okay;
    private float m_TimeThreshold = 1.0f;

    public TotalManager_MiteZoPlusDemo()
    {
        Instance = this;
    }

    private void Awake()
    {
        // A target of -1 with vSync off lets the platform pick its default frame rate; NeverSleep
        // keeps the screen from dimming during the demo.
        _LockFPS(-1);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Add callbacks
        GarviNiaColorGesture.OnGestureProcessed += GestureProcessedCallback;
        CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished += EffectFinishedCallback;
    }

    private void OnDestroy()
    {
        GarviNiaColorGesture.OnGestureProcessed -= GestureProcessedCallback;
        CameraFilterPack_Distortion_ShockWaveManual.OnEffectFinished -= EffectFinishedCallback;
    }

    void Start()
    {
        _ActiveStage(CurrentStage);

        _InitValidGestureTitles();
    }

    private void _InitValidGestureTitles()
    {
        for(int i = 0; i < StageArray.Length; ++i)
        {
            // Appends the gesture of every interaction of each GestureObject under the stage's
            // scenario, so a title used by several interactions appears several times. Scenario
            // and ValidGestureTitles must not be null.
            GestureObject[] gestureAssets = StageArray[i].Scenario.GetComponentsInChildren<GestureObject>();

            for(int j = 0; j < gestureAssets.Length; ++j)
            {
                for(int k = 0; k < gestureAssets[j].AllInteractions.Count; ++k)
                {
                    GestureTitle gestureTitle = gestureAssets[j].AllInteractions[k].Gesture;
                    StageArray[i].ValidGestureTitles.Add(gestureTitle);
                }
            }
        }
    }

    private void _LockFPS(int fps)
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = fps;
    }

    // Update is called once per frame
    void Update()
    {
        if (_DetectExit())
        {
            Application.Quit();
        }
    }

    public void GestureProcessedCallback()
    {
        if (!isActiveAndEnabled)
            return;

        // The okay gesture must be held with confidence of at least 0.5 for more than
        // m_TimeThreshold. Any other callback resets the start time, so a hold beginning just
        // after 10.0 s fires on the first callback after 11.0 s.
        if (GarviNiaColorGesture.FirstGesture.Exists
            && GarviNiaColorGesture.FirstGesture.Title == m_Gesture_ChangeStage
            && GarviNiaColorGesture.FirstGesture.Confidence >= 0.5f)
        {
            if ((Time.time - m_GestureBeganTime) > m_TimeThreshold && !m_GestureJustTriggered)
            {
                _SwitchStage();
            }
        }
        else
        {
            m_GestureBeganTime = Time.time;
            // Ready for next trigger
            if (GarviNiaColorGesture.FirstGesture.Exists
                && GarviNiaColorGesture.FirstGesture.Title != m_Gesture_ChangeStage)
            {
                // Only a visible, different gesture re-arms switching; a missing hand or a
                // low-confidence okay resets the timer but keeps the lock.
                m_GestureJustTriggered = false;
            }
        }
    }

    private void _SwitchStage()
    {
        // Add the CurrentStage first
        CurrentStage += 1;

        // Then we judge it
        int totalStages = System.Enum.GetValues(typeof(StageTitle)).Length;

        // Wraps past the last enum value: with four titles, Thanksgiving (3) plus one is 4, which
        // returns to Valentine. StageArray needs one entry per title, in enum order.
        if (CurrentStage >= (StageTitle)totalStages)
        {
            CurrentStage = StageTitle.Valentine;
        }

        if (TotalManager_MiteZoPlusDemo.Instance.StageSwitchEffect != null)
            TotalManager_MiteZoPlusDemo.Instance.StageSwitchEffect.TriggerOnce();
        else
            _ActiveStage(CurrentStage);

        m_GestureJustTriggered = true;
    }

    private void _ActiveStage(StageTitle stage)
    {
        StageArray[(int)stage].Active(true);

        for(int i = 0; i < StageArray.Length; ++i)
        {
            if(i != (int)stage)
                StageArray[i].Active(false);
        }
    }

    private void EffectFinishedCallback()
    {
        if (!isActiveAndEnabled)
            return;

        // Completes a switch started with the effect; CurrentStage was already advanced in
        // _SwitchStage.
        _ActiveStage(CurrentStage);
    }

    private void _PrintFPS()
    {
        if (m_AverageDeltaTime != 0.0f)
        {
            // Exponential moving average that weights the new frame by 0.1: an average of 0.02 s
            // and a 0.03 s frame give 0.021 s, about 47.6 fps. The first call only seeds it.
            m_AverageDeltaTime = m_AverageDeltaTime * 0.9f + Time.deltaTime * 0.1f;
            Debug.Log("fps: " + 1.0f / m_AverageDeltaTime);
        }
        else
            m_AverageDeltaTime = Time.deltaTime;
    }

    // On pressing the back button twice within a second, exit the app.
    private bool _DetectExit()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android the back button arrives as KeyCode.Escape.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // m_FirstTapBackTime starts at 0, so a single press within the first second after
                // startup already quits.
                if (Time.time - m_FirstTapBackTime < 1.0f)
                    return true;

                m_FirstTapBackTime = Time.time;
            }
            return false;
        }
        else
            return false;
    }
}
