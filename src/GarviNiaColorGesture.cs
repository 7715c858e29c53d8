/*
 * Bridges Unity to an Android Java object that runs the gesture detection and offers gallery,
 * toast and file helpers. Awake creates that object on Android; once
 * _ColorGestureJavaCreationFinished runs it sets the camera side, fills three gesture slots and
 * stores the resolution the algorithm wants, and only then does Update proceed on mobile. Each
 * frame it refreshes CameraImage's buffer when the Java side reports it is idle, reads up to three
 * gestures into the shared static list, maps their positions to screen pixels and raises
 * OnGestureProcessed. In the editor, an active GestureDataSimulator supplies the gesture data
 * instead.
 */
using System;
using System.Collections;
using UnityEngine;
using PELTARO;
using UnityEngine.UI;
using System.Collections.Generic;

public class GarviNiaColorGesture : MonoBehaviour {
    public delegate void GestureProcessed();

    // events
    public static event GestureProcessed OnGestureProcessed;

    // Singleton
    public static GarviNiaColorGesture Instance = null;

    public static AndroidJavaObject UnityAndroidBridge {
        get {
            return m_ColorGesture;
        }
    }

    public static List<DetectedGesture> GestureList {
        get {
            return m_GestureList;
        }
    }

    /// <summary>
    /// These three accessors throw ArgumentOutOfRangeException until three slots have been added,
    /// either by _ColorGestureJavaCreationFinished or by the editor simulator path.
    /// </summary>
    public static DetectedGesture FirstGesture {
        get {
            return m_GestureList[0];
        }
    }

    public static DetectedGesture SecondGesture {
        get {
            return m_GestureList[1];
        }
    }

    public static DetectedGesture ThirdGesture {
        get {
            return m_GestureList[2];
        }
    }

    private AndroidJavaClass m_UnityClass;
    private AndroidJavaObject m_UnityActivity;
    private AndroidJavaObject m_UnityContext;

    private static AndroidJavaObject m_ColorGesture;

    /// <summary>
    /// Replaced by the pair returned from GetDesiredResolution once the Java object is ready.
    /// </summary>
    private int [] m_AlgorithmImageResolution = { 1, 1 };
    /// <summary>
    /// CameraImage.Awake copies whatever these hold when it runs to size its webcam texture and
    /// byte buffer.
    /// </summary>
    public static int AlgoImageWidth = 1280;
    public static int AlgoImageHeight = 720;

    // For processed gesture
    private static List<DetectedGesture> m_GestureList = new List<DetectedGesture> ();

    private int m_LastCount = 0;
    private float m_TouchTime = 0;
    private bool m_InCounting = false;
    private int m_Counter = 0;

    public Text GestureInfoDebug;

    /// <summary>
    /// Read in Awake from CameraImage's local position, which works because CameraImage's
    /// constructor sets its Instance.
    /// </summary>
    public static float CameraImagePositionZ;

    public GarviNiaColorGesture (){
        Instance = this;
    }

    private bool _isColorGestureClassOK = false;

    /// <summary>
    /// Sets _isColorGestureClassOK last, so the mobile Update stays idle until the camera side,
    /// gesture slots and resolution are all in place.
    /// </summary>
    private void _ColorGestureJavaCreationFinished(string message){
        TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_SetUseFrontCamera");
        SetUseFrontCamera (CameraImage.Instance.UseFrontCamera);
        TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_SetUseFrontCamera");

        m_GestureList.Add (new DetectedGesture ());
        m_GestureList.Add (new DetectedGesture ());
        m_GestureList.Add (new DetectedGesture ());

        TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_GetDesiredResolution");
        m_AlgorithmImageResolution = Instance.GetDesiredResolution();
        TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_GetDesiredResolution");

        AlgoImageWidth = m_AlgorithmImageResolution [0];
        AlgoImageHeight = m_AlgorithmImageResolution [1];
        Debug.Log ("DesiredResolution: " + AlgoImageWidth + "," + AlgoImageHeight);

        _isColorGestureClassOK = true;
    }

