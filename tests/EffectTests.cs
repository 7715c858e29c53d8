/*
 * Checks how gesture-driven objects react to simulated hands: showing, hiding, following, scaling,
 * fading, emitting and turning. Each test launches a scene through Harness and sends "gesture slot
 * title confidence x y [size]" and "lose slot" commands. It advances time with "wait seconds" and
 * then reads transforms, active flags and particle state. Positions are screen pixels on a 1080 by
 * 1920 screen, so 540,960 is the centre. Several tests rely on a point at 270,1400 landing at
 * world x -1.62, y 2.65.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static System.FormattableString;
using Hand = GestureObject.Hand;

public class EffectTests
{
    /// <summary>
    /// Lets one 0.034 s frame pass before switching on the optional stage, so the scene has updated
    /// once before the stage's objects join in.
    /// </summary>
    private static Scene Launch(string name, string stage = null)
    {
        Scene s = Harness.Launch(name);
        s.Execute("wait 0.034");
        if (stage != null) s.Stages[stage].SetActive(true);
        return s;
    }

    /// <summary>
    /// Commands run strictly in the order given, so a gesture always lands before the wait that
    /// lets it take effect.
    /// </summary>
    private static void Run(Scene s, params string[] commands)
    {
        foreach (string c in commands) s.Execute(c);
    }

    [Fact]
    public void GestureObject_shows_follows_the_first_hand_and_hides_when_lost()
    {
        Scene s = Launch("MiteZoPlusDemo");
        GameObject bird = s.Gesture<LoveBirdController>().GestureGameObject[0];
        // The single hand at 270,1400 has a full second to be counted and followed, which is well
        // past the hit threshold tested below.
        Run(s, "gesture 0 yeah 0.9 270 1400", "wait 1");
        Assert.True(bird.activeSelf);
        Assert.Equal(-1.62f, bird.transform.position.x, 2);
        Assert.Equal(2.65f, bird.transform.position.y, 2);
        // Half a second without the hand is far more than six missed frames, so the bird must
        // already be hidden.
        Run(s, "lose 0", "wait 0.5");
        Assert.False(bird.activeSelf);
    }

    [Theory]
    [InlineData(5, 0, false)]
    [InlineData(6, 0, true)]
    [InlineData(6, 5, true)]
    [InlineData(6, 6, false)]
    public void GestureObject_shows_after_more_than_5_hits_and_hides_after_more_than_5_misses(int hits, int misses, bool shown)
    {
        Scene s = Launch("MiteZoPlusDemo");
        // The gesture stays in slot 0 for every following wait until the lose command clears it.
        s.Execute("gesture 0 yeah 0.9 540 960");
        // Each 0.034 s wait is one detection frame, so this loop counts hits and the one after
        // "lose" counts misses. Traced: 5 hits leave the object hidden and 6 show it. Once shown,
        // 5 misses keep it and 6 hide it.
        for (int i = 0; i < hits; i++) s.Execute("wait 0.034");
        s.Execute("lose 0");
        for (int i = 0; i < misses; i++) s.Execute("wait 0.034");
        Assert.Equal(shown, s.Gesture<LoveBirdController>().GestureGameObject[0].activeSelf);
    }

    [Theory]
    [InlineData("0.5", false)]
    [InlineData("0.51", true)]
    public void GestureObject_confidence_must_be_strictly_above_the_threshold(string confidence, bool shown)
    {
        Scene s = Launch("MiteZoPlusDemo");
        // A confidence of 0.5 equals the threshold and stays hidden, while 0.51 is above it and
        // shows.
        Run(s, "gesture 0 yeah " + confidence + " 540 960", "wait 0.5");
        Assert.Equal(shown, s.Gesture<LoveBirdController>().GestureGameObject[0].activeSelf);
    }

    [Theory]
    [InlineData(Hand.SecondHand, 3.25f, 0f)]
    [InlineData(Hand.DualHandsAverage, 0.81f, 0f)]
    [InlineData(Hand.DualHands, -1.62f, 3.25f)]
    public void GestureObject_Move_follows_the_configured_hand(Hand hand, float first, float second)
    {
        // Harness.Launch is called directly, so the hand mode and the extra object are in place
        // before any time passes.
        Scene s = Harness.Launch("ARCameraApp");
        AikitController aikit = s.Gesture<AikitController>();
        aikit.AllInteractions[0].hand = hand;
        aikit.GestureGameObject.Add(new GameObject("Second"));
        // The first hand at x 270 maps to -1.62 and the second at 1080 maps to 3.25. SecondHand
        // moves object 0 to 3.25 and leaves the new object at its default 0. DualHandsAverage uses
        // the mean x 675, which gives 0.81. DualHands gives each object its own hand.
        Run(s, "gesture 0 palm 0.9 270 960", "gesture 1 palm 0.9 1080 960", "wait 2");
        Assert.Equal(first, aikit.GestureGameObject[0].transform.position.x, 2);
        Assert.Equal(second, aikit.GestureGameObject[1].transform.position.x, 2);
    }

    [Fact]
    public void GestureObject_Stay_shows_without_following_the_hand()
    {
        Scene s = Launch("MiteZoPlusDemo");
        GameObject roses = s.Gesture<FallingRosesController>().GestureGameObject[0];
        Run(s, "gesture 0 beg 0.9 270 1400", "wait 1");
        Assert.True(roses.activeSelf);
        // Although the hand is off-centre, the roses keep the fixed position 0,0,10.
        Assert.Equal(new Vector3(0, 0, 10), roses.transform.position);
    }

    [Fact]
    public void GestureObject_HideIfNotTriggered_off_shows_every_object_without_a_gesture()
    {
        Scene s = Launch("ARCameraApp");
        AikitController aikit = s.Gesture<AikitController>();
        GameObject second = new GameObject("Second");
        // The added object starts inactive, so seeing it active proves the flag switched it on
        // rather than its own state.
        second.SetActive(false);
        aikit.GestureGameObject.Add(second);
        aikit.HideIfNotTriggered = false;
        // One frame after the flag is cleared is enough to show every object, and no gesture has
        // been sent.
        s.Execute("wait 0.034");
        Assert.True(aikit.GestureGameObject[0].activeSelf && second.activeSelf);
    }

    [Fact]
    public void GestureObject_any_triggered_interaction_of_several_shows_the_object()
    {
        // beforeLoad adds a yeah interaction before the scene starts. Only palm is sent, so the
        // object shows when any single interaction is triggered.
        Scene s = Harness.Launch("ARCameraApp", beforeLoad: scene => scene.Gesture<AikitController>().AllInteractions.Add(
            new GestureObject.SingleInteraction { Gesture = DetectedGesture.GestureTitle.yeah, ConfidenceThreshold = 0.5f }));
        Run(s, "gesture 0 palm 0.9 540 960", "wait 0.5");
        Assert.True(s.Gesture<AikitController>().GestureGameObject[0].activeSelf);
    }

    [Fact]
    public void GestureObject_without_objects_to_control_it_takes_its_first_child_or_disables_itself()
    {
        AikitController bare = null;
        // The scene's controller gets an empty object list. The bare controller has neither
        // objects, children nor interactions, which covers both outcomes the test name describes.
        Scene s = Harness.Launch("ARCameraApp", beforeLoad: scene =>
        {
            scene.Gesture<AikitController>().GestureGameObject = new List<GameObject>();
            bare = new GameObject("Bare").AddComponent<AikitController>();
            bare.AllInteractions = new List<GestureObject.SingleInteraction>();
        });
        // With nothing to take over, the bare controller is expected to disable itself during
        // scene load.
        Assert.False(bare.enabled);
        Run(s, "gesture 0 palm 0.9 540 960", "wait 0.5");
        // The emptied list is expected to hold exactly one object, the controller's child named
        // "Aikit", and a palm then shows it.
        Assert.Equal("Aikit", Assert.Single(s.Gesture<AikitController>().GestureGameObject).name);
        Assert.True(s.Gesture<AikitController>().GestureGameObject[0].activeSelf);
    }

    [Fact]
    public void A_destroyed_GestureObject_is_left_out_of_the_camera_flip()
    {
        Scene s = Launch("MiteZoPlusDemo");
        LoveBirdController bird = s.Gesture<LoveBirdController>();
        Object.Destroy(bird.gameObject);
        // The counter is read after Destroy. An unchanged value after the flip shows the destroyed
        // controller's filters were not reset.
        int lost = bird.DetectionFilterList[0].LostDetectionCounter;
        s.Execute("click switch");
        Assert.Equal(lost, bird.DetectionFilterList[0].LostDetectionCounter);
    }

    [Fact]
    public void GestureObject_camera_flip_hides_objects_resets_counters_and_cools_down_1s()
    {
        Scene s = Launch("MiteZoPlusDemo");
        LoveBirdController bird = s.Gesture<LoveBirdController>();
        // The object is shown by the held yeah gesture before the flip.
        Run(s, "gesture 0 yeah 0.9 540 960", "wait 0.5", "click switch");
        Assert.False(bird.GestureGameObject[0].activeSelf);
        Assert.Equal(0, bird.DetectionFilterList[0].ValidDetectionCounter);
        // After the flip, lost is 6, one past the five-miss limit, so the filter counts as lost
        // and valid restarts from 0.
        Assert.Equal(6, bird.DetectionFilterList[0].LostDetectionCounter);
        // The gesture is still held, yet the object stays hidden through the 1 s cooldown and
        // shows by 1.3 s.
        s.Execute("wait 1");
        Assert.False(bird.GestureGameObject[0].activeSelf);
        s.Execute("wait 0.3");
        Assert.True(bird.GestureGameObject[0].activeSelf);
    }

    [Theory]
    [InlineData(170, 710, 1.3f, true)]
    [InlineData(390, 490, 0.45f, true)]
    [InlineData(0, 880, 2f, true)]
    [InlineData(170, 710, 1.3f, false)]
    public void ScaleAndMove_two_palms_move_it_between_them_and_scale_it_to_0_4x_their_distance_clamped(int left, int right, float scale, bool hideIfNotTriggered)
    {
        Scene s = Launch("ARCameraApp", "ScaledObject");
        s.Gesture<ScaledObject>().HideIfNotTriggered = hideIfNotTriggered;
        Transform t = s.Gesture<ScaledObject>().GestureGameObject[0].transform;
        // Every pair sums to 880, so all cases centre at x 440, which maps to world -0.6. A 540 px
        // gap (170,710) gives scale 1.3. The 100 px gap (390,490) is held at the lower bound 0.45,
        // and the 880 px gap (0,880) at the upper bound 2.
        Run(s, Invariant($"gesture 0 palm 0.9 {left} 1400"), Invariant($"gesture 1 palm 0.9 {right} 1400"), "wait 2");
        Assert.Equal(-0.6f, t.position.x, 2);
        Assert.Equal(2.65f, t.position.y, 2);
        Assert.Equal(scale, t.localScale.x, 2);
    }

    [Fact]
    public void ScaleAndMove_main_gesture_two_hand_palm_moves_the_newyear_object_to_that_hand()
    {
        Scene s = Launch("MiteZoPlusDemo", "NewYear");
        GameObject obj = s.Gesture<ScaledObject_newyear>().GestureGameObject[0];
        // A two_hand_palm alone moves the object as a single hand would, to the usual -1.62, 2.65.
        Run(s, "gesture 0 two_hand_palm 0.9 270 1400", "wait 2");
        Assert.True(obj.activeSelf);
        Assert.Equal(-1.62f, obj.transform.position.x, 2);
        Assert.Equal(2.65f, obj.transform.position.y, 2);
    }

    [Fact]
    public void ScaleAndMove_one_palm_beside_the_two_hand_palm_is_mirrored_across_it_for_the_scale()
    {
        Scene s = Launch("ARCameraApp", "ScaledObject");
        // The palm at 170 is mirrored across the two_hand_palm at 440 to 710. That makes the pair
        // 170,710 from the first scale case, hence x -0.6 and scale 1.3.
        Run(s, "gesture 0 two_hand_palm 0.9 440 1400", "gesture 1 palm 0.9 170 1400", "wait 2");
        Transform t = s.Gesture<ScaledObject>().GestureGameObject[0].transform;
        Assert.Equal(-0.6f, t.position.x, 2);
        Assert.Equal(1.3f, t.localScale.x, 2);
    }

    [Fact]
    public void HeartBeating_fades_in_while_held_and_fades_out_then_deactivates_when_lost()
    {
        Scene s = Launch("MiteZoPlusDemo");
        GameObject heart = s.Gesture<HeartBeatingController>().GestureGameObject[0];
        Material m = heart.GetComponent<Renderer>().material;
        // After 0.3 s alpha must be partway up, between 0.1 and 0.5. By 1.3 s it is fully opaque.
        Run(s, "gesture 0 heart 0.9 540 960", "wait 0.3");
        Assert.InRange(m.color.a, 0.1f, 0.5f);
        s.Execute("wait 1");
        Assert.True(heart.activeSelf && m.color.a >= 1f);
        // After the loss the heart stays active while alpha falls. It is deactivated only once the
        // fade has run, within the next second.
        Run(s, "lose 0", "wait 0.3");
        Assert.True(heart.activeSelf);
        Assert.InRange(m.color.a, 0.5f, 0.99f);
        s.Execute("wait 1");
        Assert.False(heart.activeSelf);
    }

    [Fact]
    public void HeartParticle_follows_the_hand_at_depth_from_size_emits_with_audio_and_stops_on_UpdateGesture_false()
    {
        Scene s = Launch("MiteZoPlusDemo");
        HeartParticleController hearts = s.Gesture<HeartParticleController>();
        HeartParticleObj obj = hearts.GestureGameObject[0].GetComponent<HeartParticleObj>();
        ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>(true);
        // The fifth value is the hand size. Size 3600 is expected to put the object at depth z 20,
        // compared with the depth 10 seen elsewhere.
        Run(s, "gesture 0 fheart 0.9 270 1400 3600", "wait 3");
        Vector3 p = obj.transform.position;
        // Coordinates are rounded to two decimals before comparing, so small float noise does not
        // fail the check.
        Assert.Equal(new[] { -3.25f, 5.29f, 20f }, new[] { p.x, p.y, p.z }.Select(v => (float)System.Math.Round(v, 2)));
        Assert.Equal(4, systems.Length);
        Assert.All(systems, ps => Assert.True(ps.EmittedCount > 0 && ps.GetComponent<AudioSource>().isPlaying));
        s.Execute("lose 0");
        // Clearing HideIfNotTriggered keeps the object active after the loss, so only
        // UpdateGesture(false) can stop the emission checked below.
        hearts.HideIfNotTriggered = false;
        obj.UpdateGesture(false, Vector2.zero, 0);
        // Emission must not grow over the next second while the object stays active and enabled.
        int emitted = systems.Sum(ps => ps.EmittedCount);
        s.Execute("wait 1");
        Assert.True(obj.isActiveAndEnabled);
        Assert.Equal(emitted, systems.Sum(ps => ps.EmittedCount));
    }

    [Fact]
    public void PictureMask_opens_as_the_hands_spread_turns_with_them_and_resets_5s_after_fully_open()
    {
        Scene s = Launch("ARCameraApp", "PictureMask");
        PictureMaskController mask = s.Gesture<PictureMaskController>();
        Transform left = mask.GestureGameObject[1].transform, right = mask.GestureGameObject[2].transform;
        // The hands start 90 px apart, inside the start range. They then spread to 680 px across
        // and 400 px apart vertically. The expected 30.5 degree turn matches atan(400/680), about
        // 30.5.
        Run(s, "gesture 0 palm 0.9 500 960", "gesture 1 palm 0.9 590 960", "wait 0.1",
            "gesture 0 palm 0.9 200 860", "gesture 1 palm 0.9 880 1260", "wait 0.5");
        Assert.True(left.localPosition.x < -3.5f && right.localPosition.x > 3.5f);
        Assert.Equal(0.6f, mask.GestureGameObject[0].transform.position.y, 2);
        Assert.Equal(30.5f, mask.transform.localRotation.eulerAngles.z, 1);
        // Four seconds after both hands are lost the mask is still open. By 5.2 s the halves are
        // back at their rest x of -1 and 1.
        Run(s, "lose 0", "lose 1", "wait 4");
        Assert.True(left.localPosition.x < -3.5f);
        s.Execute("wait 1.2");
        Assert.Equal(-1f, left.localPosition.x);
        Assert.Equal(1f, right.localPosition.x);
    }

    [Theory]
    [InlineData(75, false)]
    [InlineData(76, true)]
    [InlineData(99, true)]
    [InlineData(100, false)]
    public void PictureMask_starts_only_from_hands_76_to_99_px_apart(int gap, bool opens)
    {
        Scene s = Launch("ARCameraApp", "PictureMask");
        // Only the starting gap varies. The second step spreads every case the same way, so
        // opening depends only on a start gap from 76 to 99 px.
        Run(s, "gesture 0 palm 0.9 500 960", Invariant($"gesture 1 palm 0.9 {500 + gap} 960"), "wait 0.1",
            "gesture 0 palm 0.9 200 960", "gesture 1 palm 0.9 880 960", "wait 0.5");
        Assert.Equal(opens, s.Gesture<PictureMaskController>().GestureGameObject[1].transform.localPosition.x < -3.5f);
    }

    [Fact]
    public void Snow_plays_on_gesture_frames_pauses_on_its_hand_and_never_moves()
    {
        Scene s = Launch("MiteZoPlusDemo", "Christmas");
        GameObject snow = s.Gesture<SnowParticleController>().GestureGameObject[0];
        ParticleSystem ps = snow.GetComponent<ParticleSystem>();
        // With no gesture the snow plays on its own.
        s.Execute("wait 0.1");
        Assert.True(ps.isPlaying);
        // The yeah hand pauses the snow instead of hiding or moving it, and its position stays
        // 0,0,10.
        Run(s, "gesture 0 yeah 0.9 270 1400", "wait 0.5");
        Assert.True(ps.isPaused && snow.activeSelf);
        Assert.Equal(new Vector3(0, 0, 10), snow.transform.position);
        Run(s, "lose 0", "wait 0.1");
        Assert.True(ps.isPlaying);
    }

    [Theory]
    [InlineData(207.846f, 415f, 2.5f, true)]
    [InlineData(41.569f, 30f, 1f, true)]
    [InlineData(415.692f, 800f, 4f, true)]
    [InlineData(207.846f, 415f, 2.5f, false)]
    public void Sparks_centre_between_two_hands_with_rate_and_speed_from_their_distance_clamped(float half, float rate, float speed, bool rightHand)
    {
        Scene s = Launch("MiteZoPlusDemo", "NewYear");
        SparksParticleController sparks = s.Gesture<SparksParticleController>();
        // The two_hand_beg sits at x 540 and the beg hands at 540 minus and plus half. When slot 2
        // is lost instead, the same rate and speed are expected, as for the mirrored palm in the
        // scale tests. The narrow and wide spreads are expected at the limits 30 and 1 and 800 and
        // 4.
        Run(s, "gesture 0 two_hand_beg 0.9 540 1400", Invariant($"gesture 1 beg 0.9 {540 - half} 1400"),
            rightHand ? Invariant($"gesture 2 beg 0.9 {540 + half} 1400") : "lose 2", "wait 1");
        Assert.Equal(2.65f, sparks.GestureGameObject[0].transform.position.y, 2);
        Assert.All(new[] { sparks.SparksA, sparks.SparksB, sparks.SparksC }, ps =>
        {
            // Rate is compared to whole units and speed to two decimals.
            Assert.Equal(rate, ps.emission.rateOverTime, 0);
            Assert.Equal(speed, ps.main.startSpeed, 2);
        });
    }

    [Fact]
    public void SelfRotate_turns_45_degrees_a_second_about_local_y()
    {
        Scene s = Launch("MiteZoPlusDemo", "Christmas");
        CrystalBallController ball = s.Gesture<CrystalBallController>();
        // With the flag cleared the ball is shown without any gesture, so it can turn freely
        // during the waits.
        ball.HideIfNotTriggered = false;
        s.Execute("wait 0.1");
        float before = ball.GestureGameObject[0].transform.localRotation.eulerAngles.y;
        s.Execute("wait 1");
        // Over one second local y is expected to grow by 45 degrees, checked to one decimal.
        Assert.Equal(before + 45f, ball.GestureGameObject[0].transform.localRotation.eulerAngles.y, 1);
    }
}
