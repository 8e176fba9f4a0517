namespace DalnoDex.Common.Controls
{
    /// <summary>
    /// MediaPlayer が再生する媒体の種類.
    /// </summary>
    public enum MediaType
    {
        Movie,
        Sound,
    }

    /// <summary>
    /// MediaPlayer の再生状態.
    /// </summary>
    public enum MediaPlayerState
    {
        Stopped,
        Playing,
        Paused,
    }
}
