/*
 * Live data recording playback states and directions; each enum's default is its first member.
 */
namespace JalvoRix.Model.LiveData
{
    public enum LiveDataRecordingPlaybackStatus
    {
        Stopped,
        Active,
        Paused
    }

    public enum LiveDataRecordingPlaybackDirection
    {
        Forward,
        Reverse
    }
}
