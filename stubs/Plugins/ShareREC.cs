// Stand-in for the ShareREC screen recorder (cn.sharerec): starting and stopping raise its events,
// each recording is kept as a local video id until the cache is cleared.
using System.Collections.Generic;

namespace cn.sharerec
{
    public delegate void OnRecorderStarted();
    public delegate void OnRecorderStopped();

    public static class ShareREC
    {
        public static event OnRecorderStarted OnRecorderStartedHandler;
        public static event OnRecorderStopped OnRecorderStoppedHandler;
        internal static readonly List<long> s_Videos = new List<long>();
        private static long s_NextId = 1;
        public static bool IsRecording { get; private set; }

        public static bool CanStart() { return true; }

        public static void StartRecorder()
        {
            IsRecording = true;
            if (OnRecorderStartedHandler != null) OnRecorderStartedHandler();
        }

        public static void StopRecorder()
        {
            if (!IsRecording) return;
            IsRecording = false;
            s_Videos.Add(s_NextId++);
            if (OnRecorderStoppedHandler != null) OnRecorderStoppedHandler();
        }

        public static void ClearCache() { s_Videos.Clear(); }
    }

    public static class ShareRECImpl
    {
        public static long[] ListLocalVideos() { return ShareREC.s_Videos.ToArray(); }
        public static string GetLocalVideoPath(long videoId) { return "/storage/emulated/0/ShareREC/" + videoId + ".mp4"; }
    }
}
