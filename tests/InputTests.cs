/*
 * Checks the input layer: how detections fill GestureList and raise OnGestureProcessed, in the
 * editor from the scene's simulator and on Android through ColorGesture.Current. On Android,
 * algorithm pixels in a 1280 by 720 image map to 1080 by 1920 screen points. The file also covers
 * how the camera picks and starts a device, and how the switch button flips cameras with a
 * cooldown. Further tests cover the rolling frame buffer shown on the camera quad and the bridge
 * calls that reach ColorGesture.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using com.garvinia.unityandroidbridge;
using UnityEngine;
using Xunit;

public class InputTests
{
    /// <summary>
    /// Names devices Dev0, Dev1 and so on, and marks only index 1 with true. The camera test relies
    /// on this when it expects Dev1 to be the front device.
    /// </summary>
    private static WebCamDevice[] Devices(int count)
    {
        WebCamDevice[] devices = new WebCamDevice[count];
        for (int i = 0; i < count; i++) devices[i] = new WebCamDevice("Dev" + i, i == 1);
        return devices;
    }

    [Fact]
    public void Editor_copies_simulator_slots_then_raises_OnGestureProcessed()
    {
        Scene scene = Harness.Launch("ARCameraApp");
        int raised = 0;
        DetectedGesture.GestureTitle seen = DetectedGesture.GestureTitle.palm;
        // The handler reads slot 1 when the event fires, which shows the slot is filled before
        // OnGestureProcessed is raised.
        GarviNiaColorGesture.OnGestureProcessed += () => { raised++; seen = GarviNiaColorGesture.GestureList[1].Title; };
        scene.Execute("gesture 1 yeah 0.8 300 400 500");
        scene.Execute("wait 0.1");
        DetectedGesture slot = GarviNiaColorGesture.GestureList[1];
        // The event fires once per frame, three times in the 0.1 s wait. The list always holds
        // three slots, with unused slots marked as not existing.
        Assert.Equal(3, raised);
        Assert.Equal(DetectedGesture.GestureTitle.yeah, seen);
        Assert.Equal(3, GarviNiaColorGesture.GestureList.Count);
        Assert.True(slot.Exists);
        Assert.False(GarviNiaColorGesture.GestureList[0].Exists);
        Assert.Equal(0.8f, slot.Confidence);
        Assert.Equal(new Vector2(300, 400), slot.PosInScreen);
        Assert.Equal(500f, slot.Size);
        scene.Execute("lose 1");
        // One frame after the lose command, the same slot object reports Exists false.
        scene.Execute("wait 0.04");
        Assert.False(slot.Exists);
    }

    [Fact]
    public void Editor_reads_nothing_while_the_simulator_is_inactive()
    {
        Scene scene = Harness.Launch("ARCameraApp");
        int raised = 0;
        GarviNiaColorGesture.OnGestureProcessed += () => raised++;
        // With the simulator deactivated, nothing is read, no event fires and the list stays
        // empty.
        scene.Simulator.gameObject.SetActive(false);
        scene.Execute("gesture 0 palm 0.9 540 960");
        scene.Execute("wait 0.1");
        Assert.Equal(0, raised);
        Assert.Empty(GarviNiaColorGesture.GestureList);
    }

    [Fact]
    public void Android_creation_callback_makes_slots_and_each_slot_is_read()
    {
        Scene scene = Harness.Launch("ARCameraApp", android: true);
        // On Android the list stays empty until the creation callback makes the slots.
        Assert.Empty(GarviNiaColorGesture.GestureList);
        // Both sizes are set to 1 first, so the expected 1280 by 720 proves the callback overwrote
        // them.
        GarviNiaColorGesture.AlgoImageWidth = GarviNiaColorGesture.AlgoImageHeight = 1;
        int raised = 0;
        GarviNiaColorGesture.OnGestureProcessed += () => raised++;
        scene.Execute("gesture 2 palm 0.7 640 360 300");
        scene.Execute("wait 0.1");
        Assert.Equal(1280, GarviNiaColorGesture.AlgoImageWidth);
        Assert.Equal(720, GarviNiaColorGesture.AlgoImageHeight);
        Assert.Equal(3, raised);
        DetectedGesture slot = GarviNiaColorGesture.GestureList[2];
        Assert.True(slot.Exists);
        Assert.False(GarviNiaColorGesture.GestureList[0].Exists);
        Assert.Equal(DetectedGesture.GestureTitle.palm, slot.Title);
        Assert.Equal(0.7f, slot.Confidence);
        Assert.Equal(new[] { 640f, 360f }, slot.PosFromAlgorithm);
        // Algorithm point 640,360 is the centre of 1280 by 720 and maps to screen centre 540,960.
        // The raw pair is kept in PosFromAlgorithm.
        Assert.Equal(new Vector2(540, 960), slot.PosInScreen);
        Assert.Equal(300f, slot.Size);
        scene.Execute("lose 2");
        scene.Execute("wait 0.04");
        Assert.False(slot.Exists);
    }

    [Theory]
    [InlineData(false, 0, 0)]
    [InlineData(true, 0x5A, 0)]
    [InlineData(false, 0, 1920)]
    public void Android_frame_handed_over_only_when_none_is_in_process_and_cut_to_the_buffer(bool inProcess, byte expected, int frameWidth)
    {
        Scene scene = Harness.Launch("ARCameraApp", android: true, beforeLoad: s => Player.CameraFrameWidth = frameWidth);
        ColorGesture.Current.ImageInProcess = inProcess;
        // A marker byte is written into the camera image buffer. If a frame is handed over during
        // the next wait, the byte is overwritten with 0.
        Marshal.WriteByte(scene.CameraImage.ImagePtr, 0x5A);
        scene.Execute("wait 0.04");
        // While ImageInProcess is true the marker survives. A 1920 px wide frame still overwrites
        // it, so wider frames are cut to the buffer, not skipped.
        Assert.Equal(expected, Marshal.ReadByte(scene.CameraImage.ImagePtr));
    }

    [Theory]
    [InlineData(false, 640, 360, 540, 960)]
    [InlineData(false, 320, 180, 270, 1440)]
    [InlineData(false, 1280, 720, 1080, 0)]
    [InlineData(true, 320, 180, 270, 480)]
    [InlineData(true, 640, 360, 540, 960)]
    public void Algorithm_position_maps_to_screen_for_back_and_front(bool front, int x, int y, float sx, float sy)
    {
        // The camera side is chosen in beforeLoad, so ColorGesture.Current starts with the same
        // side.
        Scene scene = Harness.Launch("ARCameraApp", android: true, beforeLoad: s => s.CameraImage.UseFrontCamera = front);
        scene.Execute("gesture 0 palm 0.9 " + x + " " + y);
        scene.Execute("wait 0.04");
        Assert.True(ColorGesture.Current.UseFrontCamera == front);
        Vector2 p = GarviNiaColorGesture.GestureList[0].PosInScreen;
        // The data fit sx = x / 1280 * 1080 for both cameras. For the back camera sy = (1 - y /
        // 720) * 1920, so 180 gives 1440 and 720 gives 0. For the front camera the y axis is not
        // flipped: sy = y / 720 * 1920, so 180 gives 480.
        Assert.Equal(sx, p.x, 2);
        Assert.Equal(sy, p.y, 2);
    }

    [Theory]
    [InlineData(75, 0, false)]
    [InlineData(45, 60, false)]
    [InlineData(76, 0, true)]
    public void IsHandValid_needs_more_than_75_pixels(float dx, float dy, bool valid)
    {
        Vector2 a = new Vector2(500, 900);
        // The hands must be more than 75 px apart. The 45,60 offset has length exactly 75 (a 3-4-5
        // triangle), so it fails just as 75,0 does.
        Assert.Equal(valid, GarviNiaColorGesture.IsHandValid(a, new Vector2(a.x + dx, a.y + dy)));
    }

    [Theory]
    [InlineData(false, 2, true, 0, false)]
    [InlineData(true, 2, false, 0, false)]
    [InlineData(true, 2, true, 1, true)]
    [InlineData(true, 1, true, 0, false)]
    [InlineData(true, 0, false, -1, false)]
    public void Camera_starts_on_the_right_device_fills_screen_width(bool android, int devices, bool front, int device, bool mirrored)
    {
        int started = 0;
        Scene scene = Harness.Launch("ARCameraApp", android, beforeLoad: s =>
        {
            Player.CameraDevices = Devices(devices);
            s.CameraImage.UseFrontCamera = front;
            CameraImage.OnCameraStarted += () => started++;
        });
        Renderer quad = scene.CameraImage.GetComponent<Renderer>();
        Camera cam = Camera.main;
        // In every case the quad spans the full screen width in screen pixels, even when no camera
        // starts.
        Assert.Equal(Screen.width, cam.WorldToScreenPoint(quad.bounds.max).x - cam.WorldToScreenPoint(quad.bounds.min).x, 1);
        // A negative device index marks the case with no devices, where no texture is made and
        // OnCameraStarted never fires.
        if (device < 0)
        {
            Assert.Null(CameraImage.WebCamTexture);
            Assert.Equal(0, started);
            return;
        }
        Assert.Equal(1, started);
        Assert.True(CameraImage.WebCamTexture.isPlaying);
        // Traced cases: in the editor Dev0 is used even when front is asked. On Android a front
        // request with two devices takes Dev1 and mirrors the quad with a negative z scale. With a
        // single device Dev0 is used and UseFrontCamera is turned back to false.
        Assert.Equal("Dev" + device, CameraImage.WebCamTexture.deviceName);
        Assert.Same(CameraImage.WebCamTexture, quad.material.mainTexture);
        Assert.Equal(mirrored, scene.CameraImage.transform.localScale.z < 0);
        if (android) Assert.Equal(device == 1, scene.CameraImage.UseFrontCamera);
    }

    [Fact]
    public void Switch_button_flips_camera_with_cooldown_and_rearms_button()
    {
        Scene scene = Harness.Launch("ARCameraApp", android: true);
        GameObject aikit = scene.Gesture<AikitController>().GestureGameObject[0];
        scene.Execute("gesture 0 palm 0.9 640 360");
        scene.Execute("wait 0.5");
        Assert.True(aikit.activeSelf);

        scene.Execute("click switch");
        // During the flip the button is dimmed to alpha 0.4 and loses its listener. That makes the
        // second click below do nothing, and UseFrontCamera stays true.
        Assert.Equal(0.4f, scene.SwitchButton.image.color.a, 3);
        Assert.Equal(0, scene.SwitchButton.onClick.ListenerCount);
        Assert.False(aikit.activeSelf);
        Assert.True(scene.CameraImage.UseFrontCamera);
        scene.Execute("click switch");
        Assert.True(scene.CameraImage.UseFrontCamera);
        // At 0.4 s the old texture is released and not yet replaced. By 0.7 s the front camera is
        // playing and the button is re-armed with one listener at full alpha.
        scene.Execute("wait 0.4");
        Assert.Null(CameraImage.WebCamTexture);
        scene.Execute("wait 0.3");
        Assert.True(CameraImage.WebCamTexture.isPlaying);
        Assert.Equal("Front Camera", CameraImage.WebCamTexture.deviceName);
        Assert.True(ColorGesture.Current.UseFrontCamera);
        Assert.Equal(1f, scene.SwitchButton.image.color.a, 3);
        Assert.Equal(1, scene.SwitchButton.onClick.ListenerCount);
        // Detection resumes only after the 1 s gesture cooldown, so the object is still hidden at
        // 0.7 s and shown by 1.3 s.
        Assert.False(aikit.activeSelf);
        scene.Execute("wait 0.6");
        Assert.True(aikit.activeSelf);

        scene.Execute("click switch");
        Assert.False(scene.CameraImage.UseFrontCamera);
        scene.Execute("wait 1");
        Assert.Equal("Back Camera", CameraImage.WebCamTexture.deviceName);
    }

    [Fact]
    public void Buffer_keeps_59_frames_and_shows_the_oldest()
    {
        Scene scene = Harness.Launch("ARCameraApp", buffer: true);
        scene.Execute("wait 1");
        // The buffer gains one frame per 1/30 s, 30 after one second. After three seconds it is
        // capped at 59.
        Assert.Equal(30, BufferRendering.Instance.FrameList.Count);
        scene.Execute("wait 2");
        BufferRendering.Frame oldest = BufferRendering.Instance.FrameList[0];
        Assert.Equal(59, BufferRendering.Instance.FrameList.Count);
        // Fifty-nine frames span 58 intervals of 1/30 s, so the oldest is stamped 58/30 s before
        // now. The quad shows that oldest frame.
        Assert.Equal(Time.time - 58 / 30f, oldest.TimeStamp, 3);
        Assert.Same(oldest.RenderingTexture, scene.CameraImage.GetComponent<Renderer>().material.mainTexture);
    }

    [Fact]
    public void After_a_camera_flip_the_buffer_copies_the_new_camera()
    {
        Scene scene = Harness.Launch("ARCameraApp", android: true, buffer: true);
        scene.Execute("click switch");
        scene.Execute("wait 1.5");
        // Reflection reads the buffer's private copy texture and its internal external pointer.
        // Both must point at the new camera texture's native pointer after the flip.
        Texture2D copied = (Texture2D)typeof(BufferRendering).GetField("m_Texture2D", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scene.Buffer);
        Assert.Equal(CameraImage.WebCamTexture.GetNativeTexturePtr(), typeof(Texture2D).GetField("m_External", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(copied));
    }

    [Fact]
    public void Simulator_input_keeps_local_z_at_zero()
    {
        Scene scene = Harness.Launch("ARCameraApp");
        Transform hand = scene.Simulator.SimulatedGestureDataInput[0].transform;
        hand.localPosition = new Vector3(3, 4, 7);
        scene.Execute("wait 0.1");
        // Only z is zeroed. The x and y of the simulated hand keep their values.
        Assert.Equal(new Vector3(3, 4, 0), hand.localPosition);
    }

    [Fact]
    public void Android_bridge_calls_reach_java_and_bitmap_waits_for_fresh_frame()
    {
        Scene scene = Harness.Launch("ARCameraApp", android: true);
        scene.Execute("wait 0.1");
        GarviNiaColorGesture bridge = GarviNiaColorGesture.Instance;
        ColorGesture java = ColorGesture.Current;
        Assert.Equal(new[] { 1280, 720 }, bridge.GetDesiredResolution());
        Assert.Equal(ColorGesture.VideoDirectory, bridge.GetVideoSavedDirectory());
        bridge.MakeAndroidToast("hello", true);
        Assert.Equal(new[] { "hello" }, java.Toasts);
        bridge.RefreshAndroidGallery("/x.png");
        Assert.Contains("refresh gallery /x.png", java.Requests);

        // With the camera stopped, SaveBitmap must wait. No request reaches ColorGesture, even
        // after 0.2 s.
        CameraImage.WebCamTexture.Stop();
        bridge.SaveBitmap();
        scene.Execute("wait 0.2");
        Assert.DoesNotContain("save bitmap", java.Requests);
        CameraImage.WebCamTexture.Play();
        scene.Execute("wait 0.04");
        // After Play, the first frame is not used. The request is sent on the next frame, once
        // only, with one image received.
        Assert.DoesNotContain("save bitmap", java.Requests);
        scene.Execute("wait 0.04");
        Assert.Single(java.Requests.FindAll(r => r == "save bitmap"));
        Assert.Equal(1, java.ImagesReceived);
    }

    [Fact]
    public void Off_Android_bridge_answers_defaults()
    {
        // Without Android, resolution still answers 1280 by 720, the directory is null, and the
        // toast and gallery calls create no ColorGesture.
        Harness.Launch("ARCameraApp");
        GarviNiaColorGesture bridge = GarviNiaColorGesture.Instance;
        Assert.Equal(new[] { 1280, 720 }, bridge.GetDesiredResolution());
        Assert.Null(bridge.GetVideoSavedDirectory());
        bridge.MakeAndroidToast("hello", true);
        bridge.OpenSystemGallery();
        Assert.Null(ColorGesture.Current);
    }
}
