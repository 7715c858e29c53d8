/*
 * Launches each demo scene through Harness and drives it with text commands ("wait", "gesture",
 * "lose", "click", "back"), then asserts which stage is active, panel sizes, sprites, audio, frame
 * rate and quit or toast results. Shown runs a command list and reports the active stage, Switch
 * builds on Shown to make one full stage change, and Stages reads the manager's stage array. Every
 * test launches a fresh scene, and most first wait 0.1 s so start-up has run before anything is
 * checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using com.garvinia.unityandroidbridge;

public class SceneTests
{
    /// <summary>
    /// Going through dynamic lets one helper serve whatever concrete type scene.Manager has; a
    /// missing StageArray fails only at run time.
    /// </summary>
    private static dynamic Stages(Scene scene) { return ((dynamic)scene.Manager).StageArray; }

    /// <summary>
    /// Commands run in the given order; with none, this only reads the current stage.
    /// </summary>
    private static string Shown(Scene scene, params string[] commands)
    {
        foreach (string command in commands) scene.Execute(command);
        return scene.CurrentStage();
    }

    /// <summary>
    /// Palm first makes the following okay a different gesture; okay at 0.9 held 1.2 s passes the 1
    /// s hold, and the final 1 s lets the switch finish.
    /// </summary>
    private static string Switch(Scene scene)
    {
        return Shown(scene, "gesture 0 palm 0.9 540 960", "wait 0.1", "gesture 0 okay 0.9 540 960", "wait 1.2", "wait 1");
    }

    /// <summary>
    /// Rows give the start stage and its valid gesture titles joined by spaces; -1 is Unity's
    /// platform-default frame rate, so a default launch applies no lock.
    /// </summary>
    [Theory]
    [InlineData("ARCameraApp", "Aikit", "palm")]
    [InlineData("ColorGestureDemo", "Aikit", "palm")]
    [InlineData("MiteZoPlusDemo", "Valentine", "heart fheart yeah beg hand2up")]
    public void Scene_start_shows_first_stage_plays_switch_audio_collects_its_titles(string name, string first, string titles)
    {
        Scene scene = Harness.Launch(name);
        scene.Execute("wait 0.1");
        Assert.Equal(new[] { first }, scene.StageNames.Where(n => scene.Stages[n].activeSelf));
        Assert.True(scene.StageSwitchAudio.isPlaying);
        Assert.Equal(titles, string.Join(" ", Stages(scene)[0].ValidGestureTitles));
        Assert.Equal(-1, Application.targetFrameRate);
    }

    [Theory]
    [InlineData("ARCameraApp")]
    [InlineData("ColorGestureDemo")]
    public void Scene_start_collapses_panel_keeping_full_size_in_name_and_fades_welcome_out(string name)
    {
        Scene scene = Harness.Launch(name);
        scene.Execute("wait 0.1");
        RectTransform panel = scene.Panels["Aikit"];
        // The collapsed panel keeps its full 800x600 size in its name, and the child scale 0.125
        // equals 100 / 800.
        Assert.Equal("Aikit_1_800_600", panel.name);
        Assert.Equal(new Vector2(100, 100), panel.sizeDelta);
        Assert.Equal(0.125f, panel.GetChild(0).localScale.x, 3);
        Assert.Same(scene.InstructionButton.spriteState.disabledSprite, scene.InstructionButton.image.sprite);
        // At 6.5 s the welcome image is about half faded; by 8.1 s it is hidden.
        scene.Execute("wait 6.4");
        Assert.True(scene.WelcomeMessage.activeSelf);
        Assert.InRange(scene.WelcomeMessage.GetComponent<UnityEngine.UI.Image>().color.a, 0.4f, 0.6f);
        scene.Execute("wait 1.6");
        Assert.False(scene.WelcomeMessage.activeSelf);
    }

    /// <summary>
    /// 2199 MHz on Android counts as low end and locks 15 fps; 2200 is the first speed that does
    /// not, and a non-Android launch never locks.
    /// </summary>
    [Theory]
    [InlineData(true, 2199, true, 15)]
    [InlineData(true, 2200, false, -1)]
    [InlineData(false, 1000, false, -1)]
    public void ARCameraApp_locks_15_fps_only_on_mobile_below_2200_MHz(bool android, int mhz, bool lowEnd, int fps)
    {
        // beforeLoad sets the frequency before the scene loads, so the start-up check reads it.
        Harness.Launch("ARCameraApp", android, beforeLoad: s => Player.ProcessorFrequency = mhz).Execute("wait 0.1");
        Assert.Equal(lowEnd, TotalManager_ARCameraApp.IsLowEndDevice);
        Assert.Equal(fps, Application.targetFrameRate);
    }

    [Theory]
    [InlineData("ARCameraApp", "0.5", "1.2", "PictureMask")]
    [InlineData("ARCameraApp", "0.49", "1.2", "Aikit")]
    [InlineData("ARCameraApp", "0.9", "0.9", "Aikit")]
    [InlineData("ColorGestureDemo", "0.5", "1.2", "PictureMask")]
    [InlineData("ColorGestureDemo", "0.49", "1.2", "Aikit")]
    [InlineData("ColorGestureDemo", "0.9", "0.9", "Aikit")]
    [InlineData("MiteZoPlusDemo", "0.5", "1.2", "NewYear")]
    [InlineData("MiteZoPlusDemo", "0.49", "1.2", "Valentine")]
    [InlineData("MiteZoPlusDemo", "0.9", "0.9", "Valentine")]
    public void Okay_held_over_1s_at_confidence_half_switches_after_shock_wave(string name, string confidence, string hold, string next)
    {
        Scene scene = Harness.Launch(name);
        string first = Shown(scene, "wait 0.1");
        scene.Execute("gesture 0 okay " + confidence + " 540 960");
        // Confidence 0.5 is accepted and 0.49 is not, and a 0.9 s hold is too short; in every such
        // case the stage stays put until the hand is lost. The shock wave runs only in the rows
        // where a switch is due.
        Assert.Equal(first, Shown(scene, "wait " + hold));
        Assert.Equal(next != first, scene.ShockWave.InEffect);
        Assert.Equal(next, Shown(scene, "lose 0", "wait 1"));
    }

    [Theory]
    [InlineData("ARCameraApp", "PictureMask", "ScaledObject")]
    [InlineData("ColorGestureDemo", "PictureMask", "ScaledObject")]
    [InlineData("MiteZoPlusDemo", "NewYear", "Christmas")]
    public void Second_switch_needs_a_different_gesture_not_a_longer_hold_or_lost_hand(string name, string second, string third)
    {
        Scene scene = Harness.Launch(name);
        Assert.Equal(second, Shown(scene, "wait 0.1", "gesture 0 okay 0.9 540 960", "wait 1.2", "wait 1"));
        // After one switch, losing the hand and holding okay again for 1.5 s still leaves the
        // second stage, and no shock wave starts.
        Assert.Equal(second, Shown(scene, "wait 1.5", "lose 0", "wait 0.2", "gesture 0 okay 0.9 540 960", "wait 1.5", "wait 1"));
        Assert.False(scene.ShockWave.InEffect);
        // Only a palm-then-okay sequence moves on to the third stage.
        Assert.Equal(third, Switch(scene));
    }

    [Theory]
    [InlineData("ARCameraApp", "PictureMask ScaledObject VELLAVANCamera Aikit")]
    [InlineData("ColorGestureDemo", "PictureMask ScaledObject VELLAVANCamera Aikit")]
    [InlineData("MiteZoPlusDemo", "NewYear Christmas Thanksgiving Valentine")]
    public void Stage_switch_skips_disabled_stages_and_wraps_to_the_first(string name, string order)
    {
        Scene scene = Harness.Launch(name);
        scene.Execute("wait 0.1");
        // Four switches from the start stage end back on it, so the listed order shows the cycle
        // and its wrap.
        Assert.Equal(order, string.Join(" ", Enumerable.Range(0, 4).Select(i => Switch(scene))));
    }

    [Theory]
    [InlineData("ARCameraApp")]
    [InlineData("ColorGestureDemo")]
    public void One_enabled_stage_never_switches(string name)
    {
        Scene scene = Harness.Launch(name);
        // Stages are disabled before the first wait, so start-up sees only PictureMask enabled.
        foreach (dynamic stage in Stages(scene)) stage.Enabled = stage.Name == "PictureMask";
        Assert.Equal("PictureMask", Shown(scene, "wait 0.1", "gesture 0 okay 0.9 540 960", "wait 1.2"));
        Assert.False(scene.ShockWave.InEffect);
        Assert.Equal("PictureMask", Shown(scene, "wait 1"));
        Assert.False(scene.StageSwitchAudio.isPlaying);
    }

    [Theory]
    [InlineData("ARCameraApp")]
    [InlineData("ColorGestureDemo")]
    public void Instruction_button_tweens_panel_open_with_pressed_sprite_then_closed(string name)
    {
        Scene scene = Harness.Launch(name);
        RectTransform panel = scene.Panels["Aikit"];
        UnityEngine.UI.Button button = scene.InstructionButton;
        scene.Execute("wait 0.1");
        scene.Execute("click instruction");
        scene.Execute("wait 0.2");
        // At 0.2 s the open tween is part-way, strictly between the collapsed and full widths.
        Assert.InRange(panel.sizeDelta.x, 101f, 799f);
        scene.Execute("wait 0.4");
        Assert.Equal(new Vector2(800, 600), panel.sizeDelta);
        Assert.Equal(1f, panel.GetChild(0).localScale.x, 3);
        Assert.Same(button.spriteState.pressedSprite, button.image.sprite);
        // A second click runs the close tween back to 100x100 and restores the disabled sprite.
        scene.Execute("click instruction");
        scene.Execute("wait 0.6");
        Assert.Equal(new Vector2(100, 100), panel.sizeDelta);
        Assert.Same(button.spriteState.disabledSprite, button.image.sprite);
    }

    [Theory]
    [InlineData(false, 100)]
    [InlineData(true, 800)]
    public void ARCameraApp_touch_off_UI_collapses_panel_touch_on_UI_does_not(bool onUI, float width)
    {
        Scene scene = Harness.Launch("ARCameraApp");
        scene.Execute("wait 0.1");
        scene.Execute("click instruction");
        scene.Execute("wait 0.6");
        // The touch lands at screen centre; with onUI false the open panel collapses to 100, with
        // true it stays at 800.
        Player.Touch(new Vector2(540, 960), onUI);
        scene.Execute("wait 0.6");
        Assert.Equal(width, scene.Panels["Aikit"].sizeDelta.x);
    }

    [Theory]
    [InlineData("ARCameraApp", "0.9", true)]
    [InlineData("ARCameraApp", "1.1", false)]
    [InlineData("ColorGestureDemo", "0.9", true)]
    [InlineData("ColorGestureDemo", "1.1", false)]
    public void Back_twice_within_1s_quits_else_each_press_toasts(string name, string gap, bool quits)
    {
        Scene scene = Harness.Launch(name, android: true);
        // The 1.5 s wait lets start-up finish before back is pressed.
        scene.Execute("wait 1.5");
        scene.Execute("back");
        scene.Execute("wait " + gap);
        Assert.False(Player.QuitRequested);
        Assert.Equal(new[] { "Double tap back button to exit." }, ColorGesture.Current.Toasts);
        scene.Execute("back");
        scene.Execute("wait 0.1");
        Assert.Equal(quits, Player.QuitRequested);
        // A 0.9 s gap quits without a second toast, while 1.1 s counts as a fresh first press and
        // toasts again.
        Assert.Equal(quits ? 1 : 2, ColorGesture.Current.Toasts.Count);
    }
}
