// Stand-in for the gesture recogniser's Java side (com.garvinia.unityandroidbridge.ColorGesture).
// It recognises nothing itself: the host tells it which gestures the camera sees. It keeps the
// camera and recording flags and records the OS requests it is given (gallery, toasts, bitmaps).
using System.Collections.Generic;

namespace com.garvinia.unityandroidbridge
{
    public class ColorGesture
    {
        /// <summary>The Unity object that receives the creation callback.</summary>
        public const string UnityObjectName = "GarviNiaColorGesture";
        public const string VideoDirectory = "/storage/emulated/0/DCIM/Video/";

        /// <summary>One recognised hand as the Java side hands it over.</summary>
        public class Gesture
        {
            public string Name;
            public float Confidence;
            public float[] Position;
            public float Size;
        }

        public static ColorGesture Current;
        private readonly Gesture[] m_Slots = new Gesture[3];
        public bool UseFrontCamera;
        public bool RecordingFlag;
        public bool ImageInProcess;
        public int ImagesReceived;
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Toasts = new List<string>();

        public ColorGesture(com.unity3d.player.Activity activity)
        {
            Current = this;
            com.unity3d.player.UnityPlayer.UnitySendMessage(UnityObjectName, "_ColorGestureJavaCreationFinished", "");
        }

        /// <summary>Host: the camera sees this gesture in the slot, at algorithm pixels (x along the width).</summary>
        public void SetGesture(int slot, string name, float confidence, float x, float y, float size)
        {
            m_Slots[slot] = new Gesture { Name = name, Confidence = confidence, Position = new[] { x, y }, Size = size };
        }

        public void Lose(int slot) { m_Slots[slot] = null; }

        public void SetUseFrontCamera(bool useFrontCamera) { UseFrontCamera = useFrontCamera; }
        public int[] GetDesiredResolution() { return new[] { 1280, 720 }; }
        public bool IfImageInProcess() { return ImageInProcess; }
        public bool GetGestureFlag(int slot) { return m_Slots[slot] != null; }
        public Gesture GetDetectedGesture(int slot) { return m_Slots[slot]; }
        public void UpdateImage(int texturePtr, int width, int height) { ImagesReceived++; }
        public void SaveBitmap() { Requests.Add("save bitmap"); }
        public void ShutdownHandlerThread() { }
        public void SetRecordingFlag(bool recording) { RecordingFlag = recording; }
        public string GetVideoSavedDirectory() { return VideoDirectory; }
        public void refreshGallery(string path) { Requests.Add("refresh gallery " + path); }
        public void RefreshGalleryRename(string path) { Requests.Add("rename into gallery " + path); }
        public void OpenSystemGallery() { Requests.Add("open gallery"); }
        public void MakeAndroidToast(string text, bool isShortToast) { Toasts.Add(text); }
    }
}
