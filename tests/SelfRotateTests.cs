using UnityEngine;
using Xunit;

public class SelfRotateTests
{
    [Fact]
    public void Job22_SelfRotate_turns_45_degrees_a_second_about_local_y()
    {
        Player.Reset();
        GameObject ball = new GameObject("ball");
        ball.AddComponent<GameObjectSelfRotate>();
        Player.Load();
        for (int i = 0; i < 30; i++) Player.Frame(1f / 30);
        Assert.Equal(45f, ball.transform.localRotation.eulerAngles.y, 2);
    }
}
