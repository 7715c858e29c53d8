/*
 * Checks the media controls: the capture countdown, photo and video modes, the gallery button,
 * banner show and hide timing, TickCounter output and the singleton helpers. Launch forces the
 * capture mode through the private static m_FunctionMode field and then lets 0.1 s pass. Time
 * advances only through Execute, so "wait" durations set every countdown and banner phase the
 * tests read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using GoogleMobileAds.Api;
using PELTARO;
using UnityEngine;
using Xunit;
using Java = com.garvinia.unityandroidbridge.ColorGesture;

public class MediaTests
{
    private static Scene Launch(bool android, ButtonMediaController.FunctionMode mode = ButtonMediaController.FunctionMode.Video)
    {
        Scene scene = Harness.Launch("ARCameraApp", android);
        // The mode is static, so it is written only when it differs from the current one. Tests
        // that need Video therefore rely on it being set either way.
        if (mode != ButtonMediaController.CurrentFunctionMode)
            typeof(ButtonMediaController).GetField("m_FunctionMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, mode);
        scene.Execute("wait 0.1");
        return scene;
    }

    [Theory]
    [InlineData(0.9, "2")]
    [InlineData(1.1, "1")]
    [InlineData(2.9, "0")]
    [InlineData(3.1, null)]
    public void Capture_as_shipped_counts_down_2_1_0_a_second_apart_then_records(double after, string digit)
    {
        Scene scene = Launch(android: true);
        Assert.Equal(ButtonMediaController.FunctionMode.Video, ButtonMediaController.CurrentFunctionMode);
        scene.Execute("click capture");
        scene.Execute(FormattableString.Invariant($"wait {after}"));
        // The countdown digit changes once a second: "2" before 1 s, "1" before 2 s, "0" before 3
        // s. After 3 s the image is disabled and recording has begun.
        Assert.Equal(digit != null, scene.CountingDownImage.enabled);
        if (digit != null) Assert.Equal(digit, scene.CountingDownImage.sprite.name);
        Assert.Equal(digit == null, VideoManager.InVideoRecording);
    }

    [Fact]
    public void Countdown_without_its_image_still_starts_the_recording()
    {
        // The private countdown image field is nulled before load. The countdown must still end in
        // a recording at 3.1 s.
        Scene scene = Harness.Launch("ARCameraApp", android: true, beforeLoad: s => typeof(CountingDownManager)
            .GetField("m_ImageCountingDownNumber", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(s.CountingDown, null));
        scene.Execute("wait 0.1");
        scene.Execute("click capture");
        scene.Execute("wait 3.1");
        Assert.True(VideoManager.InVideoRecording);
    }

    [Theory]
    [InlineData(false, "../")]
    [InlineData(true, "/storage/emulated/0/DCIM/")]
    public void Photo_mode_writes_a_screen_sized_png_named_by_time(bool android, string folder)
    {
        Scene scene = Launch(android, ButtonMediaController.FunctionMode.Photo);
        scene.Execute("click capture");
        // Timestamps taken around the wait bound the file name. Ordinal comparison works because
        // the yyyyMMdd_HHmmss form sorts by time.
        string before = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        scene.Execute("wait 3.1");
        string after = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        // Only PNG files whose names match the time pattern and fall between the two stamps are
        // counted. A missing folder gives an empty list, so Assert.Single fails instead of
        // throwing.
        string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Where(f =>
            Regex.IsMatch(Path.GetFileName(f), @"^\d{8}_\d{6}\.png$") && string.CompareOrdinal(Path.GetFileName(f), before) >= 0
            && string.CompareOrdinal(Path.GetFileName(f), after + ".png") <= 0).ToArray() : new string[0];
        try
        {
            string file = Assert.Single(files);
            byte[] png = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, png.Take(8));
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            // The IHDR chunk stores width and height as big-endian 32-bit values at offsets 16 and
            // 20. They must equal the 1080 by 1920 screen.
            Assert.Equal(1080, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(1920, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            if (android) Assert.Equal(new[] { "refresh gallery " + folder + Path.GetFileName(file) }, Java.Current.Requests);
            else Assert.Null(Java.Current);
            // After a photo, the next click must start a new countdown.
            scene.Execute("click capture");
            Assert.True(scene.CountingDownImage.enabled);
        }
        finally
        {
            // Matched files are deleted even when an assertion fails, so later runs do not count
            // them.
            foreach (string f in files) File.Delete(f);
        }
    }

    [Fact]
    public void Photo_that_cannot_be_written_frees_the_camera_and_the_next_capture_counts_down()
    {
        Scene scene = Launch(false, ButtonMediaController.FunctionMode.Photo);
        string folder = Environment.CurrentDirectory;
        // The working directory is moved to one where the photo cannot be written, so
        // TriggerStartingTakePhoto throws. The directory is restored in finally.
        Environment.CurrentDirectory = "/proc/self";
        try
        {
            Assert.ThrowsAny<Exception>(() => PhotoManager.Instance.TriggerStartingTakePhoto());
        }
        finally
        {
            Environment.CurrentDirectory = folder;
        }
        // Even after the failure, the camera target and the active render texture are cleared, so
        // the next capture can count down.
        Assert.Null(Camera.main.targetTexture);
        Assert.Null(RenderTexture.active);
        scene.Execute("click capture");
        Assert.True(scene.CountingDownImage.enabled);
    }

    [Fact]
    public void Video_second_click_stops_recording_and_renames_the_newest_video_into_the_gallery()
    {
        Scene scene = Launch(android: true);
        scene.Execute("click capture");
        scene.Execute("wait 3.1");
        Assert.True(VideoManager.InVideoRecording);
        Assert.True(Java.Current.RecordingFlag);
        Assert.Equal("capture_selected", scene.MediaController.GetComponent<UnityEngine.UI.Image>().sprite.name);
        scene.Execute("click capture");
        Assert.False(VideoManager.InVideoRecording);
        Assert.False(Java.Current.RecordingFlag);
        Assert.Equal("capture_normal", scene.MediaController.GetComponent<UnityEngine.UI.Image>().sprite.name);
        // Stopping renames the newest recorded video into the gallery and then the local video
        // list is empty. The second recording is numbered 2.
        Assert.Equal(new[] { "rename into gallery /storage/emulated/0/ShareREC/1.mp4" }, Java.Current.Requests);
        Assert.Empty(cn.sharerec.ShareRECImpl.ListLocalVideos());
        Assert.Equal(new[] { "Video saved to /storage/emulated/0/DCIM/Video/" }, Java.Current.Toasts);
        scene.Execute("click capture");
        scene.Execute("wait 3.1");
        scene.Execute("click capture");
        Assert.Equal("rename into gallery /storage/emulated/0/ShareREC/2.mp4", Java.Current.Requests.Last());
    }

    [Theory]
    [InlineData(0.5)]
    [InlineData(2.9)]
    public void Video_clicks_during_the_countdown_neither_restart_nor_add_one(double second)
    {
        Scene scene = Launch(android: true);
        scene.Execute("click capture");
        scene.Execute(FormattableString.Invariant($"wait {second}"));
        scene.Execute("click capture");
        // The second click must not restart the countdown. At 2.9 s in total the digit is still
        // "0", and recording starts by 3.1 s.
        scene.Execute(FormattableString.Invariant($"wait {2.9 - second}"));
        Assert.Equal("0", scene.CountingDownImage.sprite.name);
        Assert.False(VideoManager.InVideoRecording);
        scene.Execute("wait 0.2");
        Assert.False(scene.CountingDownImage.enabled);
        Assert.True(VideoManager.InVideoRecording);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Gallery_button_opens_the_gallery_on_Android_only(bool android)
    {
        Scene scene = Launch(android);
        scene.Execute("click gallery");
        if (android) Assert.Equal(new[] { "open gallery" }, Java.Current.Requests);
        else Assert.Null(Java.Current);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(19.7, true)]
    [InlineData(20.1, false)]
    [InlineData(29.7, false)]
    [InlineData(30.2, true)]
    [InlineData(49.8, true)]
    [InlineData(50.3, false)]
    public void Banner_is_shown_20s_then_hidden_10s_repeating(double at, bool shown)
    {
        Scene scene = Launch(android: false);
        BannerView banner = BannerView.Last;
        Assert.NotNull(banner);
        Assert.True(banner.IsLoaded);
        scene.Execute(FormattableString.Invariant($"wait {at}"));
        Assert.Same(banner, BannerView.Last);
        Assert.Equal(shown, banner.IsShown);
    }

    [Theory]
    [InlineData(5, 0, false)]
    [InlineData(5, 9.8, false)]
    [InlineData(5, 10.3, true)]
    [InlineData(5, 29.8, true)]
    [InlineData(5, 30.3, false)]
    [InlineData(25, 9.8, false)]
    [InlineData(25, 10.3, true)]
    public void Banner_closed_by_the_user_hides_and_returns_10s_later(double closeAt, double after, bool shown)
    {
        Scene scene = Launch(android: false);
        scene.Execute(FormattableString.Invariant($"wait {closeAt}"));
        scene.Execute("adclose");
        scene.Execute(FormattableString.Invariant($"wait {after}"));
        Assert.Equal(shown, BannerView.Last.IsShown);
    }

    [Theory]
    [InlineData(false, true, false)]
    [InlineData(true, false, false)]
    [InlineData(true, true, true)]
    public void TickCounter_times_sections_only_while_enabled_and_prints_once(bool atStart, bool atEnd, bool timed)
    {
        TickCounter counter = new TickCounter();
        // A section is timed only when counting is enabled at both StartCount and EndCount. The 50
        // ms sleep is expected to read between 40 and 5000 ms.
        counter.Enable(atStart);
        counter.StartCount("load");
        Thread.Sleep(50);
        counter.Enable(atEnd);
        counter.EndCount("load");
        counter.Enable(true);
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Console output is captured and always restored in finally.
        Console.SetOut(output);
        try
        {
            counter.GetResult();
            counter.StartCount("again");
            counter.EndCount("again");
            counter.GetResult();
        }
        finally
        {
            Console.SetOut(console);
        }
        string text = output.ToString();
        // Each GetResult prints its header. The section timed after the first GetResult is not
        // printed, so results come out once.
        Assert.Equal(2, Regex.Matches(text, "Tick Counter Result").Count);
        Assert.DoesNotContain("again", text);
        Match row = Regex.Match(text, @"0 : load time spend: (\d+) ms");
        Assert.Equal(timed, row.Success);
        if (timed) Assert.InRange(int.Parse(row.Groups[1].Value), 40, 5000);
    }

    [Fact]
    public void Singletons_are_made_once_and_Release_destroys_the_AdManager_object()
    {
        Assert.Same(SingletonClass<TickCounter>.instance, SingletonClass<TickCounter>.instance);
        Scene scene = Launch(android: false);
        Assert.NotNull(Player.Find("AdManager"));
        // Release is called twice, and the second call must not fail once the AdManager object is
        // gone.
        SingletonMonoBehaviourClass<AdManager>.Release();
        SingletonMonoBehaviourClass<AdManager>.Release();
        Assert.Null(Player.Find("AdManager"));
        // With the manager gone, the banner is expected to stay shown at 21 s, past the 20 s point
        // where the cycle would hide it.
        scene.Execute("wait 21");
        Assert.True(BannerView.Last.IsShown);
    }
}