    void Awake() {
        TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_Total");
        // Outside Android no Java object is created, so the methods below that check
        // m_ColorGesture for null do nothing there.
        CameraImagePositionZ = CameraImage.Instance.transform.localPosition.z;

        if (Application.platform == RuntimePlatform.Android) {
            TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_JavaClass");
            m_UnityClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_JavaClass");

            TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_UnityPlayerActivity");
            m_UnityActivity = m_UnityClass.GetStatic<AndroidJavaObject> ("currentActivity");
            TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_UnityPlayerActivity");

            TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_UnityPlayerContext");
            m_UnityContext = m_UnityActivity.Call<AndroidJavaObject> ("getApplicationContext");
            TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_UnityPlayerContext");

            TickCounter.instance.StartCount ("GarviNiaColorGesture_Awake_ColorGesture");
            m_ColorGesture = new AndroidJavaObject ("com.garvinia.unityandroidbridge.ColorGesture", m_UnityActivity);
            TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_ColorGesture");
        }
        TickCounter.instance.EndCount ("GarviNiaColorGesture_Awake_Total");
    }

    void Update(){
        // On mobile nothing happens until the Java object has finished creating, and on every
        // platform nothing happens until a webcam texture exists.
        if (Application.isMobilePlatform && !_isColorGestureClassOK) {
            return;
        }

        if (!CameraImage.IsCameraImageSet) {
            return;
        }

        if (Application.isMobilePlatform) {
            // A new frame is handed over only when the Java side reports it is not already
            // processing one, but results are read every frame.
            if (!_IsImageInProcess ()) {
                _ProcessImage ();
            }

            _GetHandTrackingResult ();
        } else if (Application.isEditor && GestureDataSimulator.Instance.isActiveAndEnabled) {
            _GetHandTrackingResult ();
        }

    }

    /// <summary>
    /// Asks the Java object to shut down its handler thread when this component is destroyed.
    /// </summary>
    void OnDestroy() {
        Debug.Log ("OnDestroy");
        if (m_ColorGesture != null) {
            m_ColorGesture.Call ("ShutdownHandlerThread");
        }
    }

    public void RefreshAndroidGallery(string fileSavedLocation) {
        m_ColorGesture.Call("refreshGallery", fileSavedLocation);
    }

    public void SaveBitmap(){
        StartCoroutine ("_SaveWebCamTexture");
    }

    public void SetUseFrontCamera(bool useFrontCamera) {
        if (m_ColorGesture != null) {
            m_ColorGesture.Call ("SetUseFrontCamera", useFrontCamera);
        }
    }

    private bool _IsImageInProcess(){
        return m_ColorGesture.Call<bool> ("IfImageInProcess");
    }

