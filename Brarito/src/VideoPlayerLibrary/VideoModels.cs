/*
 * Shared video-player types: a controller contract exposing status and duration, the kinds of
 * source, and the playback states.
 */
using System;

namespace Brarito.VideoPlayerLibrary
{
    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }

        TimeSpan Duration { get; set; }
    }
    public enum SourceType { Null, Uri, Local }

    public enum VideoStatus
    {
        NotReady,
        Ready,
        Buffering,
        Playing,
        Paused,
        End
    }
}
