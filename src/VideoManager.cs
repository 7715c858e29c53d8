/*
 * Records the screen on Android through the recorder library. A tap while idle starts a three-step
 * countdown, after which CountingDownManager calls TriggerStartingVideoRecording; a tap while
 * recording stops at once. The static recording flag is set only by the recorder's started and
 * stopped events, which also pass it to the Android bridge. ButtonMediaController reads it through
 * InVideoRecording.
 */
using UnityEngine;

public class VideoManager : MonoBehaviour
{
    public static VideoManager Instance = null;
    private AndroidJavaObject m_UnityAndroidBridge = null;
    private Camera m_MainCamera= null;

    /// <summary>
    /// Static, so it is shared by every instance and read through the static property.
    /// </summary>
    private static bool m_InVideoRecording = false;
    private bool m_NotTriggered = true;

    private int m_VideoRecordingCountingDownTime = 3;

    public AudioSource ButtonAudioSource;

    public VideoManager()
    {
        Instance = this;
    }

    public static bool InVideoRecording
    {
        get { return m_InVideoRecording; }
    }

    // Use this for initialization
    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            m_UnityAndroidBridge = GarviNiaColorGesture.UnityAndroidBridge;
            m_MainCamera = Camera.main;
        }
        else
        {
            // Disabled components never receive Start, so on other platforms the recorder events
            // are never subscribed.
            enabled = false;
        }
    }

    // Use this for initialization
    void Start()
    {
        cn.sharerec.ShareREC.OnRecorderStartedHandler += ShareREC_OnStartREC;
        cn.sharerec.ShareREC.OnRecorderStoppedHandler += ShareREC_OnStopRec;
    }

    void OnDestroy()
    {
        cn.sharerec.ShareREC.OnRecorderStartedHandler -= ShareREC_OnStartREC;
        cn.sharerec.ShareREC.OnRecorderStoppedHandler -= ShareREC_OnStopRec;
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// While recording, a tap stops it. Otherwise m_NotTriggered blocks another countdown until
    /// recording actually starts or the recorder refuses to start.
    /// </summary>
    public void OnTriggered()
    {
        if (m_InVideoRecording)
        {
            if(!ButtonAudioSource.isPlaying)
                ButtonAudioSource.Play();

            _StopRecordingVideo();
        }
        else if (m_NotTriggered)
        {
            m_NotTriggered = false;
            CountingDownManager.Instance.StartCountingDown(m_VideoRecordingCountingDownTime);
        }
    }

    public void TriggerStartingVideoRecording()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (m_InVideoRecording)
                return;

            // A refused start returns before UpdateSprite, so the button keeps its current
            // sprites.
            if (!cn.sharerec.ShareREC.CanStart())
            {
                m_NotTriggered = true;
                return;
            }

            if (!ButtonAudioSource.isPlaying)
                ButtonAudioSource.Play();
            _StartRecordingVideo();
        }
    }

    private void _StartRecordingVideo()
    {
        // UpdateSprite runs while InVideoRecording is still false, so the button shows its
        // selected sprite.
        ButtonMediaController.Instance.UpdateSprite();
        cn.sharerec.ShareREC.StartRecorder();
    }

    private void _StopRecordingVideo()
    {
        // Here the flag is still true, so the button goes back to its normal sprites.
        ButtonMediaController.Instance.UpdateSprite();
        cn.sharerec.ShareREC.StopRecorder();
    }

    public void ShareREC_OnStartREC()
    {
        m_InVideoRecording = true;
        m_NotTriggered = true;

        m_UnityAndroidBridge.Call("SetRecordingFlag", new object[] { m_InVideoRecording });
    }

    public void ShareREC_OnStopRec()
    {
        // Ignores a stop event that does not follow a start reported through ShareREC_OnStartREC.
        if (!m_InVideoRecording)
            return;

        try
        {
            long[] videoidArray = cn.sharerec.ShareRECImpl.ListLocalVideos();
            // Assumes the newest video is last in the list; an empty list throws and is caught
            // below, leaving the gallery untouched and no saved toast shown.
            string filePath = cn.sharerec.ShareRECImpl.GetLocalVideoPath(videoidArray[videoidArray.Length - 1]);
            // The gallery refresh, cache clearing and toast happen only when a path was found, and
            // ClearCache runs after the path has been passed to the bridge.
            refreshAndroidGalleryRename(filePath);
            cn.sharerec.ShareREC.ClearCache();
            GarviNiaColorGesture.Instance.MakeAndroidToast("Video saved to " + GarviNiaColorGesture.Instance.GetVideoSavedDirectory(), true);
        }
        catch (System.Exception e)
        {
            Debug.Log("Error of Recorded IDs: " + e.Message);
        }

        // Cleared even when the lookup failed, so the next tap starts a new countdown instead of
        // stopping.
        m_InVideoRecording = false;
        m_UnityAndroidBridge.Call("SetRecordingFlag", new object[] { m_InVideoRecording });
    }

    private void refreshAndroidGalleryRename(string fileSavedLocation)
    {
        m_UnityAndroidBridge.Call("RefreshGalleryRename", new object[] { fileSavedLocation });
    }
}