    /// <summary>
    /// Each of the three slots is read the same way: a flag for that index, then the full gesture
    /// object only if the flag is set. When the flag is false, only Exists changes, so the other
    /// fields keep the last detected values.
    /// </summary>
    private void _GetHandTrackingResult(){
        if (Application.platform == RuntimePlatform.Android) {
            // First gesture
            m_GestureList [0].Exists = m_ColorGesture.Call<bool> ("GetGestureFlag", 0);
            if (m_GestureList [0].Exists) {
                AndroidJavaObject gestureData = m_ColorGesture.Call<AndroidJavaObject> ("GetDetectedGesture", 0);
                // Enum.Parse throws if the Java name has no matching GestureTitle entry.
                m_GestureList [0].Title 	    = (DetectedGesture.GestureTitle) Enum.Parse (typeof(DetectedGesture.GestureTitle), gestureData.Get<string> ("Name") );
                m_GestureList [0].Confidence 	= gestureData.Get<float> ("Confidence");
                m_GestureList [0].PosFromAlgorithm = gestureData.Get<float[]> ("Position");
                m_GestureList [0].PosInScreen 	= _ToUnityScreen (m_GestureList [0].PosFromAlgorithm);
                m_GestureList [0].Size			= gestureData.Get<float> ("Size");
                // Releases the Java reference created by this frame's GetDetectedGesture call.
                gestureData.Dispose ();
            }

            // Second gesture
            m_GestureList [1].Exists = m_ColorGesture.Call<bool> ("GetGestureFlag", 1);
            if (m_GestureList [1].Exists) {
                AndroidJavaObject gestureData = m_ColorGesture.Call<AndroidJavaObject> ("GetDetectedGesture", 1);
                m_GestureList [1].Title 	    = (DetectedGesture.GestureTitle) Enum.Parse (typeof(DetectedGesture.GestureTitle), gestureData.Get<string> ("Name") );
                m_GestureList [1].Confidence 	= gestureData.Get<float> ("Confidence");
                m_GestureList [1].PosFromAlgorithm = gestureData.Get<float[]> ("Position");
                m_GestureList [1].PosInScreen 	= _ToUnityScreen (m_GestureList [1].PosFromAlgorithm);
                m_GestureList[1].Size			= gestureData.Get<float> ("Size");
                gestureData.Dispose ();
            }

            // Third gesture
            m_GestureList [2].Exists = m_ColorGesture.Call<bool> ("GetGestureFlag", 2);
            if (m_GestureList [2].Exists) {
                AndroidJavaObject gestureData = m_ColorGesture.Call<AndroidJavaObject> ("GetDetectedGesture", 2);
                m_GestureList [2].Title 	    = (DetectedGesture.GestureTitle) Enum.Parse (typeof(DetectedGesture.GestureTitle), gestureData.Get<string> ("Name") );
                m_GestureList [2].Confidence 	= gestureData.Get<float> ("Confidence");
                m_GestureList [2].PosFromAlgorithm = gestureData.Get<float[]> ("Position");
                m_GestureList [2].PosInScreen 	= _ToUnityScreen (m_GestureList [2].PosFromAlgorithm);
                m_GestureList[2].Size			= gestureData.Get<float> ("Size");
                gestureData.Dispose ();
            }

            OnGestureProcessed ();
        } else if (Application.isEditor && GestureDataSimulator.Instance.isActiveAndEnabled) {
            // Creates the three slots on first use, since the Java callback that normally adds
            // them does not run in the editor.
            if (m_GestureList.Count == 0) {
                m_GestureList.Add (new DetectedGesture ());
                m_GestureList.Add (new DetectedGesture ());
                m_GestureList.Add (new DetectedGesture ());
            }

            // Copies each simulated entry into the slot with the same index, updating the other
            // fields only when it exists, like the Android path.
            for (int i = 0; i < GestureDataSimulator.Instance.SimulatedGestureDataArray.Length; i++) {
                m_GestureList [i].Exists = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].Exists;
                if (m_GestureList[i].Exists) {
                    m_GestureList [i].Title = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].Title;
                    m_GestureList [i].Confidence = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].Confidence;
                    m_GestureList [i].PosFromAlgorithm = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].PosFromAlgorithm;
                    m_GestureList [i].PosInScreen = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].PosInScreen;
                    m_GestureList[i].Size = GestureDataSimulator.Instance.SimulatedGestureDataArray [i].Size;
                }
            }

            OnGestureProcessed ();
        }

    }
        
    /// <summary>
    /// True only when the two points are strictly more than 75 units apart.
    /// </summary>
    public static bool IsHandValid(Vector2 pos, Vector2 anotherPos){
        return Vector2.Distance (pos, anotherPos) > 75.0f;
    }

    // x and y both are zero based coordinate
    private Vector2 _ToUnityScreen(float[] pos){
        // Swaps the two components, flips each against the algorithm image size, then scales x to
        // the screen width; the front-camera branch also mirrors y. Example on a 1080x1920 screen
        // with a 1280x720 image: pos {0, 0} flips to (720, 1280), giving x = 0, and y = 1920 for
        // the back camera or y = 0 for the front camera.
        Vector2 result = new Vector2 (pos [1], pos [0]); // x:height, y:width
        Vector2 resultPos = Vector2.zero;

        float maxHeight = AlgoImageHeight;
        float maxWidth = AlgoImageWidth;
        resultPos.x = maxHeight - result.x; // flip to the other axis
        resultPos.y = maxWidth - result.y; // flip to the other axis

        if (CameraImage.Instance.UseFrontCamera) {
            resultPos.x = (Screen.width - (Screen.width * (resultPos.x / maxHeight)));
            // scaledHeight is the height the algorithm image takes when scaled to the screen width.
            // Half the leftover height centers it, and that offset goes negative when the image is
            // taller than the screen. Example: a 1280x720 image on a 1080x1920 screen gives
            // scaledHeight = 1920. The back-camera point {640, 360} maps to x = 1080 - 1080*(360/720) = 540 and
            // y = 1920*(640/1280) + 0 = 960, the screen center.
            float scaledHeight = Screen.width * (maxWidth / maxHeight);
            resultPos.y = (scaledHeight - (scaledHeight * (resultPos.y / maxWidth))) + ((Screen.height - scaledHeight) / 2.0f);
        } else {
            resultPos.x = (Screen.width - (Screen.width * (resultPos.x / maxHeight)));
            float scaledHeight = Screen.width * (maxWidth / maxHeight);
            resultPos.y = (scaledHeight * (resultPos.y / maxWidth)) + ((Screen.height - scaledHeight) / 2.0f);
        }

        return resultPos;
    }

    /// <summary>
    /// Waits until the webcam texture updates in a frame, then one more end of frame, before asking
    /// Java to save a bitmap and passing it the native texture pointer and camera size.
    /// </summary>
    private IEnumerator _SaveWebCamTexture(){
        while (!CameraImage.WebCamTexture.didUpdateThisFrame) {
            yield return new WaitForEndOfFrame ();
        }
        yield return new WaitForEndOfFrame ();
        Debug.Log ("SaveBitmap");
        m_ColorGesture.Call ("SaveBitmap");
        m_ColorGesture.Call ("UpdateImage", CameraImage.Instance.NativeImagePtr.ToInt32 (), 
            CameraImage.CameraImageWidth, CameraImage.CameraImageHeight);
    }

    /// <summary>
    /// Only refreshes CameraImage's unmanaged byte buffer, and only on Android.
    /// </summary>
    private void _ProcessImage() {
        if (Application.platform == RuntimePlatform.Android) {
            CameraImage.Instance.UpdateImage ();
        }
    }

    /// <summary>
    /// Asks Java to load an image file and return a texture pointer, wraps that pointer as an
    /// external texture, then points a new texture at it and shows it on this object's renderer.
    /// </summary>
    private void _ReadTextureFromJava(){
        int width = 680;
        int height = 757;

        Texture2D texture = new Texture2D (width, height, TextureFormat.ARGB32, false);

        int ptr = m_ColorGesture.Call<int> ("loadImageReturnTexturePtr", "/Captures/pig.jpg", width, height);
        Debug.Log ("texture pointer? " + ptr);

        Texture2D tex = Texture2D.CreateExternalTexture (width, height, TextureFormat.ARGB32, false, false, (IntPtr)ptr);

        texture.UpdateExternalTexture (tex.GetNativeTexturePtr ());
        
        gameObject.GetComponent<Renderer> ().material.mainTexture = texture;
    }

    /// <summary>
    /// The Android result comes from the Java object; every other platform gets a fixed 1280 by
    /// 720.
    /// </summary>
    public int[] GetDesiredResolution() {      
        if (Application.platform == RuntimePlatform.Android) {
            return m_ColorGesture.Call<int[]> ("GetDesiredResolution");
        }

        return new int[] {1280, 720};
    }

    /// <summary>
    /// Returns null when no Java object exists, that is, off Android.
    /// </summary>
    public string GetVideoSavedDirectory() {
        if (m_ColorGesture != null) {
            return m_ColorGesture.Call<string> ("GetVideoSavedDirectory");
        }
        return null;
    }

    public void OpenSystemGallery() {
        if (m_ColorGesture != null) {
            m_ColorGesture.Call ("OpenSystemGallery");
        }
    }

    /// <summary>
    /// Does nothing when no Java object exists; isShortToast is passed on to Java unchanged.
    /// </summary>
    public void MakeAndroidToast(string text, bool isShortToast) {
        if (m_ColorGesture != null) {
            m_ColorGesture.Call ("MakeAndroidToast", text, isShortToast);
        }
    }
}
