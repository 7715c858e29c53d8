/*
 * Starts the device camera as a WebCamTexture, orients and scales the quad this component sits on,
 * and keeps an unmanaged RGBA byte buffer that UpdateImage fills from the current frame.
 * _StartWebCamera is a coroutine used both for the first start and for restarts from FlipCamera;
 * m_FirstStartup is cleared at its end, so only later runs stop the old texture and wait. When
 * BufferRendering is disabled the quad shows the webcam directly; otherwise NativeImagePtr is
 * stored for BufferRendering to copy from. OnCameraStarted fires once a texture is playing, and
 * OnCameraReadyToFlip fires before a flip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using PELTARO;

public class CameraImage : MonoBehaviour {
    public delegate void CameraReadyToSwitch();
    public delegate void CameraStarted();

    // events
    public static event CameraStarted OnCameraStarted;
    public static event CameraReadyToSwitch OnCameraReadyToFlip;

    public static CameraImage Instance;

    public static WebCamTexture WebCamTexture;
    /// <summary>
    /// Static, so it stays false for every later instance once the first start finishes.
    /// </summary>
    private static bool m_FirstStartup = true;
    public static int CameraImageWidth = 1280;
    public static int CameraImageHeight = 720;

    private WebCamDevice[] m_WebCamDevices;

    public static bool IsCameraImageSet;
    public IntPtr ImagePtr;
    private byte[] m_ImageBytes ;
    public bool UseFrontCamera;
    public IntPtr NativeImagePtr;

    private GCHandle mHandle;
    private IntPtr mHandlePtr;

    public CameraImage (){
        Instance = this;
    }

    /// <summary>
    /// Scales the quad so its projected width matches the screen width. Example: if the quad spans
    /// 540 pixels on a 1080-pixel-wide screen, scaleX is 2 and local X and Z both double, keeping
    /// its proportions.
    /// </summary>
    private void _ResizeToScreen() {
        Renderer rend = GetComponent<Renderer>();

        // > Find the size of the quad in screen space
        Vector3 min = rend.bounds.min;
        Vector3 max = rend.bounds.max;

        Vector3 screenMin = Camera.main.WorldToScreenPoint(min);
        Vector3 screenMax = Camera.main.WorldToScreenPoint(max);

        // Scale by the x-axis to fit the screen width
        float sizeX = (screenMax.x - screenMin.x);
        float scaleX = Screen.width / sizeX ;

        transform.localScale = new Vector3 (transform.localScale.x * scaleX, transform.localScale.y, 
            transform.localScale.z * scaleX);
    }

    void Awake() {
        CameraImageWidth = GarviNiaColorGesture.AlgoImageWidth;
        CameraImageHeight = GarviNiaColorGesture.AlgoImageHeight;

        // Four bytes per pixel, one per Color32 channel; at 1280x720 that is 3,686,400 bytes, and
        // ImagePtr gets an unmanaged block of the same length.
        m_ImageBytes = new byte[CameraImageWidth * CameraImageHeight * 4];
        ImagePtr = Marshal.AllocHGlobal(m_ImageBytes.Length);
        m_WebCamDevices = WebCamTexture.devices;

        StartCoroutine ("_StartWebCamera");
    }

    void Update() {
        SingletonClass<TickCounter>.instance.GetResult ();
        if (WebCamTexture != null) {
            IsCameraImageSet = true;
        } else {
            IsCameraImageSet = false;
        }
    }

    private IEnumerator _StartWebCamera(){
        SingletonClass<TickCounter>.instance.StartCount("_StartWebCamera");
        // Only on a restart: stop the playing texture and poll every 0.5 s until it reports it is
        // no longer playing.
        while (WebCamTexture != null && WebCamTexture.isPlaying && !m_FirstStartup) {            
            WebCamTexture.Stop ();
            yield return new WaitForSeconds (0.5f);
        }
        WebCamTexture = null;

        // Skip startup delay
        if (!m_FirstStartup) {
            yield return new WaitForSeconds (0.5f);
        }

        if (Application.platform == RuntimePlatform.Android) {
            // With two or more devices, index 1 is used for the front camera and index 0 for the
            // back camera.
            if (m_WebCamDevices.Length >= 2) {
                if(WebCamTexture == null) {
                    WebCamTexture = new WebCamTexture (CameraImageWidth, CameraImageHeight);
                }
                if (UseFrontCamera) {
                    WebCamTexture.deviceName = m_WebCamDevices [1].name;
                    // The front camera gets an extra -180 degree X rotation and a negative Z
                    // scale, which mirrors the quad; a width of 1280 gives an X scale of 1.28.
                    transform.localRotation = Quaternion.Euler (-180.0f, -90.0f, 90.0f);       
                    transform.localScale = new Vector3 (CameraImageWidth / 1000.0f, 1.0f, -CameraImageHeight / 1000.0f);
                } else {
                    WebCamTexture.deviceName = m_WebCamDevices [0].name;
                    transform.localRotation = Quaternion.Euler (0.0f, -90.0f, 90.0f);       
                    transform.localScale = new Vector3 (CameraImageWidth / 1000.0f, 1.0f, CameraImageHeight / 1000.0f);
                }

                GarviNiaColorGesture.Instance.SetUseFrontCamera (UseFrontCamera);
            } else if (m_WebCamDevices.Length == 1) {
                if(WebCamTexture == null) {
                    WebCamTexture = new WebCamTexture (CameraImageWidth, CameraImageHeight);
                }
                UseFrontCamera = false;
                WebCamTexture.deviceName = m_WebCamDevices [0].name;
                transform.localRotation = Quaternion.Euler (0.0f, -90.0f, 90.0f);       
                transform.localScale = new Vector3 (CameraImageWidth / 1000.0f, 1.0f, CameraImageHeight / 1000.0f);

                GarviNiaColorGesture.Instance.SetUseFrontCamera (UseFrontCamera);
            }
        } else { // Desktop platform  
            
            if (WebCamTexture == null) {
                WebCamTexture = new WebCamTexture (CameraImageWidth, CameraImageHeight);
            }
            
            WebCamTexture.deviceName = m_WebCamDevices [0].name;
            transform.localRotation = Quaternion.Euler (-270.0f, -90.0f, 90.0f);
        }
      
       _ResizeToScreen();

        // If Android reports no devices, no texture was created, so nothing plays and
        // OnCameraStarted is not raised.
        if (WebCamTexture != null) {
            WebCamTexture.Play ();

            Debug.Log ("BufferRendering.Enabled: " + BufferRendering.Enabled);
            if (!BufferRendering.Enabled) {
                GetComponent<Renderer> ().material.mainTexture = WebCamTexture;
            } else {
                NativeImagePtr = WebCamTexture.GetNativeTexturePtr ();
            }
            Debug.Log ("WebCamTexture: " + WebCamTexture.width + "," + WebCamTexture.height);

            // On the first start this wait is skipped and the event fires right after Play; on a
            // restart it waits in 0.5 s steps until the camera is playing.
            while (!WebCamTexture.isPlaying && !m_FirstStartup ) {
                yield return new WaitForSeconds (0.5f);
            }
            if (OnCameraStarted != null) {
                OnCameraStarted ();
            }
        }
        if (m_FirstStartup) {
            m_FirstStartup = false;
        }
        SingletonClass<TickCounter>.instance.EndCount("_StartWebCamera");
    }


    /// <summary>
    /// Raises OnCameraReadyToFlip before stopping the texture, then toggles the camera choice and
    /// reruns _StartWebCamera, which takes the restart path because m_FirstStartup is already
    /// false.
    /// </summary>
    public void FlipCamera() {
        OnCameraReadyToFlip ();
        WebCamTexture.Stop ();
        UseFrontCamera = !UseFrontCamera;
        StartCoroutine ("_StartWebCamera");
    }
        
    /// <summary>
    /// m_ImageBytes is sized from CameraImageWidth by CameraImageHeight; a larger frame from the
    /// webcam is cut to that size. An empty pixel array leaves the buffer unchanged, so the
    /// previous frame is copied again.
    /// </summary>
    public void UpdateImage() {
        _Color32ArrayToByteArray (WebCamTexture.GetPixels32());
        Marshal.Copy (m_ImageBytes, 0, ImagePtr, m_ImageBytes.Length);
    }

    /// <summary>
    /// Copies the raw Color32 memory straight into m_ImageBytes and returns that same shared
    /// buffer, so each call overwrites the previous frame's bytes.
    /// </summary>
    private byte[] _Color32ArrayToByteArray(Color32[] colors) {
        if (colors == null || colors.Length == 0)
            return null;

        mHandle = new GCHandle();
        try {
            // Pinning stops the garbage collector from moving the array while its address is read
            // and copied.
            mHandle = GCHandle.Alloc(colors, GCHandleType.Pinned);
            mHandlePtr = mHandle.AddrOfPinnedObject();
            // The byte count is capped at the buffer length, so a frame with more pixels than
            // CameraImageWidth by CameraImageHeight never overruns m_ImageBytes.
            Marshal.Copy(mHandlePtr, m_ImageBytes, 0, Math.Min(colors.Length * 4, m_ImageBytes.Length));
        }
        finally {
            // If Alloc threw, the handle is still the default value and Free is skipped.
            if (mHandle != default(GCHandle))
                mHandle.Free();
        }
        return m_ImageBytes;
    }
}
