// Stand-in for the phone's Java side of the Unity player (com.unity3d.player.UnityPlayer): the
// current activity and UnitySendMessage, delivered at the next frame as Unity does.
namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();

        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            UnityEngine.Player.SendMessage(gameObjectName, methodName, message);
        }
    }

    /// <summary>The app's activity; it is its own application context here.</summary>
    public class Activity
    {
        public Activity getApplicationContext() { return this; }
    }
}
