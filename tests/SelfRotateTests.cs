using UnityEngine;
using Xunit;

public class SelfRotateTests
{
    [Fact]
    public void Job22_SelfRotate_turns_45_degrees_a_second_about_local_y()
    {
        Scene scene = Harness.Launch("MiteZoPlusDemo", android: true);
        scene.Execute("wait 1");
        scene = Harness.Launch("MiteZoPlusDemo");
        scene.Execute("wait 0.1");
        scene.Stages["Christmas"].SetActive(true);
        scene.Gesture<CrystalBallController>().HideIfNotTriggered = false;
        GameObject ball = scene.Gesture<CrystalBallController>().GestureGameObject[0];
        scene.Execute("wait 0.1");
        float before = ball.transform.localRotation.eulerAngles.y;
        scene.Execute("wait 1");
        Assert.Equal(before + 45f, ball.transform.localRotation.eulerAngles.y, 1);
    }
}
