/*
 * Keeps a rolling buffer of copied camera frames and shows the oldest one on the camera quad, so
 * the image lags the live feed. Start wraps CameraImage's native texture in a Texture2D, and each
 * Update re-points it, copies it into a new time-stamped frame and shows the list head. The
 * component runs only if the static Enabled flag is set before Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class BufferRendering : MonoBehaviour {

    // Singleton
    public static BufferRendering Instance = null;

    public static bool Enabled;

    public struct Frame {
        public float TimeStamp;             // Time stamp of the frame
        public Texture2D RenderingTexture;  // Texture2D of the frame
    }

    private Texture2D m_Texture2D;
    private Renderer m_CameraRenderer;

    public List<Frame> FrameList = new List<Frame> ();

    public BufferRendering (){
        Instance = this;
    }

    void Awake() {
        if (Enabled) {
            enabled = true;
        }
        else {
            enabled = false;
        }
    }

    // Use this for initialization
    void Start () {
        m_CameraRenderer = CameraImage.Instance.GetComponent<Renderer> ();

        m_Texture2D	= new Texture2D(CameraImage.CameraImageWidth, CameraImage.CameraImageHeight, TextureFormat.ARGB32, false);
        m_Texture2D.UpdateExternalTexture (CameraImage.Instance.NativeImagePtr);
    }

    // Update is called once per frame
    void Update () {
        // The camera's native texture changes when the camera is flipped and restarted.
        m_Texture2D.UpdateExternalTexture (CameraImage.Instance.NativeImagePtr);
        _AddNewFrame ();

        // _AddNewFrame has just appended a frame, so index 0 exists; with the buffer full (59
        // frames) it trails the newest frame by 58 frames.
        m_CameraRenderer.material.mainTexture = FrameList [0].RenderingTexture;
    }

    private void _AddNewFrame(){
        Debug.Log ("FrameList.Count: " + FrameList.Count);
        Frame newFrame = new Frame();
        newFrame.TimeStamp = Time.time;
        newFrame.RenderingTexture = new Texture2D (CameraImage.CameraImageWidth, CameraImage.CameraImageHeight, TextureFormat.ARGB32, false);
        Graphics.CopyTexture (m_Texture2D, newFrame.RenderingTexture);

        FrameList.Add (newFrame);
        // The check runs after the add, so the list never holds more than 59 frames: adding the
        // 60th destroys the oldest texture and then drops its entry.
        if (FrameList.Count >= 60) {
            Destroy (FrameList [0].RenderingTexture);
            FrameList.RemoveAt (0);
        }
    }
}
