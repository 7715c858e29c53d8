/*
 * Takes a screenshot after a countdown. OnTriggered starts a three-step countdown, and
 * CountingDownManager calls TriggerStartingTakePhoto when it ends. SavePicture then renders the
 * main camera off-screen, encodes the image as PNG and writes it to the device's camera folder, or
 * to the parent directory in the editor.
 */
using UnityEngine;

public class PhotoManager : MonoBehaviour
{
    public static PhotoManager Instance = null;
    private Camera m_MainCamera = null;
    [SerializeField]
    private AudioClip clip = null;

    // for assistant
    private float m_GestureBeganTime = 0.0f;
    private bool m_GestureJustTriggered = false;
    private bool m_InTakePicture = false;

    private DetectedGesture.GestureTitle m_Gesture_SaveTexture = DetectedGesture.GestureTitle.yeah;
    private float m_TimeThreshold = 0.7f;
    private int m_TakePhotoCountingDownTime = 3;

    public PhotoManager()
    {
        Instance = this;
    }

    // Use this for initialization
    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        m_MainCamera = Camera.main;
    }

    private void SavePicture()
    {
        m_InTakePicture = true;

        AudioSource.PlayClipAtPoint(clip, transform.position);
        // Renders into a screen-sized target with a 24-bit depth buffer. ReadPixels copies from
        // whichever RenderTexture is active, which is why rt is made active before reading.
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        m_MainCamera.targetTexture = rt;
        m_MainCamera.Render();
        Texture2D t2D = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        RenderTexture.active = rt;
        t2D.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        t2D.Apply();

        byte[] bytes = t2D.EncodeToPNG();

        string pathAndroidRootOnDevice = "/storage/emulated/0/DCIM/";

        if (Application.isEditor)
            pathAndroidRootOnDevice = "../";
        string filename;
        try
        {
            if (!System.IO.Directory.Exists(pathAndroidRootOnDevice))
            {
                System.IO.Directory.CreateDirectory(pathAndroidRootOnDevice);
            }
            // Names use the local time to the second, so two shots within one second get the same
            // name and WriteAllBytes replaces the earlier file.
            filename = System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
            System.IO.File.WriteAllBytes(pathAndroidRootOnDevice + filename, bytes);
        }
        finally
        {
            Destroy(t2D);
            // Detach the camera and clear the active render target before destroying rt, so the camera
            // does not keep rendering into a freed texture; done even when writing failed.
            m_MainCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            m_InTakePicture = false;
        }

        // Reached only if writing succeeded: an exception from the try still runs the finally and
        // then leaves the method, which is also why filename is assigned here.
        if (Application.platform == RuntimePlatform.Android)
        {
            GarviNiaColorGesture.Instance.RefreshAndroidGallery(pathAndroidRootOnDevice + filename);
        }
    }

    public void OnTriggered()
    {
        if (m_InTakePicture)
        {
            return;
        }

        CountingDownManager.Instance.StartCountingDown(m_TakePhotoCountingDownTime);
    }

    public void TriggerStartingTakePhoto()
    {
        SavePicture();
    }
}
